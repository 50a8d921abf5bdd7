/*
 * Builds a checkbox list of MIDI device names for one of four modes (available or selected, input
 * or output) and rebuilds it whenever the mode, a checkbox or the device set changes. Checked
 * state lives in a name-keyed dictionary that outlives each rebuild, so choices survive device
 * refreshes. During a rebuild, a checked device that appears in the session's receiver list for
 * that direction is drawn as an error. A checked name that no longer matches any device is
 * appended as a warning row. Toggling a box stores the new state first and then raises a bubbling
 * SelectionChanged event.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using App.Model;
using App.Views;
using wa;

namespace App.Views2;

public partial class DeviceSelectorView : UserControl 
{
    public enum SelectionOptions
    {
        AvailableInput,
        SelectedInput,
        AvailableOutput,
        SelectedOutput
    }

    SelectionOptions selectionOptions;

    /// <summary>
    /// Setting the mode rebuilds at once, because both the device source and the receiver list
    /// depend on it.
    /// </summary>
    public SelectionOptions Selection { get => selectionOptions; 
        set { selectionOptions = value; RebuildDeviceList(); } }

    public string SelectedDevice { get => deviceList.GetHeaderText(); set => deviceList.SetHeaderText(value); }

    public static readonly RoutedEvent<RoutedEventArgs> SelectionChangedEvent =
            RoutedEvent.Register<DeviceSelectorView, RoutedEventArgs>(nameof(SelectionChanged), RoutingStrategies.Bubble);

    public event EventHandler<RoutedEventArgs> SelectionChanged
    {
        add => AddHandler(SelectionChangedEvent, value);
        remove => RemoveHandler(SelectionChangedEvent, value);
    }

    /// <summary>
    /// Checked state by device name; entries are never removed, and unchecking stores false, so
    /// readers must test the value and not just the key.
    /// </summary>
    private Dictionary<string, bool> chosen = [];

    public DeviceSelectorView()
	{
		InitializeComponent();
        // The device refresh notice is static, so each view subscribes for itself.
        MidiDeviceManager.DevicesRefreshed += Connector_TopologyChanged;
		RebuildDeviceList();
    }

    private void Connector_TopologyChanged(object? sender, EventArgs e)
    {
        // Invoke runs the rebuild on the UI thread, since the list's controls may only be touched
        // there.
        Dispatcher.UIThread.Invoke(() =>
        {
            RebuildDeviceList();
        });
    }

    private List<MidiDeviceRef> GetRelevantChangers()
    {
        List<MidiDeviceRef> changers;
        switch (Selection)
        {
            case SelectionOptions.AvailableInput: changers = MidiDeviceManager.GetInputDevices().Cast<MidiDeviceRef>().ToList(); break;
            case SelectionOptions.SelectedInput: changers = MidiDeviceManager.GetSelectedInputDevices().Cast<MidiDeviceRef>().ToList(); break;
            case SelectionOptions.AvailableOutput: changers = MidiDeviceManager.GetOutputDevices().Cast<MidiDeviceRef>().ToList(); break;
            case SelectionOptions.SelectedOutput: changers = MidiDeviceManager.GetSelectedOutputDevices().Cast<MidiDeviceRef>().ToList(); break;
            default: throw new ArgumentOutOfRangeException(nameof(Selection));
        }
        return changers;
    }
    private List<string> GetRelevantReceivers()
    {
        // With no session the list is empty, so no device can be marked as an error.
        if (MidiDeviceManager.Session == null) { return new List<string>(); }
        List<string> receivers;
        // Available and selected modes of one direction share the same receiver list; only the
        // device source differs between them.
        switch (Selection)
        {
            case SelectionOptions.AvailableInput: receivers = MidiDeviceManager.Session.FailedInputs; break;
            case SelectionOptions.SelectedInput: receivers = MidiDeviceManager.Session.FailedInputs; break;
            case SelectionOptions.AvailableOutput: receivers = MidiDeviceManager.Session.FailedOutputs; break;
            case SelectionOptions.SelectedOutput: receivers = MidiDeviceManager.Session.FailedOutputs; break;
            default: throw new ArgumentOutOfRangeException(nameof(Selection));
        }
        return receivers;
    }

    public void RebuildDeviceList()
    {
        // Clears any status colour and text left by an earlier rebuild before the new list is
        // checked.
        MainWindow.Instance.SetColorBrush(null, 2000);
        MainWindow.Instance.SetTextStatus(null, 2000);
        deviceList.ClearItems();
        List<MidiDeviceRef> changers = GetRelevantChangers();
        List<string> receivers = GetRelevantReceivers();
        // Names already listed; devices sharing a name get one row, which matches the name-keyed
        // checked state.
        List<string> found = new();
        // Row position of the item just added; it moves only when a row is added, so skipped
        // duplicates don't shift later labels.
        int index = 0;
        bool openTroubleshooter = false;
        foreach (MidiDeviceRef changer in changers)
        {
            if (found.Contains(changer.GetName()))
            {
                continue;
            }
            deviceList.AddItem(changer.GetName(), chosen.ContainsKey(changer.GetName()) ? chosen[changer.GetName()] : false);

            // Example: checked {Pad:true}, devices Pad, Pad, Synth, receivers [Pad] gives row 0
            // Pad in error colour, the second Pad skipped, and row 1 Synth plain.
            if (receivers.Contains(changer.GetName()) && chosen.ContainsKey(changer.GetName()) && chosen[changer.GetName()])
            {
                deviceList.SetItemLabel(index, changer + Environment.NewLine + ResourceKeys.ErrorNotReceiving());
                deviceList.SetItemForeground(index, ControlExtensions2.GetBrushResource(ResourceKeys.Error()));
                openTroubleshooter = true;
            }
            else
            {
                deviceList.SetItemLabel(index, changer.GetName());
            }

            found.Add(changer.GetName());
            index++;
        }
        // Second pass: checked names missing from the current devices, such as Old:true when no
        // device is named Old, are added after all device rows at the next index.
        foreach (string receiver in chosen.Keys)
        {
            if (!found.Contains(receiver) && chosen[receiver])
            {
                deviceList.AddItem(receiver, chosen[receiver]);
                deviceList.SetItemForeground(index, new SolidColorBrush(ControlExtensions2.GetColorResource(ResourceKeys.ErrorRgbColor()), 1));
                // The wording of the warning depends only on whether the mode is a selected mode
                // or an available mode.
                if (Selection == SelectionOptions.SelectedOutput || Selection == SelectionOptions.SelectedInput)
                {
                    deviceList.SetItemLabel(index, receiver + Environment.NewLine + ResourceKeys.WarningDisconnectedDevice());
                }
                else
                {
                    deviceList.SetItemLabel(index, receiver + Environment.NewLine + ResourceKeys.WarningDisconnectedDeviceSandboxed());
                }
                index++;
            }
        }
        if (openTroubleshooter)
        {
            // The status and banner are queued through a background task back onto the UI thread,
            // so they are applied after this rebuild, not inside it.
            Task.Factory.StartNew(() =>
            {
                Dispatcher.UIThread.Invoke(() =>
                {
                    MainWindow.Instance.SetColorBrush(ControlExtensions2.GetBrushResource(ResourceKeys.Error()), 2000);
                    MainWindow.Instance.SetTextStatus(ResourceKeys.MaybeIssuesAvailableDevices(), 2000);
                    // The banner is added only if the user's settings allow it; the status colour
                    // and text are always set.
                    if (SettingsManager.CurrentSettings.ShowMidiTroubleShooterBanner)
                    {
                        TroubleShooterNotice notice = new TroubleShooterNotice();
                        notice.Issue = TroubleShooterNotice.MidiTroubleShooterIssue.DeviceError;
                        MainWindow.Instance.AddUserControl(notice, true);
                    }
                });
            });
        }
    }

    /// <summary>
    /// Inserts or overwrites the state for the name, then rebuilds the whole list so colours and
    /// warning rows follow the change.
    /// </summary>
    public void SetChecked(string receiver, bool chosen)
    {
        if (this.chosen.ContainsKey(receiver))
        {
            this.chosen[receiver] = chosen;
        }
        else
        {
            this.chosen.Add(receiver, chosen);
        }
        RebuildDeviceList();
    }

    /// <summary>
    /// Returns only names whose stored state is true, in dictionary order.
    /// </summary>
    public List<string> GetCheckedDevices()
    {
        List<string> chosen = new List<string>();
        foreach(string key in this.chosen.Keys)
        {
            if (this.chosen[key])
            {
                chosen.Add(key);
            }
        }
        return chosen;
    }

    /// <summary>
    /// Reads the new state from the checkbox stored under the toggled item's label, then stores it
    /// before raising the event, so handlers calling GetCheckedDevices see the change.
    /// </summary>
    public void OnDeviceToggled(object? sender, RoutedEventArgs e)
    {
        string choice = (e as ToggleListPanel.ToggleChangedEventArgs)!.ItemLabel;
        bool isChosen = ((ToggleButton)deviceList.CheckBoxes[choice]).IsChecked!.Value;
        SetChecked(choice, isChosen);
        RoutedEventArgs selectionChangedEventArgs = new RoutedEventArgs(SelectionChangedEvent, this);
        RaiseEvent(selectionChangedEventArgs);
    }
}
