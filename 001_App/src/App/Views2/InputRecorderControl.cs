/*
 * Records one trigger (a key combination, a MIDI message or an OSC message) into
 * InputRecorderControlSettings, shows it on a single button, and later compares incoming input
 * against it. MIDI and OSC arrive through static events subscribed in the constructor. Keys arrive
 * through the grid's KeyDown/KeyUp while recording, and through a KeyComboTrigger while detecting.
 * Every change to the trigger passes through NotifyInputChanged, which clears override text,
 * rebuilds the key-combo registration, raises InputChanged and redraws on the UI thread. The
 * static ActiveRecorders list keeps recording to one instance at a time, and Detach must be called
 * to drop the static subscriptions.
 */
namespace App.Views2;

using System;
using System.Collections.Generic;
using System.Linq;
using A;
using App.Model;
using App.Views;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using CyviTra;
using global::Views;
using Melanchall.DryWetMidi.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SharpHook.Data;
using CyviTra.UI.Generic;
using wa;

public partial class InputRecorderControl : UserControl
{
    /// <summary>
    /// Every constructed instance is added here and only Detach removes it; StopAllRecorders walks
    /// this list so that starting one recording ends all others.
    /// </summary>
    public static readonly List<InputRecorderControl> ActiveRecorders = [];
    public const string DefaultPrompt = "Click to start recording MIDI or windows keys.";
    /// <summary>
    /// When non-null and input is not suspended, UpdateDisplay shows this instead of the trigger
    /// text; NotifyInputChanged resets it to null.
    /// </summary>
    private string _overrideText;
    private string _idleText = ResourceKeys.QN();
    private string _recordingText = ResourceKeys.Qn();
    private bool _isRecording;
    /// <summary>
    /// Null means no limit: the lifted comparison Count &gt;= null is false, so KeyDown never stops
    /// on it. With 2, a third distinct key is ignored.
    /// </summary>
    private int? _maxKeyCount;
    /// <summary>
    /// True after ClearInput: all Matches* methods return false and the button shows the idle or
    /// recording prompt; any Set*Input call or a key press while recording sets it back to false.
    /// </summary>
    private bool _inputSuspended;
    /// <summary>
    /// Holds the current key-combo registration; UpdateKeyComboTrigger unregisters it before
    /// creating a replacement, so at most one is live per instance.
    /// </summary>
    private KeyComboTrigger _keyComboTrigger;
    /// <summary>
    /// Filters which source handlers react; All lets MIDI, OSC and keys through, while MIDI, OSC or
    /// Key lets only that source through.
    /// </summary>
    private RecordingMode _recordingMode = RecordingMode.All;

    /// <summary>
    /// Raised by NotifyInputChanged after every change to the recorded trigger and bubbles up to
    /// parent controls.
    /// </summary>
    public static readonly RoutedEvent<RoutedEventArgs> InputChangedEvent =
        RoutedEvent.Register<InputRecorderControl, RoutedEventArgs>(ResourceKeys.Ql(), RoutingStrategies.Bubble);

    /// <summary>
    /// Raised only when the recording flag actually changes, from SetRecording or when KeyUp ends a
    /// key recording.
    /// </summary>
    public static readonly RoutedEvent<RoutedEventArgs> RecordingStateChangedEvent =
        RoutedEvent.Register<InputRecorderControl, RoutedEventArgs>(ResourceKeys.QM(), RoutingStrategies.Bubble);

    /// <summary>
    /// Raised on the UI thread by RaiseTriggerDetected when incoming MIDI, OSC or a key combo
    /// matches while detection is on.
    /// </summary>
    public static readonly RoutedEvent<RoutedEventArgs> TriggerDetectedEvent =
        RoutedEvent.Register<InputRecorderControl, RoutedEventArgs>(ResourceKeys.Qm(), RoutingStrategies.Bubble);

    /// <summary>
    /// Writes and reads snake_case property names. Replace makes deserialized lists and
    /// dictionaries replace the default-initialized collections instead of being appended to them.
    /// </summary>
    public static readonly JsonSerializerSettings SnakeCaseSettings = new()
    {
        ContractResolver = new DefaultContractResolver
        {
            NamingStrategy = new SnakeCaseNamingStrategy()
        },
        ObjectCreationHandling = ObjectCreationHandling.Replace
    };

    private static KeyAction[] HiddenKeyActions = [KeyAction.UP];

    /// <summary>
    /// Avalonia keys currently held during recording, with no duplicates from key repeat; a key
    /// recording ends when this empties on KeyUp.
    /// </summary>
    private List<Avalonia.Input.Key> _pressedKeys = [];

    /// <summary>
    /// Distinct converted key codes in press order for the current recording; cleared when a key
    /// recording ends or on ClearInput, so the next recording starts fresh.
    /// </summary>
    private List<KeyCode> _recordedKeys = [];
    /// <summary>
    /// LoadSettings assigns a new object here on its JSON path, so a reference to Settings taken
    /// earlier no longer reflects this control.
    /// </summary>
    public InputRecorderControlSettings Settings = new();

    static InputRecorderControl()
    {
        // Whenever a recorder's Background changes, copies it onto RecordButton, which stretches
        // over the whole grid and would otherwise cover the colour.
        AvaloniaObjectExtensions.AddClassHandler<InputRecorderControl>(((AvaloniaProperty<Avalonia.Media.IBrush>)Button.BackgroundProperty).Changed, static (p, _) => p.RecordButton.Background = p.Background);
    }

