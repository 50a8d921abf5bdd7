/*
 * Fills a drop-down with MIDI device names taken from one of four sources, chosen by two flags for
 * available versus selected and output versus input. The names are sorted, and a label is placed
 * first as a placeholder. Every property setter and every device refresh rebuilds the list, and a
 * double-click on the list raises a bubbling SelectionChanged event.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using System.Collections.Generic;
using System.Linq;
using App.Model;
using A;
using wa;

namespace App.Views2;

public partial class DeviceListView : UserControl
{

	public static readonly RoutedEvent<RoutedEventArgs> SelectionChangedEvent =
            RoutedEvent.Register<DeviceListView, RoutedEventArgs>("SelectionChanged", RoutingStrategies.Bubble);

    public event EventHandler<RoutedEventArgs> SelectionChanged
    {
        add => AddHandler(SelectionChangedEvent, value);
        remove => RemoveHandler(SelectionChangedEvent, value);
    }

	private bool available = false;
    /// <summary>
    /// Each setter rebuilds the list, so changing several properties causes several rebuilds.
    /// </summary>
    public bool ShowAvailable { get => available; set { available = value; UpdateComponent(); } }
	private bool output = false;
    public bool IsOutput { get => output; set { output = value; UpdateComponent(); } }

	/// <summary>
	/// Placeholder text shown as the first entry until the Label property replaces it.
	/// </summary>
	private string initial = ResourceKeys.NoMidiInput();

    public string Label { get => initial; set { initial = value; UpdateComponent(); } }

	private bool autoRefresh = true;
    public bool AutoRefresh { get => autoRefresh; set { autoRefresh = value; UpdateComponent(); } }

	public string SelectedDevice
    {
		get => deviceListBox.Text;
		set => deviceListBox.Text = value;
    }

	/// <summary>
	/// True when the chosen text equals the placeholder after both are passed through the same
	/// normalizer, which is the case when no device is chosen.
	/// </summary>
	public bool MatchesLabel() => NameNormalizer.Normalize(SelectedDevice) == NameNormalizer.Normalize(initial);

	public DeviceListView()
	{
		InitializeComponent();
        // Subscribes to the static refresh notice; the handler moves the rebuild onto the UI
        // thread.
        MidiDeviceManager.DevicesRefreshed += Connector_TopologyChanged;
		UpdateComponent();
	}
	
	private void UpdateComponent()
	{
        List<MidiDeviceRef> changers;
		if (available)
		{
			if (output){
				changers = MidiDeviceManager.GetOutputDevices().Cast<MidiDeviceRef>().ToList();
			}else{
				changers = MidiDeviceManager.GetInputDevices().Cast<MidiDeviceRef>().ToList();
			}
		}else
        {
			if (output)
			{
				changers = MidiDeviceManager.GetSelectedOutputDevices().Cast<MidiDeviceRef>().ToList();
			}
			else
			{
				changers = MidiDeviceManager.GetSelectedInputDevices().Cast<MidiDeviceRef>().ToList();
			}
		}
		List<string> options = new();
		foreach(MidiDeviceRef changer in changers)
        {
			options.Add(changer.GetName());
        }
		// The names are sorted before the placeholder is inserted, so the label always stays
		// first: devices Beta and Alpha with label None give None, Alpha, Beta.
		options.Sort();
		options.Insert(0, Label);
		// Replaces the whole item list instead of editing it. Replacing it clears the selection, so
		// the chosen text is put back.
		string selected = deviceListBox.Text;
		deviceListBox.ItemsSource = options;
		deviceListBox.Text = selected;
    }

	private void Connector_TopologyChanged(object? sender, EventArgs e)
	{
        Avalonia.Threading.Dispatcher.UIThread.Invoke(() => { UpdateComponent(); });
    }

    private void ListBox_DoubleClicked(object? sender, RoutedEventArgs e)
    {
        RoutedEventArgs doubleClickedEventArgs = new RoutedEventArgs(SelectionChangedEvent, this);
        RaiseEvent(doubleClickedEventArgs);
    }
}
