/*
 * Hosts the recording controls and two galleries of takes: the left gallery holds every recording,
 * and the right one holds only archived ones. Recorder events keep both galleries in step, and
 * only one gallery is visible at a time. The constructor subscribes to Recorder and then calls
 * RefreshState, which picks ActivePanel. Every keyboard and button action works on that active
 * gallery.
 */
using System;
using System.Collections.Generic;
using App.Model;
using App.Views;
using App.Views2;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using SharpHook.Data;

namespace Views;

public partial class RecordingPanel : UserControl
{
    /// <summary>
    /// Set by the constructor, so it points at the most recently built panel.
    /// </summary>
    public static RecordingPanel Instance = null!;
    /// <summary>
    /// Static, so the archived choice outlives any one panel and is reapplied by RefreshState.
    /// </summary>
    private static bool ShowArchived;
    /// <summary>
    /// Assigned only in RefreshState, which the constructor calls before any handler can run.
    /// </summary>
    private FileGalleryView ActivePanel = null!;
    private bool SkipSetVolumeEvent = false;

    public RecordingPanel()
    {
        InitializeComponent(true);
        if (Instance != null)
        {
            Recorder.RecordingsChanged -= Instance.OnRecordingsChanged;
            Recorder.RecordingMoved -= Instance.OnRecordingMoved;
        }
        Instance = this;
        Recorder.RecordingsChanged += OnRecordingsChanged;
        Recorder.RecordingMoved += OnRecordingMoved;

        // Runs after InitializeComponent so the named controls exist, and sets ActivePanel before
        // any event arrives.
        RefreshState();
    }

    public void RefreshState()
    {
        MidiRecordCheckBox.IsChecked = SettingsManager.CurrentSettings.MidiRecordingEnabled;
        VolumeSlider.Value = SettingsManager.CurrentSettings.InstrumentVolume;
        ArmRecordingCheckBox.IsChecked = ShowArchived;

        if (ShowArchived)
        {
            RightTrackView.IsVisible = true;
            LeftTrackView.IsVisible = false;
            ActivePanel = RightTrackView;
        }
        else
        {
            LeftTrackView.IsVisible = true;
            RightTrackView.IsVisible = false;
            ActivePanel = LeftTrackView;
        }

        // The gallery that just became visible is asked to lay out and recheck item visibility.
        ActivePanel.ScheduleLayout();
        ActivePanel.ScheduleVisibilityCheck();
    }

    private void OnRecordingsChanged(object? sender, EventArgs eventArgs)
    {
        // Invoke runs the body on the UI thread and waits for it, so the galleries are changed
        // only from that thread.
        Avalonia.Threading.Dispatcher.UIThread.Invoke(() =>
        {
            // The cast throws InvalidCastException if any other EventArgs type is passed.
            RecordingsChangedEventArgs eventData = (RecordingsChangedEventArgs) eventArgs;
            if (eventData.Added.Count > 0)
            {
                // The left gallery takes every added recording, and the right takes only archived
                // ones. For example, adding A (archived) and B gives the left gallery A and B, and
                // the right gallery only A.
                LeftTrackView.RebuildItems(eventData.Added);

                List<Recording> archivedAdded = new List<Recording>();
                foreach (Recording recording in eventData.Added)
                {
                    if (recording.Archived)
                    {
                        archivedAdded.Add(recording);
                    }
                }
                RightTrackView.RebuildItems(archivedAdded);
            }

            if (eventData.Removed.Count > 0)
            {
                LeftTrackView.RemoveItems(eventData.Removed);

                List<Recording> archivedRemoved = new List<Recording>();
                foreach (Recording recording in eventData.Removed)
                {
                    if (recording.Archived)
                    {
                        archivedRemoved.Add(recording);
                    }
                }
                RightTrackView.RemoveItems(archivedRemoved);
            }

            // The null-conditional calls skip the layout and flash when the active gallery is
            // empty.
            ActivePanel.ClearSelection();
            ActivePanel.GetFirstItem()?.InitializeLayout();
            ActivePanel.GetFirstItem()?.FlashAnimation?.Schedule(0);
        });
    }

    private void OnRecordingMoved(object? sender, EventArgs e)
    {
        Recording recording = sender as Recording;

        // Only the right gallery changes, since the left lists every take whatever its archive
        // state.
        if (recording.Archived)
        {
            RightTrackView.RebuildItems(new List<Recording>() { recording });
            return;
        }
        RightTrackView.RemoveItems(new List<Recording>() { recording });
    }

    private void OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            ActivePanel.ClearSelection();
            return;
        }
        if (e.Key == Key.Delete)
        {
            ActivePanel.ConfirmRemoveSelected();
            return;
        }
        // The handler fires on Ctrl or S, then checks the tracked key state, so Ctrl+S works
        // whichever key is pressed first.
        if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl || e.Key == Key.S)
        {
            if (PressedKeyTracker.IsPressed(KeyCode.VcLeftControl) || PressedKeyTracker.IsPressed(KeyCode.VcRightControl))
            {
                if (PressedKeyTracker.IsPressed(KeyCode.VcS))
                {
                    ActivePanel.ConfirmDeleteSelected();
                }
            }
        }
    }

    private void ToggleMidiRecording(object? d, RoutedEventArgs e)
    {
        // An indeterminate (null) check state counts as off.
        Recorder.SetRecordingEnabled(MidiRecordCheckBox.IsChecked.GetValueOrDefault());
    }

    private void OnInstrumentVolumeChanged(object? d, RangeBaseValueChangedEventArgs e)
    {
        if (SkipSetVolumeEvent)
        {
            return;
        }
        // The cast truncates, so 42.7 is stored as 42; the markup caps the slider at 100.
        SettingsManager.CurrentSettings.InstrumentVolume = (int)VolumeSlider.Value;
    }

    private void OnShowArchivedChecked(object? d, RoutedEventArgs e)
    {
        ShowArchived = ArmRecordingCheckBox.IsChecked.GetValueOrDefault();
        // Clears the gallery that is being hidden, before RefreshState switches ActivePanel.
        ActivePanel.ClearSelection();
        ActivePanel.RefreshItemStates();

        RefreshState();
    }

    private void OnShowTabsClicked(object? sender, RoutedEventArgs e)
    {
        global::App.Views.MainWindow.Instance.MainTabs.SelectedIndex = 0;
        MainWindow.Instance.mainTabs.SelectedIndex = 3;
    }

    private void OnOpenFileClicked(object? sender, RoutedEventArgs e)
    {
        SongTimelineControl? selected = ActivePanel.GetFirstItem();

        // With no selection or a missing file, this falls back to opening the folder that matches
        // the archived checkbox.
        if (selected != null && selected.Song.File.Exists)
        {
            ProcessHelper.LaunchExternalTarget(selected.Song.File.FullName, false);
            return;
        }

        ProcessHelper.LaunchExternalTarget(ArmRecordingCheckBox.IsChecked.GetValueOrDefault() ? Recorder.ArchiveFolder : Recorder.RecordingsFolder, false);
    }
}