    public InputRecorderControl()
    {
        // Must run first so RootGrid and RecordButton exist before any handler can redraw.
        InitializeComponent();

        // Static events hold a reference to this instance until Detach unsubscribes it.
        MidiDeviceManager.MessageInspected += OnMidiMessageInspected;
        OscBridge.MessageReceivedB += OnOscMessageReceived;
        ActiveRecorders.Add(this);
    }

    public void AddInputChangedHandler(EventHandler<RoutedEventArgs> handler)
    {
        AddHandler(InputChangedEvent, handler);
    }

    public void RemoveInputChangedHandler(EventHandler<RoutedEventArgs> handler)
    {
        RemoveHandler(InputChangedEvent, handler);
    }

    public void AddRecordingStateChangedHandler(EventHandler<RoutedEventArgs> handler)
    {
        AddHandler(RecordingStateChangedEvent, handler);
    }

    public void RemoveRecordingStateChangedHandler(EventHandler<RoutedEventArgs> handler)
    {
        RemoveHandler(RecordingStateChangedEvent, handler);
    }

    public void AddTriggerDetectedHandler(EventHandler<RoutedEventArgs> handler)
    {
        AddHandler(TriggerDetectedEvent, handler);
    }

    public void RemoveTriggerDetectedHandler(EventHandler<RoutedEventArgs> handler)
    {
        RemoveHandler(TriggerDetectedEvent, handler);
    }

    /// <summary>
    /// Counterpart of the constructor: without it the instance keeps reacting to every MIDI and OSC
    /// message and to its key combination, and stays in ActiveRecorders, where StopAllRecorders
    /// keeps calling it.
    /// </summary>
    public void Detach()
    {
        MidiDeviceManager.MessageInspected -= OnMidiMessageInspected;
        OscBridge.MessageReceivedB -= OnOscMessageReceived;
        _keyComboTrigger?.Unregister();
        ActiveRecorders.Remove(this);
    }
    
    /// <summary>
    /// The names other classes call these members by: the settings, the match tests, detaching,
    /// the recording state (which is also what "expanded" means for the tutorial) and the trigger
    /// text.
    /// </summary>
    public InputRecorderControlSettings nX => Settings;
    public bool A(MidiMessage message) => MatchesMidi(message);
    public bool A(LabeledList message) => MatchesOsc(message);
    public void A() => Detach();
    public void A(CCValueMatchType value) => SetActiveCcMatchType(value);
    public void A(PitchbendValueMatchType value) => SetActivePitchBendMatchType(value);
    public bool f() => GetIsRecording();
    public bool IsExpanded() => GetIsRecording();
    public string? M() => BuildTriggerText();

    public string GetIdleText()
    {
        return _idleText;
    }

    public void SetIdleText(string value)
    {
        _idleText = value;
        RefreshDisplay();
    }

    public string GetRecordingText()
    {
        return _recordingText;
    }

    public void SetRecordingText(string value)
    {
        _recordingText = value;
        RefreshDisplay();
    }

    public bool GetInputSuspended()
    {
        return _inputSuspended;
    }

    /// <summary>
    /// Unlike the other setters, this goes through NotifyInputChanged, so it also raises
    /// InputChanged and rebuilds the key-combo registration.
    /// </summary>
    public void SetInputSuspended(bool value)
    {
        _inputSuspended = value;
        NotifyInputChanged();
    }

    public bool GetDetectTriggers()
    {
        return Settings.ShouldDetectTriggers;
    }

    /// <summary>
    /// Rebuilds the key-combo registration so that turning detection off unregisters the key
    /// listener; the MIDI and OSC handlers read the flag on every message.
    /// </summary>
    public void SetDetectTriggers(bool value)
    {
        Settings.ShouldDetectTriggers = value;
        UpdateKeyComboTrigger();
    }

    public bool GetConsiderMidiChannel()
    {
        return Settings.ShouldconsiderMIDIChannel;
    }

    /// <summary>
    /// These matching options are read live by MatchesMidi and BuildTriggerText, so their setters
    /// only need a redraw.
    /// </summary>
    public void SetConsiderMidiChannel(bool value)
    {
        Settings.ShouldconsiderMIDIChannel = value;
        RefreshDisplay();
    }

    public bool GetConsiderMidiVelocity()
    {
        return Settings.ShouldConsiderMIDIVelocity;
    }

    public void SetConsiderMidiVelocity(bool value)
    {
        Settings.ShouldConsiderMIDIVelocity = value;
        RefreshDisplay();
    }

    public CCValueMatchType GetActiveCcMatchType()
    {
        return Settings.ActiveCCMatchType;
    }

    public void SetActiveCcMatchType(CCValueMatchType value)
    {
        Settings.ActiveCCMatchType = value;
        RefreshDisplay();
    }

    public PitchbendValueMatchType GetActivePitchBendMatchType()
    {
        return Settings.ActivePitchBendMatchType;
    }

    public void SetActivePitchBendMatchType(PitchbendValueMatchType value)
    {
        Settings.ActivePitchBendMatchType = value;
        RefreshDisplay();
    }

    public bool GetConsiderMidiDevice()
    {
        return Settings.ShouldConsiderMIDIDevice;
    }

    public void SetConsiderMidiDevice(bool value)
    {
        Settings.ShouldConsiderMIDIDevice = value;
        RefreshDisplay();
    }

    public int? GetMaxKeyCount()
    {
        return _maxKeyCount;
    }

    /// <summary>
    /// Only limits keys pressed afterwards; keys already recorded are not trimmed.
    /// </summary>
    public void SetMaxKeyCount(int? value)
    {
        _maxKeyCount = value;
    }

    public bool GetIsRecording()
    {
        return _isRecording;
    }

