/*
 * A plain, mutable record of how an input trigger is captured and matched. It holds the recorded
 * key, MIDI or OSC values together with flags that decide which of them must match. It has no
 * logic of its own, so every field default shown here is the starting state of a recording.
 */
using Avalonia.Interactivity;
using Avalonia.Threading;
using CyviTra.UI;
using Melanchall.DryWetMidi.Core;
using SharpHook.Data;
using System.Collections.Generic;
using System.Reflection;




namespace CyviTra.UI.Generic
{
    [Obfuscation(Exclude = true)]
    public class InputRecorderControlSettings
    {
        public TranslationInputType? InputType = null;

        public List<SharpHook.Data.KeyCode> InputKeys = new();
        public KeyAction InputKeyAction = KeyAction.DOWN;
        public TranslationMidiEventType? InputMIDIEventType = null;
        public int InputMIDIChannel = 0;
        public int InputMIDINumber = 0;
        public int InputMIDIValue = 0;
        public string InputMIDIDeviceName = null;
        /// <summary>
        /// A null range end, port, address or device name means that part was not set.
        /// </summary>
        public int? MidiValueRangeEnd = null;
        public int? OscPort = null;
        public string OscAddress = null;
        public List<object> OscArguments = new();
        public Dictionary<int, double> OscArgumentRangeEnds = new();

        /// <summary>
        /// These flags and match types choose how strictly a recorded trigger is compared. The OSC
        /// list starts with a single EXACT entry rather than empty.
        /// </summary>
        public bool ShouldDetectTriggers = true;
        public bool ShouldconsiderMIDIChannel = false;
        public bool ShouldConsiderMIDIVelocity = false;
        public bool ShouldConsiderMIDIDevice = false;
        public bool ShouldConsiderOscPort = false;
        public CCValueMatchType ActiveCCMatchType = CCValueMatchType.EXACT;
        public PitchbendValueMatchType ActivePitchBendMatchType = PitchbendValueMatchType.EXACT;
        public List<OscValueMatchType> ActiveOscMatchTypes = new() { OscValueMatchType.EXACT };

    }
}
