/*
 * Binds a panel to a channel-copy rule: the constructor builds the controls, wires sixteen
 * output-channel checkboxes to matching slots of OutputChannels, then fills every control from
 * stored settings. Each remaining handler writes one control's value straight back to the
 * settings.
 */
using App.Model;
using Avalonia.Controls;
using CyviTra.Modifiers.Modifiers;
using System;

namespace App.Views2;


public partial class ChannelSplitterView : UserControl
{

    ChannelSplitterHost _settings;
    CheckBox[]? _channelButtons;

    /// <summary>
    /// This parameterless form only serves the designer: outside design mode it throws, and inside
    /// it uses fresh default settings and an empty button array.
    /// </summary>
    public ChannelSplitterView()
    {
        if (!Avalonia.Controls.Design.IsDesignMode)
        {
            throw new InvalidOperationException();
        }
        _settings = new ChannelSplitterHost(new ChannelSplitterModifierSettings());
        _channelButtons = [];
        InitializeComponent();
    }
    public ChannelSplitterView(ChannelSplitterHost settings)
    {
        _settings = settings;
        InitializeComponent();
        // Must run before LoadSettings, which reads _channelButtons to tick the boxes.
        SetButtonObjects();
        LoadSettings();
    }

    void SetButtonObjects()
    {
        _channelButtons = [OutputChannel1CheckBox, OutputChannel2CheckBox, OutputChannel3CheckBox, OutputChannel4CheckBox, OutputChannel5CheckBox, OutputChannel6CheckBox, OutputChannel7CheckBox, OutputChannel8CheckBox, OutputChannel9CheckBox, OutputChannel10CheckBox, OutputChannel11CheckBox, OutputChannel12CheckBox, OutputChannel13CheckBox, OutputChannel14CheckBox, OutputChannel15CheckBox, OutputChannel16CheckBox];

        for (int i = 0; i < _channelButtons.Length; i++)
        {
            CheckBox box = _channelButtons[i];
            // Tag holds the zero-based index, so OutputChannel1CheckBox maps to OutputChannels[0]
            // and OutputChannel16CheckBox to OutputChannels[15].
            box.Tag = i;
            box.Click += (sender, e) =>
            {
                int index = (int)box.Tag;
                _settings.a().OutputChannels[index] = box.IsChecked.Value;
            };
        }
    }

    public void LoadSettings()
    {
        InputChannelSelector.SetSelectedChannel(_settings.a().InputChannel);
        InputDeviceSelector.SelectedDevice = _settings.a().InputMIDIDeviceName != null ? _settings.a().InputMIDIDeviceName : InputDeviceSelector.Label;
        PassThroughCheckBox.IsChecked = _settings.a().PassThroughGeneratedMidi;
        // Copies slot i into box i, so OutputChannels must hold at least as many entries as there
        // are boxes.
        for (int i = 0; i < _channelButtons.Length; i++)
        {
            _channelButtons[i].IsChecked = _settings.a().OutputChannels[i];
        }
    }
    private void _inputCH_ValueChanger(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        _settings.a().InputChannel = InputChannelSelector.GetSelectedChannel();
    }
    private void _inputDevice_SelectionChanger(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        _settings.a().InputMIDIDeviceName = InputDeviceSelector.MatchesLabel() ? null : InputDeviceSelector.SelectedDevice;
    }
    private void _generatedToggle_SelectionChanger(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        _settings.a().PassThroughGeneratedMidi = PassThroughCheckBox.IsChecked.Value;
    }
}