    public void SetRecording(bool value)
    {
        // StopAllRecorders also stops this instance, so wasRecording is read afterwards. Starting
        // while already recording therefore raises RecordingStateChanged once for the stop and
        // once for the restart.
        if (value)
        {
            StopAllRecorders();
        }

        var wasRecording = _isRecording;
        _isRecording = value;
        if (wasRecording != _isRecording)
        {
            RaiseRecordingStateChanged();
            RefreshDisplay();
        }

        if (_isRecording)
        {
            // RecordButton is not focusable, so the grid must hold focus to receive the KeyDown
            // and KeyUp events that record keys.
            RootGrid.Focus();
        }
    }

    public RecordingMode GetRecordingMode()
    {
        return _recordingMode;
    }

    public void SetRecordingMode(RecordingMode value)
    {
        _recordingMode = value;
    }

    public TranslationInputType? GetInputType()
    {
        return Settings.InputType;
    }

    public List<KeyCode> GetInputKeys()
    {
        // Returns a copy so callers cannot change the stored combination.
        return new(Settings.InputKeys);
    }

    /// <summary>
    /// Builds a new message from the stored fields on each call, with no device; null when no MIDI
    /// event type is stored, as after ClearInput.
    /// </summary>
    public MidiMessage? GetMidiTrigger()
    {
        if (!Settings.InputMIDIEventType.HasValue) return null;

        return new MidiMessage(MidiHelper.CreateEvent(EventTypeConverter.ToMidiEventType(Settings.InputMIDIEventType.Value), Settings.InputMIDINumber, Settings.InputMIDIValue, Settings.InputMIDIChannel), null);
    }

    public LabeledList? GetOscTrigger()
    {
        if (Settings.OscAddress == null) return null;

        // The OSC port travels in the list's Index.
        return new LabeledList(Settings.OscAddress, Settings.OscArguments) { Index = Settings.OscPort };
    }

    public string? GetMidiDeviceName()
    {
        return Settings.InputMIDIDeviceName;
    }

    /// <summary>
    /// Copies the list. Dispatcher.UIThread.Invoke runs OnKeyInputSet synchronously on the UI
    /// thread, so InputChanged has fired before this returns.
    /// </summary>
    public void SetKeyInput(List<KeyCode> keys, KeyAction keyAction = KeyAction.STROKE)
    {
        Settings.InputType = TranslationInputType.KEY;
        Settings.InputKeys = new(keys);
        Settings.InputKeyAction = keyAction;
        _inputSuspended = false;
        Avalonia.Threading.Dispatcher.UIThread.Invoke(OnKeyInputSet);
    }
    
    /// <summary>
    /// Sets this recorder state to represent a given MIDI event.
    /// </summary>
    /// <param name="midiEvent"></param>
    /// <param name="deviceName">MidiInput identifier this midi event was received from. Only relevant for MIDI inputs.</param>
    /// <param name="rangeEnd">If this input track should include an input range this is it(inclusive).</param>
    public void SetMidiInput(MidiMessage midiEvent, string? deviceName = null, int? rangeEnd = null)
    {
        Settings.InputType = TranslationInputType.MIDI;
        Settings.InputMIDIEventType = EventTypeConverter.ToTranslationEventType(midiEvent.Event.EventType, TranslationMidiEventType.NOTE);
        Settings.InputMIDINumber = midiEvent.Data1;
        Settings.InputMIDIValue = midiEvent.Data2;
        Settings.MidiValueRangeEnd = rangeEnd;
        Settings.InputMIDIDeviceName = deviceName;
        // The channel is stored even when channel matching is off, so enabling it later matches
        // against the recorded channel.
        Settings.InputMIDIChannel = midiEvent.Channel;
        _inputSuspended = false;
        Avalonia.Threading.Dispatcher.UIThread.Invoke(OnMidiInputSet);
    }

    public void SetOscInput(LabeledList c, int? port)
    {
        Settings.InputType = TranslationInputType.OSC;
        Settings.OscPort = port;
        Settings.OscAddress = c.Prefix;
        // Copies the argument list; null items leave OscArguments null.
        Settings.OscArguments = c.Items?.ToList();
        _inputSuspended = false;
        Avalonia.Threading.Dispatcher.UIThread.Invoke(OnOscInputSet);
    }

