/*
 * Binds a panel to a device-routing rule: the stored input device, channel and output device names
 * are copied into the controls after they are built, and each handler writes its control's current
 * state back to the settings.
 */
using App.Model;
using Avalonia.Controls;
using CyviTra.Modifiers.Modifiers;
using System;

namespace App.Views2;


public partial class DeviceRoutingView : UserControl
{

    DeviceRoutingHost _settings;

    /// <summary>
    /// Designer-only constructor: throws outside design mode, otherwise works on fresh default
    /// settings.
    /// </summary>
    public DeviceRoutingView()
    {
        if (!Avalonia.Controls.Design.IsDesignMode)
        {
            throw new InvalidOperationException();
        }
        _settings = new DeviceRoutingHost(new DeviceRoutingModifierSettings());
        InitializeComponent();
    }
    public DeviceRoutingView(DeviceRoutingHost settings)
    {
        _settings = settings;
        InitializeComponent();
        LoadSettings();
    }

    public void LoadSettings()
    {
        InputDeviceSelector.SelectedDevice = _settings.a().InputMIDIDeviceName != null ? _settings.a().InputMIDIDeviceName : InputDeviceSelector.Label;
        InputChannelSelector.SetSelectedChannel(_settings.a().InputChannel);
        // A null list means no outputs are stored, so nothing is ticked.
        if (_settings.a().OutputDevices != null)
        {

            foreach (string device in _settings.a().OutputDevices)
            {
                OutputDeviceList.SetChecked(device, true);
            }
        }

    }
    private void _inputDevice_SelectionChanger(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        _settings.a().InputMIDIDeviceName = InputDeviceSelector.MatchesLabel() ? null : InputDeviceSelector.SelectedDevice;
    }

    private void _inputCH_ValueChanger(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        _settings.a().InputChannel = InputChannelSelector.GetSelectedChannel();
    }


    private void _outputDevice_SelectionChanger(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        var selections = OutputDeviceList.GetCheckedDevices();
        // An empty selection is stored as null rather than an empty list, matching the null check
        // in LoadSettings.
        _settings.a().OutputDevices = selections.Count == 0 ? null : selections;
        _settings.b();
    }
}
