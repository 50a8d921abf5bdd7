/*
 * Holds every user preference, each with a default value given in its initializer. SettingsManager
 * deserializes saved JSON into this type, or creates it with new() when no file loads. On each
 * save it updates AppVersionBuild and TotalRuntime and serializes the whole object. Some defaults
 * come from SettingsManager's window-size constants, and the highlighting colors start as a copy
 * of HighlightTheme's defaults.
 */
using Newtonsoft.Json;
using SharpHook.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using App.Model;
using App.Views;

namespace CyviTra
{
    /// <summary>
    /// Saved with snake_case names, so AppWindowWidth is stored as app_window_width. Renaming a
    /// member changes its key, and the old saved value is then ignored and the default used.
    /// Newtonsoft writes public fields as well as properties, so fields such as InputOscPorts are
    /// saved too. The serializer replaces collections instead of adding to them, so a saved
    /// input_osc_ports of [] gives an empty list, not [9000]. Members missing from the JSON keep
    /// their initializer values.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class UserSettingsProperties
    {
        /// <summary>
        /// True if CyviTra should open to its system tray on launch.
        /// </summary>
        public bool LaunchMinimized { get; set; } = false;

        /// <summary>
        /// True after the Script Hub warning message has been acknowledged.
        /// </summary>
        public bool HasSeenScriptHubWarning = false;

        /// <summary>
        /// The last state of the main window.
        /// </summary>
        public string AppWindowState { get; set; } = wa.ResourceKeys.bj();

        /// <summary>
        /// The width of the window when it opens.
        /// </summary>
        public int AppWindowWidth { get; set; } = SettingsManager.DefaultWindowWidth;

        /// <summary>
        /// The height of the window when it opens.
        /// </summary>
        public int AppWindowHeight { get; set; } = SettingsManager.DefaultWindowHeight;

        /// <summary>
        /// True to launch CyviTra on computer startup.
        /// </summary>
        public bool LaunchOnStartup { get; set; } = true;

        /// <summary>
        /// True to keep CyviTra in the taskbar/system tray when minimized.
        /// </summary>
        public bool HideToTrayWhenMinimized { get; set; } = true;

        /// <summary>
        /// True to show CyviTra in the dock/taskbar when running.
        /// </summary>
        public bool ShowInDock { get; set; } = true;

        /// <summary>
        /// Selected Tab in Main Window
        /// </summary>
        public int SelectedTab { get; set; } = 1;

        /// <summary>
        /// True to allow sharing app usage, performance, and crash data.
        /// </summary>
        public bool ShareAppData { get; set; } = true;

        /// <summary>
        /// True to force beta updates even if beta not selected.
        /// </summary>
        public bool BetaUpdates { get; set; }

        /// <summary>
        /// True to allow updating CyviTra automatically.
        /// </summary>
        public bool AutoUpdate { get; set; } = true;

        /// <summary>
        /// True to show when updating CyviTra automatically.
        /// </summary>
        public bool NotifyOnUpdate { get; set; } = true;

        /// <summary>
        /// True to show tooltips in the user interface.
        /// </summary>
        public bool ShowTooltips { get; set; } = true;

        /// <summary>
        /// True to show a warning if opening CyviTra from an unsupported location.
        /// </summary>
        public bool ShowIncorrectAppLocationWarning { get; set; } = true;

        /// <summary>
        /// The last location to clean as CyviTra was opened from the incorrect location.
        /// </summary>
        public string IncorrectLocationToClean { get; set; } = null;

        /// <summary>
        /// Stores the last app build version used.
        /// </summary>
        public int AppVersionBuild { get; set; } = A.AppInfo.BuildInfo.Build;

        /// <summary>
        /// Stores the total time CyviTra has been running.
        /// </summary>
        public TimeSpan TotalRuntime { get; set; } = TimeSpan.Zero;

        /// <summary>
        /// Stores the ID for the last marketing message dismissed.
        /// </summary>
        public string DismissedMarketingMessageID { get; set; } = null;

        /// <summary>
        /// The last write time of the app log.
        /// </summary>
        public long LastLogWriteTime { get; set; } = -1;

        /// <summary>
        /// True to sync with Discord.
        /// </summary>
        public bool SyncWithDiscord { get; set; } = false;

        /// <summary>
        /// Passphrase for the Discord sync.
        /// </summary>
        public string DiscordPassphrase { get; set; } = null;

        /// <summary>
        /// True to show missing app permissions detection.
        /// </summary>
        public bool ShowMissingPermissions { get; set; } = true;

        /// <summary>
        /// True to translate the key codes if the layout could be different between devices, otherwise False to keep key codes to how the device layout is used when sending/receiving.
        /// </summary>
        public bool ResolveInputLayout { get; set; } = false;

        /// <summary>
        /// True to allow throughput on the same device.
        /// </summary>
        public bool SameDeviceThroughput { get; set; }

        /// <summary>
        /// The key for the secure storage.
        /// </summary>
        public string SecureStorageKey { get; set; }

        /// <summary>
        /// Last selected input devices.
        /// </summary>
        public List<String> InputDevices { get; set; } = new List<String>();
        /// <summary>
        /// Known input devices.
        /// </summary>
        public List<String> KnownInputDevices = new List<String>();
        /// <summary>
        /// True to autodetct input devices.
        /// </summary>
        public bool AutoDetectInputDevices { get; set; } = true;
        /// <summary>
        /// Last selected output devices.
        /// </summary>
        public List<String> OutputDevices { get; set; } = new List<String>();
        /// <summary>
        /// The maximum number of events per second allowed to process from a MIDI device. Additional events are skipped to prevent excessive CPU usage by CyviTra.
        /// </summary>
        public int MaxMidiEventsPerSecond { get; set; } = 1000;
        /// <summary>
        /// The pulses per quarter note setting for MIDI clock pulse measurements.
        /// </summary>
        public int PPQ { get; set; } = 480;
        /// <summary>
        /// Enables the MIDI activity indicator to show in Advanced MIDI & OSC.
        /// </summary>
        public bool MidiActivityIndicator { get; set; } = true;
        /// <summary>
        /// Shows or hides the MIDI troubleshooter banner in Advanced.
        /// </summary>
        public bool ShowMidiTroubleShooterBanner { get; set; } = true;
        /// <summary>
        /// MIDI clock beats per minute.
        /// </summary>
        public int BPM { get; set; } = 120;
        /// <summary>
        /// Input OSC Ports to monitor for events.
        /// </summary>
        public List<int> InputOscPorts = new List<int>() { 9000 };
        /// <summary>
        /// Output OSC Ports to send events to.
        /// </summary>
        public List<int> OutputOscPorts = new List<int>() { };
        /// <summary>
        /// The maximum number of events per second allowed to process from OSC. Additional events are skipped to prevent excessive CPU usage by CyviTra.
        /// </summary>
        public int MaxOscEventsPerSecond = 1000;
        /// <summary>
        /// Enables the OSC activity indicator to show in Advanced MIDI & OSC.
        /// </summary>
        public bool OscActivityIndicator = true;

        /// <summary>
        /// Enables/disables MIDI auto-recording to file.
        /// </summary>
        public bool MidiRecordingEnabled { get; set; } = true;
        /// <summary>
        /// The number of seconds of inactive MIDI traffic to trigger recordings to split and save to file.
        /// </summary>        
        public int MidiRecordingSilenceTimeout { get; set; } = 5;
        /// <summary>
        /// The number of MIDI recordings to save at one time before deleting the oldest.
        /// </summary>
        public int MidiRecordingMaxSavedRecordings { get; set; } = 50;
        /// <summary>
        /// The action that CyviTra should do when splitting MIDI recordings. (Useful for DAW sync)
        /// </summary>
        public string MidiRecordingSplitAction { get; set; } = wa.ResourceKeys.a();
        /// <summary>
        /// The action that CyviTra should do after pasting a MIDI recording. (Useful for DAW sync)
        /// </summary>
        public string MidiRecordingPasteAction { get; set; } = wa.ResourceKeys.a();
        /// <summary>
        /// Enables/disables whether MIDI recordings should be saved as seperate MIDI channels, or combined into one.
        /// </summary>
        public bool MidiRecordingCombineChannels { get; set; } = true;
        /// <summary>
        /// The MIDI CC messages to record.
        /// </summary>
        public List<int> MidiRecordingRecordedCC { get; set; } = [1, 7, 11];

        public List<int> TestList { get; set; } = [1, 2, 5];

        /// <summary>
        /// The instrument volume
        /// </summary>
        public int InstrumentVolume { get; set; } = 50;
        /// <summary>
        /// True to always play the instrument when MIDI keys are played.
        /// </summary>
        public bool PlayInstrument { get; set; } = false;

        /// <summary>
        /// True if scripts should open when they are reloaded from disk and an error occurs.
        /// </summary>
        public bool ScriptingOpenOnError { get; set; } = true;
        /// <summary>
        /// True to always show the autocomplete menu.
        /// </summary>
        public bool AlwaysShowAutoCompleteMenu { get; set; } = true;

        /// <summary>
        /// True to allow web access in scripts.
        /// </summary>
        public bool ScriptingAllowWebAccess { get; set; } = true;
        /// <summary>
        /// True to allow file access in scripts.
        /// </summary>
        public bool ScriptingAllowFileAccess { get; set; } = true;

        /// <summary>
        /// The key combination to toggle the script inspector visibilities.
        /// </summary>
        public string ToggleInspector { get; set; } = wa.ResourceKeys.a();

        /// <summary>
        /// Script editor theme
        /// </summary>
        [Newtonsoft.Json.JsonProperty(ItemConverterType = typeof(global::Views.NullableColorJsonConverter))]
        public Dictionary<Scripting.Highlighting.HighlightProperty, Avalonia.Media.Color> ScriptEditorHighlightingScheme { get; set; } = HighlightTheme.CopyDefaultColors();

        /// <summary>
        /// Script editor font family name
        /// </summary>
        public string ScriptEditorFontFamilyName { get; set; } = wa.ResourceKeys.bK();

        /// <summary>
        /// Script editor font size
        /// </summary>
        public float ScriptEditorFontSize { get; set; } = 13;

        /// <summary>
        /// True to make the script explorer visible in the script editor.
        /// </summary>
        public bool ScriptExplorerVisible = true;

        /// <summary>
        /// True to make the script debug panel visible in the script editor.
        /// </summary>
        public bool ScriptDebugBarVisible = true;
    }
}
