/*
 * Binds a panel to a controller-swap rule: the constructor stores the settings host, builds the
 * controls and fills them from stored values, and each handler writes one control back.
 */
using App.Model;
using Avalonia.Controls;


namespace App.Views2;


public partial class CcSwapView : UserControl
{

    CcSwapSettingsHost _settings;

    /// <summary>
    /// The controls must exist before LoadSettings fills them.
    /// </summary>
    public CcSwapView(CcSwapSettingsHost settings)
    {
        _settings = settings;
        InitializeComponent();
        LoadSettings();
    }

    public void LoadSettings()
    {
        InputCcNumberBox.SetValue(_settings.B().InputCCNumber);
        OutputCcNumberBox.SetValue(_settings.B().OutputCCNumber);
        // A null device name shows as the selector's Label; the device handler turns a Label match
        // back into null.
        InputDeviceSelector.SelectedDevice = _settings.B().InputMIDIDeviceName != null ? _settings.B().InputMIDIDeviceName : InputDeviceSelector.Label;
        InputChannelSelector.SetSelectedChannel(_settings.B().InputChannel);
    }

    private void _inputCC_ValueChanger(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // The cast keeps a null from the box as null rather than a number.
        _settings.B().InputCCNumber = (int?)InputCcNumberBox.GetValue();
    }
    private void _outputCC_ValueChanger(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        _settings.B().OutputCCNumber = (int?)OutputCcNumberBox.GetValue();
    }
    private void _inputDevice_SelectionChanger(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        _settings.B().InputMIDIDeviceName = InputDeviceSelector.MatchesLabel() ? null : InputDeviceSelector.SelectedDevice;
    }
    private void _inputCH_ValueChanger(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        _settings.B().InputChannel = InputChannelSelector.GetSelectedChannel();
    }
}