    /// <summary>
    /// Maps a saved Translation onto this control. The match options are copied first so the
    /// Set*Input calls below redraw with them already in place.
    /// </summary>
    public void LoadTranslation(Translation t)
    {
        var s = t.Settings;
        // A channel of -1 means any channel; Math.Max below turns it into channel 0 only for
        // building the event.
        Settings.ShouldconsiderMIDIChannel = s.MIDIChannel != -1;
        Settings.ShouldConsiderMIDIDevice = s.ExactDeviceMatch;
        Settings.ShouldConsiderMIDIVelocity = s.ExactVelocityMatch;
        Settings.ActiveCCMatchType = s.CCMatchType;
        Settings.ActivePitchBendMatchType = s.PitchBendMatchType;
        Settings.ShouldConsiderOscPort = s.ExactOscPortMatch;
        Settings.ActiveOscMatchTypes = s.InputOscArgumentConditions;
        Settings.OscArgumentRangeEnds = s.InputOscArgumentRangeEnds;

        switch (s.InputType)
        {
            case TranslationInputType.MIDI:
                // A number of -1 means no MIDI message was recorded: only the input type is set
                // and the stored event type is left alone.
                if (s.MIDINumber != -1)
                {
                    var midiMessage = MidiHelper.CreateEvent(EventTypeConverter.ToMidiEventType(s.MIDIType), s.MIDINumber, s.MIDIValue, Math.Max(0, s.MIDIChannel));
                    // Notes keep a range only with exact velocity and an end that differs from the
                    // start. For example, value 64 with end 100 matches 64..100, while end 64
                    // gives null and an exact match on 64. Control changes keep the end only under
                    // RANGE.
                    var rangeMatch = (s.MIDIType == TranslationMidiEventType.NOTE && s.ExactVelocityMatch && s.MIDIValue != s.MIDIValueRangeEnd)
                                     || (s.MIDIType == TranslationMidiEventType.CONTROLCHANGE && s.CCMatchType == CCValueMatchType.RANGE);
                    SetMidiInput(new MidiMessage(midiMessage, null), s.Device, rangeMatch ? s.MIDIValueRangeEnd : null);
                }
                else
                {
                    Settings.InputType = TranslationInputType.MIDI;
                }

                break;
            case TranslationInputType.KEY:
                SetKeyInput(s.InputKeys, s.InputKeyType);
                break;
            case TranslationInputType.OSC:
                SetOscInput(new LabeledList(s.InputOscAddress, s.InputOscArguments),
                    s.InputOscPort);
                break;
        }

        // Ensures InputChanged fires on the -1 branch and for input types not handled above, where
        // no Set*Input call notified.
        NotifyInputChanged();
    }

    /// <summary>
    /// Compares key combinations as multisets, ignoring order. Recorded [Ctrl, A] matches [A,
    /// Ctrl]; [Ctrl, Ctrl] has the same count, but after its first Ctrl is removed no A remains, so
    /// it fails.
    /// </summary>
    public bool MatchesKeys(List<KeyCode> keys)
    {
        if (_inputSuspended) return false;

        if (!(Settings.InputType == TranslationInputType.KEY && keys.Count == Settings.InputKeys.Count)) return false;

        var copyOfKeys = new List<KeyCode>(keys);
        foreach (var k in Settings.InputKeys)
            if (copyOfKeys.Contains(k))
            {
                copyOfKeys.Remove(k);
            }
            else
            {
                return false;
            }

        return true;
    }

    /// <summary>
    /// The checks run from cheapest to most specific: suspension, input type, channel, event type,
    /// device, then the value rule for the event type.
    /// </summary>
    public bool MatchesMidi(MidiMessage midiEvent)
    {
        if (_inputSuspended) return false;

        if (Settings.InputType != TranslationInputType.MIDI || !Settings.InputMIDIEventType.HasValue) return false;

        if (Settings.ShouldconsiderMIDIChannel && Settings.InputMIDIChannel != midiEvent.Channel) return false;

        if (EventTypeConverter.ToTranslationEventType(midiEvent.Event.EventType, TranslationMidiEventType.NOTE) != Settings.InputMIDIEventType) return false;

        if (Settings.ShouldConsiderMIDIDevice)
        {
            var receivedDeviceName = midiEvent.Device.GetName();
            var expectedDeviceName = Settings.InputMIDIDeviceName;
            // Both names go through NameNormalizer.A before comparing, and two null names count as
            // equal.
            if ((receivedDeviceName == null ? null : NameNormalizer.A(receivedDeviceName)) !=
                (expectedDeviceName == null ? null : NameNormalizer.A(expectedDeviceName))) return false;
        }

        switch (Settings.InputMIDIEventType)
        {
            case TranslationMidiEventType.NOTE:
                if (midiEvent.Data1 != Settings.InputMIDINumber)
                {
                    return false;
                }

                // With velocity considered, Min/Max make the inclusive range independent of order:
                // value 100 with end 64 accepts 64..100. Without it, any velocity above 0 matches,
                // so a note-on with velocity 0 (the usual MIDI note-off form) never triggers.
                return Settings.ShouldConsiderMIDIVelocity
                    ? Settings.MidiValueRangeEnd != null
                        ? midiEvent.Data2 >= Math.Min(Settings.InputMIDIValue, Settings.MidiValueRangeEnd.Value) &&
                          midiEvent.Data2 <= Math.Max(Settings.InputMIDIValue, Settings.MidiValueRangeEnd.Value)
                        : midiEvent.Data2 == Settings.InputMIDIValue
                    : midiEvent.Data2 > 0;
            case TranslationMidiEventType.CONTROLCHANGE:
                if (midiEvent.Data1 != Settings.InputMIDINumber)
                {
                    return false;
                }

                switch (Settings.ActiveCCMatchType)
                {
                    case CCValueMatchType.ANY:
                        return true;
                    case CCValueMatchType.EXACT:
                        if (midiEvent.Data2 == Settings.InputMIDIValue)
                        {
                            return true;
                        }

                        break;
                    case CCValueMatchType.INCREASE:
                        // 127 always counts as an increase, even when the cached value is already
                        // 127, so a control held at its maximum keeps firing; otherwise, for
                        // example, cached 40 and new 41 matches. DECREASE mirrors this at 0.
                        if (midiEvent.Data2 == 127 || PanelManager.GetCachedValue(midiEvent.Data1) < midiEvent.Data2)
                        {
                            return true;
                        }

                        break;
                    case CCValueMatchType.DECREASE:
                        if (midiEvent.Data2 == 0 || PanelManager.GetCachedValue(midiEvent.Data1) > midiEvent.Data2)
                        {
                            return true;
                        }

                        break;
                    case CCValueMatchType.RANGE:
                        return Settings.MidiValueRangeEnd != null
                            ? midiEvent.Data2 >= Math.Min(Settings.InputMIDIValue, Settings.MidiValueRangeEnd.Value) &&
                              midiEvent.Data2 <= Math.Max(Settings.InputMIDIValue, Settings.MidiValueRangeEnd.Value)
                            : midiEvent.Data2 == Settings.InputMIDIValue;
                }

                // Reached when EXACT, INCREASE or DECREASE did not match.
                return false;
            case TranslationMidiEventType.PITCHBEND:
            {
                // Pitch bend compares Data1 against the stored number; InputMIDIValue is not
                // consulted.
                switch (Settings.ActivePitchBendMatchType)
                {
                    case PitchbendValueMatchType.ANY: return true;
                    case PitchbendValueMatchType.EXACT: return midiEvent.Data1 == Settings.InputMIDINumber;
                    case PitchbendValueMatchType.APPROXIMATE:
                        // Buckets by hundreds: 1234 and 1299 both floor to 12 and match, while
                        // 1300 floors to 13 and does not.
                        return Math.Floor(midiEvent.Data1 / 100D) ==
                               Math.Floor(Settings.InputMIDINumber / 100D);
                    default: return false;
                }
            }
            case TranslationMidiEventType.PROGRAMCHANGE:
                return midiEvent.Data1 == Settings.InputMIDINumber;
            default:
                // Any other event type needs both data bytes to equal the recorded ones.
                return midiEvent.Data1 == Settings.InputMIDINumber &&
                       midiEvent.Data2 == Settings.InputMIDIValue;
        }
    }

