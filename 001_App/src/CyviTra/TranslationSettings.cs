/*
 * Holds one translation entry's settings as plain public fields with defaults. They cover how an
 * input is matched (MIDI, OSC or keys), what it executes, hold timing, cooldown, process
 * conditions and tutorial progress. There is no logic here; the initial values are what a newly
 * created entry starts with.
 */
using System.Reflection;
using wa;

namespace CyviTra
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class TranslationSettings
    {
        public int ID;
        public int FolderID = -1;
        public int PanelIndex = -1;
        public string Name = ResourceKeys.a();
        public int ColorR = -1;
        public int ColorG = -1;
        public int ColorB = -1;
        public string Description = ResourceKeys.a();
        public bool IsActive = true;
        public string Profile = ResourceKeys.CD();

        /// <summary>
        /// A new entry matches MIDI NOTE_ON input by default, with MIDIValue at 1 and
        /// MIDIValueRangeEnd at 127, the top of MIDI's 7-bit data range.
        /// </summary>
        public TranslationInputType InputType = TranslationInputType.MIDI;
        public int MIDINumber = -1;
        public int MIDIValue = 1;
        public int MIDIValueRangeEnd = 127;
        public TranslationMidiEventType MIDIType = TranslationMidiEventType.NOTE_ON;
        public int MIDIChannel = -1;
        public bool SilenceMIDI = true;
        public bool ExactVelocityMatch = false;
        public bool ExactDeviceMatch = false;
        public string Device;
        public CCValueMatchType CCMatchType = CCValueMatchType.EXACT;
        public PitchbendValueMatchType PitchBendMatchType = PitchbendValueMatchType.EXACT;
        public string InputOscAddress;
        /// <summary>
        /// Both lists start with one element, so the first OSC argument and its EXACT condition
        /// line up at index 0.
        /// </summary>
        public System.Collections.Generic.List<object> InputOscArguments = new() { true };
        public bool SilenceOsc = true;
        public System.Collections.Generic.List<OscValueMatchType> InputOscArgumentConditions = new() { OscValueMatchType.EXACT };
        /// <summary>
        /// Starts empty, so no range ends are set for a new entry.
        /// </summary>
        public System.Collections.Generic.Dictionary<int, double> InputOscArgumentRangeEnds = new();
        public bool ExactOscPortMatch = false;
        public int? InputOscPort = null;
        public KeyAction InputKeyType = KeyAction.DOWN;
        public System.Collections.Generic.List<SharpHook.Data.KeyCode> InputKeys = new();
        public bool InputKeysExactMatch = false;
        public bool ExactCCValueMatch = false;
        public bool MatchPitchBendValue;
        public bool ApproximatePitchBend = false;

        /// <summary>
        /// By default a match executes a key action of type DOWN_THEN_UP with an empty key list.
        /// </summary>
        public TranslationExecutionType ExecutionType = TranslationExecutionType.KEY;
        public System.Collections.Generic.List<SharpHook.Data.KeyCode> Keys = new();
        public KeyAction KeyType = KeyAction.DOWN_THEN_UP;
        public MouseButton ClickType = MouseButton.LEFT;
        public ClickAction ClickAction = ClickAction.CLICK;
        /// <summary>
        /// The click location starts at (0, 0) with both flags false.
        /// </summary>
        public MouseCoordinates ClickLocation = new(0, 0, false, false);
        public bool DoubleClick = false;
        public int ScrollDelta = -2;
        public string Script = null;
        public string Subscript = ResourceKeys.Cd();
        public System.Collections.Generic.Dictionary<string, string> ScriptParameters = new();
        public TranslationMidiEventType ExecutionMIDIType = TranslationMidiEventType.NOTE_ON;
        public int ExecutionMIDINumber = -1;
        public int ExecutionMIDIValue;
        public int ExecutionMIDIChannel;
        public string ExecutionMIDIDevice;
        public string OutputOscAddress;
        public System.Collections.Generic.List<object> OutputOscArguments = new();

        /// <summary>
        /// Hold mode is off by default; if it is enabled, the release mode defaults to
        /// AFTER_DURATION with a duration of 1.0.
        /// </summary>
        public bool ExecutionHoldModeEnabled = false;
        public TranslationExecutionHoldReleaseMode ExecutionHoldReleaseMode = TranslationExecutionHoldReleaseMode.AFTER_DURATION;
        public double ExecutionHoldDuration = 1.0;

        /// <summary>
        /// A cooldown of 0 is the default for a new entry.
        /// </summary>
        public double Cooldown = 0;

        /// <summary>
        /// The process filters start as empty arrays rather than null, so code that reads them can
        /// iterate without a null check.
        /// </summary>
        public string[] OnlyWhenRunningProcesses = new System.Collections.Generic.List<string>().ToArray();
        public string[] NotWhenRunningProcesses = new System.Collections.Generic.List<string>().ToArray();
        public string[] OnlyWhenFocussingProcesses = new System.Collections.Generic.List<string>().ToArray();

        /// <summary>
        /// These start at the first tutorial step with both settings panels marked as not yet
        /// opened.
        /// </summary>
        public int TutorialStep = 0;
        public bool OpenedLabelSettings = false;
        public bool OpenedAdvancedSettings = false;
    }
}
