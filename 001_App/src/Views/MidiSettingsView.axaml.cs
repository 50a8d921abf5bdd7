/*
 * Keeps the MIDI settings panel and CurrentSettings in step. RefreshSettings copies the stored
 * values into the controls, and each handler writes one value back as the user edits it. Changes
 * to the device lists also make MidiDeviceManager rescan its devices. The constructor subscribes
 * to MidiDeviceManager.MessageDispatched, and each message is passed to the UI thread and then
 * formatted on a worker task into the monitor window, which exists only while the user has it
 * open.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using App.Model;
using App.Views2;
using CyviTra;
using CyviTra.Common;
using System;
using System.Threading.Tasks;
using wa;
using static App.Views.SettingsManager;

namespace Views;

public partial class MidiSettingsView : UserControl
{
    /// <summary>
    /// Static handle set by the constructor, so it points at the most recently built panel.
    /// </summary>
    public static MidiSettingsView? Instance;
	/// <summary>
	/// Null whenever no monitor is open, and PrintMidiEvent uses that to drop events without
	/// output.
	/// </summary>
	private LogView? _monitorWin;

	public MidiSettingsView()
	{
        Instance = this;
		InitializeComponent();
        // No unsubscribe exists in this class, so messages keep arriving while the monitor is
        // closed and are dropped by the null check in PrintMidiEvent.
        MidiDeviceManager.MessageDispatched += MidiDeviceManager_MessageDispatched;
        // A refresh can select new inputs in the settings; the checks follow it.
        MidiDeviceManager.DevicesRefreshed += (sender, e) => Dispatcher.UIThread.Post(RefreshSettings);

        RefreshSettings();
    }

    public void RefreshSettings()
    {
        MaxEventsSlider.SetValue(CurrentSettings.MaxMidiEventsPerSecond);
        ActivityIndicatorCheckBox.IsChecked = CurrentSettings.MidiActivityIndicator;
        ShowTroubleShooterBannerCheckBox.IsChecked = CurrentSettings.ShowMidiTroubleShooterBanner;
        SameDeviceThroughputCheckBox.IsChecked = CurrentSettings.SameDeviceThroughput;
        AutoDetectInputCheckBox.IsChecked = CurrentSettings.AutoDetectInputDevices;


        // These loops only ever set checks and never clear them, so a device missing from the
        // settings keeps whatever state its list already had.
        foreach (var device in CurrentSettings.InputDevices)
        {
            InputDeviceList.SetChecked(device, true);
        }
        foreach (var device in CurrentSettings.OutputDevices)
        {
            OutputDeviceList.SetChecked(device, true);
        }


    }

    private void MonitorMidi_Click(object sender, RoutedEventArgs e)
    {
        // A second click replaces the window: the old one is closed first, so at most one monitor
        // is tracked.
        _monitorWin?.CloseWindow();
        _monitorWin = new(ResourceKeys.NJ(), 500, new MidiLineColorizer());
        _monitorWin.ShowWindow();
        // The Closed handler clears the field, which stops later events from being written to a
        // dead window.
        _monitorWin.Window!.Closed += _MonitorWin_Closed;
    }

    private void _MonitorWin_Closed(object? sender, EventArgs e)
    {
        // The handler is detached before the field is cleared, so the closed window keeps no
        // reference back to this view.
        _monitorWin!.Window!.Closed -= _MonitorWin_Closed;

        _monitorWin = null;
    }

    private void PrintMidiEvent(MidiMessage mm)
    {
        // Runs on a thread-pool task so the string building stays off the UI thread. The
        // null-conditional skips a monitor that closed before the task ran. The channel is shown
        // one-based (channel 0 prints as 1), and the last number is the milliseconds between the
        // message timestamp and now.
        Task.Factory.StartNew(() => _monitorWin?.AppendLine(ResourceKeys.sr() + mm.Timestamp.ToShortTimeString() + ResourceKeys.ts() + mm.Event.EventType.ToString() + ResourceKeys.BH() + mm.Data1.ToString() + ResourceKeys.BH() + mm.Data2.ToString() + ResourceKeys.tT() + mm.Device.GetName().Replace(ResourceKeys.BH(), ResourceKeys.Cb()) + ResourceKeys.tt() + (mm.Channel + 1).ToString() + ResourceKeys.tU() + mm.IsHandled.ToString() + ResourceKeys.tu() + DateTime.Now.Subtract(mm.Timestamp).TotalMilliseconds.ToString() + ResourceKeys.tV()));
    }

	private void MidiDeviceManager_MessageDispatched(object? sender, EventArgs e)
    {
        // Posts to the UI thread, where _monitorWin is assigned and cleared.
        Dispatcher.UIThread.InvokeAsync(() =>
        {
            // The sender is the message itself, not the manager; any other sender type throws
            // InvalidCastException.
            PrintMidiEvent((MidiMessage)sender!);
        });
    }

    private void MaxMidiEventsPerSecondSlider_ValueChanged(object? sender, RoutedEventArgs e)
    {
        // GetValue is nullable, so .Value throws when the slider has no value, and the cast
        // truncates: 99.7 is stored as 99.
        CurrentSettings.MaxMidiEventsPerSecond = (int)MaxEventsSlider.GetValue().Value;
    }

    private void MidiActivityIndicator_Click(object? sender, RoutedEventArgs e)
    {
        CurrentSettings.MidiActivityIndicator = ActivityIndicatorCheckBox.IsChecked ?? false;
    }

    private void MidiTroubleShooterBanner_Click(object? sender, RoutedEventArgs e)
    {
        CurrentSettings.ShowMidiTroubleShooterBanner = ShowTroubleShooterBannerCheckBox.IsChecked ?? false;
    }

    private void AutoDetectInputDevices_Click(object? sender, RoutedEventArgs e)
    {
        CurrentSettings.AutoDetectInputDevices = AutoDetectInputCheckBox.IsChecked ?? false;
    }

    private void SameDeviceThroughput_Click(object? sender, RoutedEventArgs e)
    {
        CurrentSettings.SameDeviceThroughput = SameDeviceThroughputCheckBox.IsChecked ?? false;
    }

    private void RefreshDevices_Click(object? sender, RoutedEventArgs e)
    {
        MidiDeviceManager.RefreshDevices();
    }

    private void InputsSettings_Changed(object? sender, RoutedEventArgs e)
    {
        // Replaces the whole saved list with the current checks, then has the manager rescan so
        // the new selection takes effect.
        CurrentSettings.InputDevices = InputDeviceList.GetCheckedDevices();
        MidiDeviceManager.RefreshDevices();
    }

    private void OutputsSettings_Changed(object? sender, RoutedEventArgs e)
    {
        CurrentSettings.OutputDevices = OutputDeviceList.GetCheckedDevices();
        MidiDeviceManager.RefreshDevices();
    }

    private void ListBoxSizeChanged(object? sender, SizeChangedEventArgs e)
    {
        // Keeps each list 20 pixels narrower than its grid: a 300-pixel grid gives a 280-pixel
        // list.
        InputDeviceList.Width = InputDevicesGrid.Bounds.Width - 20;
        OutputDeviceList.Width = OutputDevicesGrid.Bounds.Width - 20;
    }
}
