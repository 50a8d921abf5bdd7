/*
 * Connects the recording panel to CurrentSettings and Recorder. Plain toggles and the volume go
 * straight into the settings, while the enabled flag, tempo, resolution, silence timeout and
 * retention count go through Recorder setters. The two hotkey editors are loaded once in the
 * constructor and serialise back into the settings whenever they change. Recorded controllers are
 * edited as comma-separated text, which is parsed on every edit into a list of integers.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using App.Model;
using App.Views;
using CyviTra;
using CyviTra.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using Views;
using wa;
using static App.Views.SettingsManager;

namespace App.Views2;

public partial class MidiRecordingView : UserControl
{
    public static MidiRecordingView? Instance;

	public MidiRecordingView()
	{
		InitializeComponent();
		// Assigned after InitializeComponent, so Instance is only published once its controls
		// exist.
		Instance = this;
        // Each editor gets its stored setting, the build number and its own key list: Space for
        // split, and Left Control, Left Meta and K for paste. No MIDI message is passed.
        SplitActionHotkey.LoadSettings(CurrentSettings.MidiRecordingSplitAction, CurrentSettings.AppVersionBuild, new List<SharpHook.Data.KeyCode>() { SharpHook.Data.KeyCode.VcSpace }, (MidiMessage?)null);
        PasteActionHotkey.LoadSettings(CurrentSettings.MidiRecordingPasteAction, CurrentSettings.AppVersionBuild, new List<SharpHook.Data.KeyCode>() { SharpHook.Data.KeyCode.VcLeftControl, SharpHook.Data.KeyCode.VcLeftMeta, SharpHook.Data.KeyCode.VcK }, (MidiMessage?)null);
        RefreshSettings();
    }

    public void RefreshSettings()
    {
        RecordingEnabledCheckBox.IsChecked = CurrentSettings.MidiRecordingEnabled;
        PlayInstrumentCheckBox.IsChecked = CurrentSettings.PlayInstrument;
        // A standard Avalonia Slider, set through Value and reported through
        // RangeBaseValueChangedEventArgs, unlike the custom sliders around it.
        InstrumentVolumeSlider.Value = CurrentSettings.InstrumentVolume;
        BpmSlider.SetValue(CurrentSettings.BPM);
        PpqSlider.SetValue(CurrentSettings.PPQ);
        SilenceTimeoutSlider.SetValue(CurrentSettings.MidiRecordingSilenceTimeout);
        MaxSavedRecordingsSlider.SetValue(CurrentSettings.MidiRecordingMaxSavedRecordings);
        // Each stored number is converted to text before joining; entries stored as -1 come back
        // as the text that ResourceKeys.CX() returns, which the TextChanged handler maps back to
        // -1.
        RecordedCcTextBox.Text = A.NameNormalizer.A(new List<int>(CurrentSettings.MidiRecordingRecordedCC).ConvertAll(Convert.ToString).ToArray(), ResourceKeys.fK()).Replace(ResourceKeys.nF(), ResourceKeys.CX());
        CombineChannelsCheckBox.IsChecked = CurrentSettings.MidiRecordingCombineChannels;
    }

    private void MidiRecordingEnabled_Click(object? sender, RoutedEventArgs e)
    {
        Recorder.SetRecordingEnabled(RecordingEnabledCheckBox.IsChecked ?? false);
    }

    private void PlayInstrument_Click(object? sender, RoutedEventArgs e)
    {
        bool chk = PlayInstrumentCheckBox.IsChecked ?? false;
        CurrentSettings.PlayInstrument = chk;
        // Every toggle of the instrument also resets the tray icon's timed mute.
        TrayIconManager.ResetTimedMute();
    }

    private void InstrumentVolume_ValueChanged(object? sender, Avalonia.Controls.Primitives.RangeBaseValueChangedEventArgs e)
    {
        CurrentSettings.InstrumentVolume = (int)InstrumentVolumeSlider.Value;
    }

    private void BPM_Changed(object? sender, RoutedEventArgs e)
    {
        // .Value throws when the slider is empty, and the cast drops any fraction: 120.9 becomes
        // 120.
        Recorder.SetBpm((int)BpmSlider.GetValue().Value); 
    }

    private void PPQ_Changed(object? sender, RoutedEventArgs e)
    {
        Recorder.SetPpq((int)PpqSlider.GetValue().Value);
    }

    private void SilenceTimeout_Changed(object? sender, RoutedEventArgs e)
    {
        Recorder.SetSilenceTimeout((int)SilenceTimeoutSlider.GetValue().Value);
    }

    private void MaxSavedRecordings_Changed(object? sender, RoutedEventArgs e)
    {
        Recorder.SetMaxSavedRecordings((int)MaxSavedRecordingsSlider.GetValue().Value, false);
    }

    public void OnSplitActionChanged(object? sender, RoutedEventArgs e)
    {
        CurrentSettings.MidiRecordingSplitAction = SplitActionHotkey.SerializeSettings();
    }

    private void OpenRecordingsFolder_Click(object? sender, RoutedEventArgs e)
    {
        Recorder.ResetSession();
    }

    public void OnPasteActionChanged(object? sender, RoutedEventArgs e)
    {
        CurrentSettings.MidiRecordingPasteAction = PasteActionHotkey.SerializeSettings();
    }

    private void PasteMidiRecordingFile_Click(object? sender, RoutedEventArgs e)
    {
        Recorder.PlayLastRecording();
    }

    private void MidiRecordingRecordedCC_TextChanged(object? sender, TextChangedEventArgs e)
    {
        // Each resulting piece is kept only if it equals the CX text or parses as an integer. For
        // the pieces 1, x and 64, x is dropped and the list becomes [1, 64].
        var ccs = A.NameNormalizer.A(RecordedCcTextBox.Text!, ',');

        List<int> output = new();
        foreach (string cc in ccs)
        {
            if (cc == ResourceKeys.CX())
            {
                // Stored as -1, which RefreshSettings turns back into the same text.
                output.Add(-1);
                continue;
            }
            if (int.TryParse(cc, out int cco))
            {
                output.Add(cco);
            }
        }
        // The whole list is replaced on every keystroke, so half-typed entries are skipped and
        // duplicates are kept in the order typed.
        CurrentSettings.MidiRecordingRecordedCC = output;
    }

    private void MidiRecordingCombineChannels_Click(object? sender, RoutedEventArgs e)
    {
        bool chk = CombineChannelsCheckBox.IsChecked ?? false;
        CurrentSettings.MidiRecordingCombineChannels = chk;
    }
}