    /// <summary>
    /// Incoming arguments beyond the recorded ones are ignored; a message with fewer arguments than
    /// are checked does not match. With exact port matching the receiving port must be the recorded
    /// one.
    /// </summary>
    public bool MatchesOsc(LabeledList e)
    {
        if (_inputSuspended) return false;

        if (Settings.InputType != TranslationInputType.OSC) return false;

        if (Settings.OscAddress != e.Prefix) return false; // OSC addresses must match.
        if (Settings.ShouldConsiderOscPort && Settings.OscPort != e.Index) return false;
        var args = e.Items.ToList();
        for (var i = 0; i < Settings.OscArguments.Count; i++)
        {
            var bestMatchArg = Settings.OscArguments[i];
            // Checking stops at the first index without a match type, so recorded arguments past
            // the end of ActiveOscMatchTypes are not checked; three arguments with two match types
            // check only the first two.
            if (Settings.ActiveOscMatchTypes.Count-1 < i)
            {
                break;
            }
            var matchType = Settings.ActiveOscMatchTypes[i];
            if (args.Count <= i) return false;
            var oscArgument = args[i];
    
            var argMatchSuccess = false;
            switch (matchType)
            {
                case OscValueMatchType.EXACT:
                    // Compares string forms, so values of different .NET types match when they
                    // print the same.
                    argMatchSuccess = oscArgument.ToString() == bestMatchArg.ToString();
                    break;
                case OscValueMatchType.ANY: argMatchSuccess = true; break;
                case OscValueMatchType.RANGE:
                    if (Settings.OscArgumentRangeEnds.ContainsKey(i)) // If we don't have a range end, we're a non-number, and all we can do is match exactly.
                    {
                        try
                        {
                            var inputNmbr = Convert.ToDouble(oscArgument);
                            var bestMatchArgNmbr = Convert.ToDouble(bestMatchArg);
                            var rangeEndNmbr = Settings.OscArgumentRangeEnds[i];
                            argMatchSuccess = inputNmbr >= Math.Min(bestMatchArgNmbr, rangeEndNmbr) && inputNmbr <= Math.Max(bestMatchArgNmbr, rangeEndNmbr);
                        }
                        catch
                        {
                            argMatchSuccess = false;
                        }
                        break;
                    }
                    else
                    {
                        argMatchSuccess = oscArgument.ToString() == bestMatchArg.ToString();
                    }
                    break;
                case OscValueMatchType.INCREASE:
                case OscValueMatchType.DECREASE:
                    try
                    {
                        var inputValue = Convert.ToDouble(oscArgument);
                        // Compares against the value PanelManager cached for this address at the
                        // same index; a missing list or a shorter one is no match, and an equal
                        // value fails both directions.
                        var lastTriggerValueStruct = PanelManager.GetCachedList(e.Prefix);
                        if (lastTriggerValueStruct == null || lastTriggerValueStruct.Count-1 < i)
                        {
                            argMatchSuccess = false;
                            break;
                        }
                        var lastTriggerValue = Convert.ToDouble(lastTriggerValueStruct[i]);
                        argMatchSuccess = (matchType == OscValueMatchType.INCREASE && inputValue > lastTriggerValue) || (matchType == OscValueMatchType.DECREASE && inputValue < lastTriggerValue);
                    }
                    catch
                    {
                        argMatchSuccess = false;
                    }
                    break;
            }
            // If this argument wasn't a match, this OSC Input isn't a match.
            if (!argMatchSuccess)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Shown until the next NotifyInputChanged clears it; while input is suspended the prompt wins
    /// instead.
    /// </summary>
    public void SetOverrideText(string errorText)
    {
        _overrideText = errorText;
        RefreshDisplay();
    }

    public string SerializeSettings()
    {
        return JsonConvert.SerializeObject(Settings, SnakeCaseSettings);
    }

    /// <summary>
    /// Tries the JSON form first. On success it replaces Settings wholesale, converts stored key
    /// codes for appVersion values up to KeyCodeConverter.KeyCodeOffset (0 excluded), and returns
    /// this for chaining.
    /// </summary>
    public InputRecorderControl LoadSettings(string jsonSettings, int appVersion, List<KeyCode>? keys = null, MidiMessage? midi = null)
    {
        if (FileStore.TryDeserializeWithSettings<InputRecorderControlSettings>(jsonSettings, SnakeCaseSettings, out object parsed, false))
        {
            Settings = parsed as InputRecorderControlSettings;
            if (appVersion <= KeyCodeConverter.KeyCodeOffset && appVersion != 0)
            {
                Settings.InputKeys = KeyCodeConverter.ToSharpHookKeys(Settings.InputKeys);
            }

            NotifyInputChanged();
            UpdateKeyComboTrigger();
            return this;
        }

        // Otherwise the string is read through NameNormalizer.A into a dictionary. Each field
        // below is taken only when its entry is present and parses, falling back to current values
        // or the passed-in keys and midi.
        var eventDict = NameNormalizer.A(jsonSettings, '/', ResourceKeys.aZ());

        if (Enum.TryParse<TranslationInputType>(
                eventDict.GetValueOrDefault(ResourceKeys.QO(), Settings.InputType?.ToString()),
                out var inputtype)) Settings.InputType = inputtype;

        Settings.InputKeys = KeySimulator.ParseKeyNames(NameNormalizer
            .A(eventDict.GetValueOrDefault(ResourceKeys.Qo(), ResourceKeys.a()), ',', int.MaxValue).ToList());
        // The keys argument applies only when the string yields no keys, and it forces the input
        // type to KEY.
        if (Settings.InputKeys.Count == 0 && keys != null)
        {
            Settings.InputKeys = keys;
            Settings.InputType = TranslationInputType.KEY;
        }

        // All three MIDI fields must parse before any is stored; otherwise the midi argument goes
        // through SetMidiInput, which also sets the type and notifies.
        if (Enum.TryParse(eventDict.GetValueOrDefault(ResourceKeys.QP(), ResourceKeys.a()), out MidiEventType p) && int.TryParse(eventDict.GetValueOrDefault(ResourceKeys.Qp(), ResourceKeys.a()), out var midiNumber) &&
            int.TryParse(eventDict.GetValueOrDefault(ResourceKeys.QQ(), ResourceKeys.a()), out var midiValue))
        {
            Settings.InputMIDIEventType = EventTypeConverter.ToTranslationEventType(p, TranslationMidiEventType.NOTE);
            Settings.InputMIDINumber = midiNumber;
            Settings.InputMIDIValue = midiValue;
        }
        else if (midi != null)
        {
            SetMidiInput(midi);
        }

        // Overwritten on every load of this form, with ResourceKeys.a() when the entry is absent.
        Settings.InputMIDIDeviceName = eventDict.GetValueOrDefault(ResourceKeys.Qq(), ResourceKeys.a());

        if (bool.TryParse(eventDict.GetValueOrDefault(ResourceKeys.QR(), ResourceKeys.a()), out var wsd))
        {
            Settings.ShouldConsiderMIDIVelocity = wsd;
        }

        if (bool.TryParse(eventDict.GetValueOrDefault(ResourceKeys.Qr(), ResourceKeys.a()), out var exactPitchBend))
        {
            Settings.ActivePitchBendMatchType = exactPitchBend ? PitchbendValueMatchType.PRECISE : PitchbendValueMatchType.APPROXIMATE;
        }

        if (bool.TryParse(eventDict.GetValueOrDefault(ResourceKeys.QS(), ResourceKeys.a()), out var csmd))
        {
            Settings.ShouldConsiderMIDIDevice = csmd;
        }

        if (bool.TryParse(eventDict.GetValueOrDefault(ResourceKeys.Qs(), ResourceKeys.a()), out var shouldDetectTriggers))
        {
            Settings.ShouldDetectTriggers = shouldDetectTriggers;
        }

        if (bool.TryParse(eventDict.GetValueOrDefault(ResourceKeys.QT(), ResourceKeys.a()), out var incdec))
        {
            // Only INCREASE or EXACT can come from this form.
            Settings.ActiveCCMatchType = incdec ? CCValueMatchType.INCREASE : CCValueMatchType.EXACT;
        }

        NotifyInputChanged();
        UpdateKeyComboTrigger();
        return this;
    }

    /// <summary>
    /// Every instance receives every message, and the sender is the message itself. IsHandled lets
    /// the first instance that records or matches claim the message so later subscribers skip it,
    /// and recording takes precedence over matching.
    /// </summary>
    private void OnMidiMessageInspected(object? sender, EventArgs e)
    {
        if (GetRecordingMode() != RecordingMode.All && GetRecordingMode() != RecordingMode.MIDI) return;

        var midiEvent = (sender as MidiMessage)!;
        if (!EventTypeConverter.IsSupportedEventType(midiEvent.Event.EventType)) return;

        if (midiEvent.IsHandled)
            return;

        if (_isRecording)
        {
            SetMidiInput(midiEvent);
            midiEvent.IsHandled = true;
            return;
        }

        if (!Settings.ShouldDetectTriggers || !MatchesMidi(midiEvent)) return;

        OnTriggerDetected();
        midiEvent.IsHandled = true;
    }

    private void OnOscMessageReceived(object? sender, OscEventArgs e)
    {
        if (GetRecordingMode() != RecordingMode.All && GetRecordingMode() != RecordingMode.OSC) return;

        // IsMarked plays the same role for OSC that IsHandled plays for MIDI.
        if (e.Message.IsMarked) return;

        if (_isRecording)
        {
            // Recording also captures the source port.
            SetOscInput(e.Message, e.SourcePort);
            e.Message.IsMarked = true;
            return;
        }

        if (!Settings.ShouldDetectTriggers || !MatchesOsc(e.Message)) return;

        OnTriggerDetected();
        e.Message.IsMarked = true;
    }

    /// <summary>
    /// Only acts while recording. Key repeat sends KeyDown again for a held key, which both lists
    /// ignore as duplicates. With a maximum of 2, pressing Ctrl, Shift and A records only Ctrl and
    /// Shift, but A still counts as held.
    /// </summary>
    private void RootGrid_KeyDown(object? sender, KeyEventArgs e)
    {
        if (GetRecordingMode() != RecordingMode.All && GetRecordingMode() != RecordingMode.Key) return;

        if (!_isRecording) return;

        _inputSuspended = false;
        Settings.InputType = TranslationInputType.KEY;
        if (!_pressedKeys.Contains(e.Key)) _pressedKeys.Add(e.Key);

        var key = AvaloniaKeyConverter.ConvertKey(e.Key);
        if (_recordedKeys.Contains(key) || _recordedKeys.Count >= GetMaxKeyCount()) return;

        _recordedKeys.Add(key);
        Settings.InputKeys = new List<KeyCode>(_recordedKeys);


        NotifyInputChanged();
    }

    /// <summary>
    /// The recording ends when the last held key is released. After pressing Ctrl and C and
    /// releasing C, Ctrl is still held, so only the display refreshes. Releasing Ctrl stops
    /// recording, raises both events and clears _recordedKeys, while Settings.InputKeys keeps the
    /// combination.
    /// </summary>
    private void RootGrid_KeyUp(object? sender, KeyEventArgs e)
    {
        if (GetRecordingMode() != RecordingMode.All && GetRecordingMode() != RecordingMode.Key) return;

        if (!_isRecording) return;

        _inputSuspended = false;
        _pressedKeys.Remove(e.Key);
        Settings.InputKeys = new List<KeyCode>(_recordedKeys);

        // If MIDI or OSC input arrived mid-recording and changed the input type, releasing keys
        // does not end the recording.
        if (_pressedKeys.Count == 0 && Settings.InputType == TranslationInputType.KEY)
        {
            // Sets the field directly, so StopAllRecorders and the focus step in SetRecording are
            // not involved.
            _isRecording = false;
            RaiseRecordingStateChanged();
            NotifyInputChanged();
            _recordedKeys.Clear();
        }
        else
        {
            RefreshDisplay();
        }
    }

    private void RecordButton_Click(object? sender, RoutedEventArgs e)
    {
        RootGrid.Focus(); // Shitty workaround to get Mouse Focus to Override Keyboard Focus.
        SetRecording(!GetIsRecording());
        RefreshDisplay();
    }

    /// <summary>
    /// Wipes keys and the MIDI type; OSC fields stay, and the suspension flag alone keeps
    /// MatchesOsc false. InputChanged is deferred while recording because the next recorded input
    /// will raise it.
    /// </summary>
    private void ClearInput(object? sender, EventArgs e)
    {
        Settings.InputKeys.Clear();
        _recordedKeys.Clear();
        Settings.InputMIDIEventType = null;
        RefreshDisplay();
        _inputSuspended = true;
        if (!_isRecording) NotifyInputChanged();
    }

    /// <summary>
    /// Clearing the override before raising lets an InputChanged handler set new override text that
    /// survives the redraw that follows.
    /// </summary>
    private void NotifyInputChanged()
    {
        // Clear temporary values.
        _overrideText = null;
        UpdateKeyComboTrigger();
        var args = new RoutedEventArgs(InputChangedEvent, this);
        RaiseEvent(args);
        RefreshDisplay();
    }

    private void RaiseRecordingStateChanged()
    {
        var args = new RoutedEventArgs(RecordingStateChangedEvent, this);
        RaiseEvent(args);
    }

    /// <summary>
    /// Invoke runs the event on the UI thread, whatever thread the MIDI, OSC or key-combo callback
    /// came from, and waits for its handlers.
    /// </summary>
    private void OnTriggerDetected()
    {
        if (_isRecording || _inputSuspended) return;
        Avalonia.Threading.Dispatcher.UIThread.Invoke(RaiseTriggerDetected);
    }

    private void UpdateKeyComboTrigger()
    {
        // Unregistering first means turning detection off, or switching away from keys, leaves no
        // live listener.
        _keyComboTrigger?.Unregister();
        if (Settings.InputType == TranslationInputType.KEY && Settings.InputKeys.Count > 0 && GetDetectTriggers())
        {
            _keyComboTrigger = new KeyComboTrigger(new List<KeyCode>(Settings.InputKeys), OnTriggerDetected);
        }
    }

    private void RefreshDisplay()
    {
        // Synchronous: returns only after the button has been redrawn.
        Avalonia.Threading.Dispatcher.UIThread.Invoke(UpdateDisplay);
    }

    /// <summary>
    /// Returns the button text for the recorded trigger, or null when nothing usable is stored.
    /// </summary>
    public string? BuildTriggerText()
    {
        switch (Settings.InputType)
        {
            case TranslationInputType.KEY:
                if (Settings.InputKeys.Count == 0) return null;
                return KeySimulator.FormatShortcut(Settings.InputKeys, Settings.InputKeyAction, HiddenKeyActions);
            case TranslationInputType.MIDI:
                if (!Settings.InputMIDIEventType.HasValue) return null;

                string? usedTranslationSuffix = null;
                switch (Settings.InputMIDIEventType)
                {
                    case TranslationMidiEventType.CONTROLCHANGE:
                        if (Settings.ActiveCCMatchType == CCValueMatchType.INCREASE)
                        {
                            usedTranslationSuffix = ResourceKeys.Qt();
                        }
                        else if (Settings.ActiveCCMatchType == CCValueMatchType.DECREASE)

                        {
                            usedTranslationSuffix = ResourceKeys.QU();
                        }

                        break;
                    case TranslationMidiEventType.PITCHBEND:
                        if (Settings.ActivePitchBendMatchType == PitchbendValueMatchType.APPROXIMATE)
                            usedTranslationSuffix = ResourceKeys.bS();

                        break;
                }

                // The value is shown only where it affects matching: notes with velocity, control
                // changes under EXACT or RANGE, and pitch bend unless APPROXIMATE. A control
                // change under ANY therefore shows neither value nor suffix.
                var midiValueNeeded =
                    Settings.InputMIDIEventType == TranslationMidiEventType.NOTE && Settings.ShouldConsiderMIDIVelocity ||
                    Settings.InputMIDIEventType == TranslationMidiEventType.CONTROLCHANGE &&
                    (Settings.ActiveCCMatchType == CCValueMatchType.EXACT ||
                    Settings.ActiveCCMatchType == CCValueMatchType.RANGE) ||
                    Settings.InputMIDIEventType == TranslationMidiEventType.PITCHBEND &&
                    Settings.ActivePitchBendMatchType != PitchbendValueMatchType.APPROXIMATE;

                return new EventTextBuilder(GetMidiTrigger()).WithIncludeValue(midiValueNeeded).WithVelocity(Settings.MidiValueRangeEnd).WithAlternateText(usedTranslationSuffix)
                    .WithLabel(Settings.ShouldConsiderMIDIDevice ? Settings.InputMIDIDeviceName : null).Build();
            case TranslationInputType.OSC:
                // The first argument's match type alone decides the suffix, the value highlight,
                // and whether range ends are shown.
                var firstMatchType = Settings.ActiveOscMatchTypes?.FirstOrDefault() ?? OscValueMatchType.EXACT;
                string? usedOSCSuffix = null;
                var usedOSCValue = false;
                if (Settings.ActiveOscMatchTypes?.Any() == true)
                    switch (firstMatchType)
                    {
                        case OscValueMatchType.INCREASE:
                            usedOSCSuffix = ResourceKeys.Qt();
                            break;
                        case OscValueMatchType.DECREASE:
                            usedOSCSuffix = ResourceKeys.QU();
                            break;
                        case OscValueMatchType.EXACT:
                        case OscValueMatchType.RANGE:
                            usedOSCValue = true;
                            break;
                    }

                return new SequenceTextBuilder(GetOscTrigger())
                    .WithLimit(Settings.OscPort)
                    .WithValueAnnotations(firstMatchType != OscValueMatchType.RANGE ? null : Settings.OscArgumentRangeEnds)
                    .WithTrailer(usedOSCSuffix)
                    .WithHighlights(new List<bool> { usedOSCValue })
                    .Build();
        }

        return null;
    }

    private static void StopAllRecorders()
    {
        // Iterates a snapshot, so RecordingStateChanged handlers that add or detach recorders do
        // not disturb the loop.
        foreach (var recorder in new List<InputRecorderControl>(ActiveRecorders)) recorder.SetRecording(false);
    }

    /// <summary>
    /// These wrappers give Dispatcher.UIThread.Invoke a parameterless method for each input kind.
    /// </summary>
    private void OnKeyInputSet()
    {
        NotifyInputChanged();
    }

    private void OnMidiInputSet()
    {
        NotifyInputChanged();
    }

    private void OnOscInputSet()
    {
        NotifyInputChanged();
    }

    private void RaiseTriggerDetected()
    {
        var args = new RoutedEventArgs(TriggerDetectedEvent, this);
        RaiseEvent(args);
    }

    /// <summary>
    /// Order of precedence: the foreground follows the recording state, then suspension shows the
    /// prompt, then override text, then the trigger text, and otherwise the prompt.
    /// </summary>
    private void UpdateDisplay()
    {
        if (_isRecording)
        {
            RecordButton.Foreground = ControlExtensions2.GetBrushResource(ResourceKeys.ak());
        }
        else
        {
            RecordButton.Foreground = ControlExtensions2.GetBrushResource(ResourceKeys.am());
        }

        if (_inputSuspended) // We're waiting to register the next input.
        {
            RecordButton.Content = _isRecording ? GetRecordingText() : GetIdleText();
            ControlExtensions2.SetTooltipText(RecordButton, ResourceKeys.QV());
            return;
        }

        if (_overrideText != null)
        {
            RecordButton.Content = _overrideText;
            ControlExtensions2.SetTooltipText(RecordButton, _overrideText);
            ToolTip.SetTip(RecordButton, _overrideText);
            return;
        }


        // We actually have valid recorded keys or midi.
        if (Settings.InputType == TranslationInputType.KEY && Settings.InputKeys.Count > 0 ||
            Settings.InputType == TranslationInputType.MIDI && Settings.InputMIDIEventType != null ||
            Settings.InputType == TranslationInputType.OSC && Settings.OscAddress != null)
        {
            var keys = BuildTriggerText();
            RecordButton.Content = keys;
            ControlExtensions2.SetTooltipText(RecordButton, keys);
        }
        else
        {
            RecordButton.Content = _isRecording ? GetRecordingText() : GetIdleText();
            ControlExtensions2.SetTooltipText(RecordButton, _isRecording ? GetRecordingText() : GetIdleText());
        }
    }
}
