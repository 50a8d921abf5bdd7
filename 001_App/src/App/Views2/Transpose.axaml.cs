/*
 * Binds a panel to a note-shift rule: the stored offset, input device and channel fill the
 * controls once they are built. The offset box and two octave buttons change Offset, and the
 * button handlers push the new value back into the box so the two stay in step.
 */
using Avalonia.Controls;
using c;
using CyviTra.Modifiers.Modifiers;
using System;
using System.Linq;

namespace App.Views2;


public partial class TransposeView : UserControl
{
    ControlChangeSwapModifier _settings;

    /// <summary>
    /// Designer-only: throws outside design mode.
    /// </summary>
    public TransposeView()
    {
        if (!Avalonia.Controls.Design.IsDesignMode)
        {
            throw new InvalidOperationException();
        }
        _settings = new ControlChangeSwapModifier(new TransposeModifierSettings());
        InitializeComponent();
    }
    public TransposeView(ControlChangeSwapModifier settings)
    {
        _settings = settings;
        InitializeComponent();
        LoadSettings();
    }

    public void LoadSettings()
    {
        OffsetBox.SetValue(_settings.a().Offset);
        InputDeviceSelector.SelectedDevice = _settings.a().InputMIDIDeviceName != null ? _settings.a().InputMIDIDeviceName : InputDeviceSelector.Label;
        InputChannelSelector.SetSelectedChannel(_settings.a().InputChannel);
    }
    private void _octaveAmount_ValueChanger(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // An empty box sets the offset to 0.
        _settings.a().Offset = OffsetBox.GetValue() == null ? 0 : (int)OffsetBox.GetValue().Value;
    }
    private void _upOctave_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Moves up by 12, capped at 127; from 120 this gives min(127, 132) = 127.
        _settings.a().Offset = Math.Min(127, _settings.a().Offset + 12);
        OffsetBox.SetValue(_settings.a().Offset);
    }
    private void _downOctave_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Moves down by 12, floored at -127; from -120 this gives max(-127, -132) = -127.
        _settings.a().Offset = Math.Max(-127, _settings.a().Offset - 12);
        OffsetBox.SetValue(_settings.a().Offset);
    }

    private void _inputDevice_SelectionChanger(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        _settings.a().InputMIDIDeviceName = InputDeviceSelector.MatchesLabel() ? null : InputDeviceSelector.SelectedDevice;
    }

    private void _inputCH_ValueChanger(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        _settings.a().InputChannel = InputChannelSelector.GetSelectedChannel();
    }
}
