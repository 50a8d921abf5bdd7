/*
 * Keeps the OSC settings panel and CurrentSettings in step. RefreshSettings loads the rate limit,
 * the activity flag and the input and output port lists into the controls, and each handler writes
 * one value back. A port edit is followed by an OscBridge reconcile for that direction, while
 * OscPortsChanged closes every input and output.
 */
using CyviTra.Common;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Interactivity;
using wa;
using App.Views;
using static App.Views.SettingsManager;
using App.Model;

namespace Views;

public partial class OscSettingsView : UserControl
{
    public static OscSettingsView? Instance;

	public OscSettingsView()
	{
		InitializeComponent();
    }

    public void RefreshSettings()
    {
        MaxEventsSlider.SetValue(CurrentSettings.MaxOscEventsPerSecond);
        ActivityIndicatorCheckBox.IsChecked = CurrentSettings.OscActivityIndicator;
        InputOscPortsEditor.SetNumbers(CurrentSettings.InputOscPorts);
        OutputOscPortsEditor.SetNumbers(CurrentSettings.OutputOscPorts);
    }

    private void OscPortsChanged(object? sender, RoutedEventArgs e)
    {
        // Closes both directions, whichever list changed.
        OscBridge.CloseAllInputs();
        OscBridge.CloseAllOutputs();
    }

    private void PrintAllOscDebug_Click(object? sender, RoutedEventArgs e)
    {
        new DebugLogWindow(ResourceKeys.Nw(), new List<CyviTra.DebugCategory>() { CyviTra.DebugCategory.CMSIn, CyviTra.DebugCategory.CMS }).Reload();
    }

    private void MaxOscEventsPerSecond_Changed(object? sender, RoutedEventArgs e)
    {
        // If the slider has no value, 1000 is stored instead of throwing.
        CurrentSettings.MaxOscEventsPerSecond = (int)(MaxEventsSlider.GetValue() ?? 1000);
    }

    private void OscActivityIndicator_Click(object? sender, RoutedEventArgs e)
    {
        // Unlike the MIDI panel, an indeterminate check box counts as on here.
        CurrentSettings.OscActivityIndicator = ActivityIndicatorCheckBox.IsChecked ?? true;
    }

    private void InputOscPorts_Changed(object? sender, RoutedEventArgs e)
    {
        CurrentSettings.InputOscPorts = InputOscPortsEditor.GetNumbers();
        // The new list is saved before reconciling, so OscBridge is called only after
        // CurrentSettings holds it.
        OscBridge.ReconcileInputPorts();
    }

    private void OutputOscPorts_Changed(object? sender, RoutedEventArgs e)
    {
        CurrentSettings.OutputOscPorts = OutputOscPortsEditor.GetNumbers();
        OscBridge.ReconcileOutputPorts();
    }
}
