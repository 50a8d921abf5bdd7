/*
 * Holds one input-to-action mapping and the global list of all mappings. Key, MIDI and OSC events
 * reach OnKeyDown, OnKeyUp, OnMidiInput or OnOscInput. These first fire any armed holds if the
 * event counts as a release, then run CanRun, the input-specific matcher and PassesConditions
 * before calling Execute. Execute decides whether to start a hold, stamps lastExecution for the
 * cooldown and schedules frame updates for itself and its folder. It then dispatches to a
 * per-output method, which attaches the release action to the hold; holds wait in pendingHolds
 * until ReleaseHolds drains them. MIDI and OSC matching needs InputHandler, which this class
 * assigns only in CreateEditor.
 */
namespace App.Model;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using A;
using App.Views;
using App.Views2;
using CyviTra;
using Melanchall.DryWetMidi.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharpHook.Data;
using wa;

/// <summary>
/// A single translation.
/// </summary>
public class Translation : ScheduledTask
{
    /// <summary>
    /// The settings of this translation.
    /// </summary>
    public TranslationSettings Settings = new();

    /// <summary>
    /// The period of this scheduled task.
    /// </summary>
    public override TimeSpan GetPeriod() => TimeSpan.FromSeconds(0.85);

    /// <summary>
    /// All global translations.
    /// </summary>
    public static List<Translation> All = [];

    /// <summary>
    /// Default limit of translations.
    /// </summary>
    public static int DefaultLimit = 20;

    /// <summary>
    /// The folder this translation can be in.
    /// </summary>
    public Folder? Folder;

    /// <summary>
    /// The editor control of this translation.
    /// </summary>
    public TranslationEditorControl? InputHandler;

    /// <summary>
    /// If set to true translations won't execute.
    /// </summary>
    public static volatile bool IsSuspended = false;

    /// <summary>
    /// All holds that should be released when a given release criterion is met.
    /// </summary>
    private ConcurrentQueue<DelayedOneShot> pendingHolds = new();

    /// <summary>
    /// The time of the last execution.
    /// </summary>
    private DateTime lastExecution = DateTime.MinValue;

    /// <summary>
    /// Create a new translation.
    /// </summary>
    public Translation()
    {
        // Every constructor adds the instance to All and invalidates the track cache, so a new
        // translation is found at once by Find(int) and counted by ReportMetrics.
        this.Settings.ID = PanelManager.NextTrackId();
        Translation.All.Add(this);
        PanelManager.InvalidateTrackCache();
    }

    /// <summary>
    /// Create a new translation.
    /// </summary>
    /// <param name="id">The ID of the translation.</param>
    public Translation(int id)
    {
        // The given ID is used as is; nothing here checks whether another entry in All already has
        // it, and with duplicates Find(int) returns the earliest registered one.
        this.Settings.ID = id;
        Translation.All.Add(this);
        PanelManager.InvalidateTrackCache();
    }

    /// <summary>
    /// Create a new translation by id and copying the settings of another translation.
    /// </summary>
    /// <param name="id">The ID of the translation.</param>
    /// <param name="original">The original translation to copy the settings from.</param>
    public Translation(int id, Translation original)
    {
        // CopyFrom runs after registration but keeps the ID set here, because it saves and
        // restores the target's own ID around replacing Settings.
        this.Settings.ID = id;
        Translation.All.Add(this);
        this.CopyFrom(original);
        PanelManager.InvalidateTrackCache();
    }

    /// <summary>
    /// Get a specific translation by id.
    /// </summary>
    /// <param name="id">The ID of the translation to find.</param>
    /// <returns>The resulting translation or null if nothing found.</returns>
    public static Translation? Find(int id)
    {
        // Linear search over All that returns the first translation whose Settings.ID equals id;
        // an empty list or no match gives null.
        foreach (var translation in Translation.All)
        {
            if (translation.Settings.ID == id)
            {
                return translation;
            }
        }

        return null;
    }

    public void CreateEditor()
    {
        // Builds a new editor control bound to this translation, replacing any previous one. While
        // InputHandler is null, MatchesMidiInput and MatchesOscInput reject every event and
        // IsRunning reports false.
        this.InputHandler = new TranslationEditorControl(this);
    }

    /// <summary>
    /// Replace the settings of this profile with another.
    /// </summary>
    /// <param name="source">The translation to get the settings from.</param>
    public void CopyFrom(Translation source)
    {
        // The ID is saved first because the JSON round trip copies the source's ID along with
        // every other setting.
        var id = this.Settings.ID;
        // Serializing and deserializing gives this translation its own new Settings object instead
        // of sharing the source's, so later edits to one leave the other unchanged.
        var json = JsonConvert.SerializeObject(source.Settings);
        this.Settings = JsonConvert.DeserializeObject<TranslationSettings>(json);
        this.Settings.ID = id;
        // The folder reference is shared, not copied, so the copy sits in the same folder as the
        // source.
        this.Folder = source.Folder;
    }

    /// <summary>
    /// Update this translation with legacy data.
    /// </summary>
    /// <param name="json">JSON payload containing legacy translation data.</param>
    /// <param name="legacyKeyVersion">The old key code version.</param>
    public void LoadFromJson(JObject json, int? legacyKeyVersion)
    {
        try
        {
            // Each legacy field is applied only when the current key is absent and the old key is
            // present, so data that already carries the newer setting is left as it is; true maps
            // to EXACT and false to ANY.
            if (!json.ContainsKey(ResourceKeys.TF()) && json.ContainsKey(ResourceKeys.Tf()))
            {
                this.Settings.CCMatchType = json[ResourceKeys.Tf()]!.Value<bool>() ? CCValueMatchType.EXACT : CCValueMatchType.ANY;
            }

            if (!json.ContainsKey(ResourceKeys.TG()) && json.ContainsKey(ResourceKeys.Tg()))
            {
                // setting to default values based on old app behaviour
                var isExact = json[ResourceKeys.Tg()]!.Value<bool>();
                var isApproximate = false;
                if (json.ContainsKey(ResourceKeys.TH()))
                {
                    isApproximate = json[ResourceKeys.TH()]!.Value<bool>();
                }

                // Trace of the mapping: exact true with approximate true gives APPROXIMATE, exact
                // true alone gives EXACT, and exact false gives ANY whatever the approximate flag
                // says. The approximate flag defaults to false when its key is missing.
                if (isExact && isApproximate)
                {
                    this.Settings.PitchBendMatchType = PitchbendValueMatchType.APPROXIMATE;
                }
                else if (isExact)
                {
                    this.Settings.PitchBendMatchType = PitchbendValueMatchType.EXACT;
                }
                else
                {
                    this.Settings.PitchBendMatchType = PitchbendValueMatchType.ANY;
                }
            }

            // convert legacy key codes to the current key codes
            if (legacyKeyVersion <= KeyCodeConverter.KeyCodeOffset && legacyKeyVersion != 0)
            {
                // A null legacyKeyVersion fails the comparison, so nothing is converted, and zero
                // is excluded explicitly. Any other version not above KeyCodeOffset has both the
                // output Keys and the InputKeys converted.
                this.Settings.Keys = KeyCodeConverter.ToSharpHookKeys(this.Settings.Keys);
                this.Settings.InputKeys = KeyCodeConverter.ToSharpHookKeys(this.Settings.InputKeys);
            }
        }
        catch (Exception ex)
        {
            // Any failure is written to the console and to ErrorReporter and then swallowed, so
            // settings changed before the exception stay changed and the caller continues
            // normally.
            Console.WriteLine(ex);
            ErrorReporter.Log(ex, true);
        }
    }

    /// <summary>
    /// Reports the usage metrics of all translations.
    /// </summary>
    public static void ReportMetrics()
    {
        // Every metric is first written with 0, covering every input type, every execution type
        // and every execution and release-mode pair by enum name. The loop below then reports 1
        // per matching translation, using entries built with a third argument of true.
        MainWindow.DiagnosticsCollector.A(new MetricEntry(ResourceKeys.Th(), 0));
        MainWindow.DiagnosticsCollector.A(new MetricEntry(ResourceKeys.TI(), 0));
        MainWindow.DiagnosticsCollector.A(new MetricEntry(ResourceKeys.Ti(), 0));
        foreach (var inputType in Enum.GetNames(typeof(TranslationInputType)))
        {
            // Metric names are a fixed prefix plus the lower-cased enum name; for example
            // TranslationInputType.MIDI produces the prefix followed by "midi".
            MainWindow.DiagnosticsCollector.A(new MetricEntry(ResourceKeys.TJ() + inputType.ToLower(), 0));
        }

        foreach (var executionType in Enum.GetNames(typeof(TranslationExecutionType)))
        {
            MainWindow.DiagnosticsCollector.A(new MetricEntry(ResourceKeys.Tj() + executionType.ToLower(), 0));
            foreach (var releaseMode in Enum.GetNames(typeof(TranslationExecutionHoldReleaseMode)))
            {
                MainWindow.DiagnosticsCollector.A(new MetricEntry(ResourceKeys.Tj() + executionType.ToLower() + ResourceKeys.TK() + releaseMode.ToLower(), 0));
            }
        }

        foreach (var translation in Translation.All)
        {
            MainWindow.DiagnosticsCollector.A(new MetricEntry(ResourceKeys.TJ() + translation.Settings.InputType.ToString().ToLower(), 1, true));
            MainWindow.DiagnosticsCollector.A(new MetricEntry(ResourceKeys.Tj() + translation.Settings.ExecutionType.ToString().ToLower(), 1, true));
            // A translation counts as coloured only when none of its three colour components is
            // -1; see GetColor.
            if (translation.GetColor().HasValue)
            {
                MainWindow.DiagnosticsCollector.A(new MetricEntry(ResourceKeys.Th(), 1, true));
            }

            if (!string.IsNullOrWhiteSpace(translation.Settings.Name))
            {
                MainWindow.DiagnosticsCollector.A(new MetricEntry(ResourceKeys.TI(), 1, true));
            }

            // Counts only MIDI outputs that name a specific device; a null ExecutionMIDIDevice is
            // not counted.
            if (translation.Settings.ExecutionType == TranslationExecutionType.MIDI && translation.Settings.ExecutionMIDIDevice != null)
            {
                MainWindow.DiagnosticsCollector.A(new MetricEntry(ResourceKeys.Ti(), 1, true));
            }

            // Only hold executions report the combined execution type and release mode entry.
            if (translation.IsHoldExecution())
            {
                MainWindow.DiagnosticsCollector.A(new MetricEntry(ResourceKeys.Tj() + translation.Settings.ExecutionType.ToString().ToLower() + ResourceKeys.TK() + translation.Settings.ExecutionHoldReleaseMode.ToString().ToLower(), 1, true));
            }
        }

        // The total number of registered translations is sent last as a single value rather than
        // per translation.
        MainWindow.DiagnosticsCollector.A(new MetricEntry(ResourceKeys.Tk(), (double)Translation.All.Count));
    }

    /// <summary>
    /// Delete this translation.
    /// </summary>
    public void Unregister()
    {
        // The translation leaves All before the cache, list view, active flag and metrics are
        // refreshed, so each refresh runs after it is gone from the list.
        Translation.All.Remove(this);
        PanelManager.InvalidateTrackCache();
        global::Views.ItemListView.Current.RefreshItems();
        this.InputHandler?.InputPanel?.A();
        PanelManager.UpdateActiveFlag();
        Translation.ReportMetrics();
    }

    /// <summary>
    /// Check if we should execute this translation with a new pressed key.
    /// </summary>
    /// <param name="key">The key that was pressed.</param>
    public void OnKeyDown(KeyCode key)
    {
        // Key-down can only trigger execution here; releasing key holds happens in OnKeyUp.
        if (this.MatchesKey(key, KeyAction.DOWN))
        {
            this.Execute(null);
        }
    }

    /// <summary>
    /// Check if we should execute this translation with a new released key.
    /// </summary>
    /// <param name="key">The key that was released.</param>
    public void OnKeyUp(KeyCode key)
    {
        // The release check runs before matching. A key-up that both ends a hold and matches an UP
        // translation first fires the pending release actions and then executes again.
        if (this.IsKeyRelease(key))
        {
            this.ReleaseHolds();
        }

        if (this.MatchesKey(key, KeyAction.UP))
        {
            this.Execute(null);
        }
    }

    /// <summary>
    /// Check if we should execute this translation with a new midi event.
    /// </summary>
    /// <param name="message">The midi event that was received.</param>
    public void OnMidiInput(MidiMessage message)
    {
        // Releases run before matching. In MATCH hold mode, a zero-value note or control change
        // with the configured number fires the queued release actions before the same message is
        // tested as a new trigger.
        if (this.IsMidiRelease(message))
        {
            this.ReleaseHolds();
        }

        if (this.MatchesMidi(message))
        {
            this.Execute(message);
            // The message is marked handled only after this translation has executed;
            // MatchesMidiInput then rejects that message for any translation tested with it
            // afterwards.
            if (this.Settings.SilenceMIDI)
            {
                message.IsHandled = true;
            }
        }
    }

    /// <summary>
    /// Check if we should execute this translation with a new OSC message.
    /// </summary>
    /// <param name="message">The osc message that was received.</param>
    public void OnOscInput(LabeledList message)
    {
        // As with MIDI, the release check comes before matching so a release message ends pending
        // holds first.
        if (this.IsOscRelease(message))
        {
            this.ReleaseHolds();
        }

        if (this.MatchesOsc(message))
        {
            this.Execute(message);
            // Setting IsMarked here makes MatchesOscInput reject this message for any translation
            // tested with it later.
            if (this.Settings.SilenceOsc)
            {
                message.IsMarked = true;
            }
        }
    }

    /// <summary>
    /// Returns if this translation should be triggerd with a new midi event.
    /// </summary>
    /// <param name="message">The midi event to test.</param>
    public bool MatchesMidi(MidiMessage message) => this.CanRun() && this.MatchesMidiInput(message) && this.PassesConditions();

    /// <summary>
    /// Returns if this translation should be triggerd with a new key stroke.
    /// </summary>
    /// <param name="key">The key that was pressed or released.</param>
    /// <param name="action">Pressed or released.</param>
    public bool MatchesKey(KeyCode key, KeyAction action) => this.CanRun() && this.MatchesKeyInput(key, action) && this.PassesConditions();

    /// <summary>
    /// Returns if this translation should be triggerd with a new OSC message.
    /// </summary>
    /// <param name="message">The osc message to test.</param>
    public bool MatchesOsc(LabeledList message) => this.CanRun() && this.MatchesOscInput(message) && this.PassesConditions();

    /// <summary>
    /// Returns if this translation or its parent folder are active.
    /// Also check if the translation testing should not be continued.
    /// </summary>
    private bool CanRun()
    {
        // check if this translation or its parent are not active
        if (!this.IsEnabled())
        {
            return false;
        }

        // if the translations are suspended, just cancel and abort here
        if (Translation.IsSuspended)
        {
            // IsSuspended is static and volatile, so a change made on another thread stops every
            // translation at its next check.
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns if this translation should be triggerd with a new midi event.
    /// </summary>
    /// <param name="message">The midi event to test.</param>
    private bool MatchesMidiInput(MidiMessage message)
    {
        // check if type of translation is not midi
        if (this.Settings.InputType != TranslationInputType.MIDI)
        {
            return false;
        }

        // test if midi event is accepted
        if (!EventTypeConverter.IsSupportedEventType(message.Event.EventType))
        {
            return false;
        }

        // Don't execute if the event has to be silenced.
        if (message.IsHandled)
        {
            // IsHandled is set by a translation with SilenceMIDI that executed on this message
            // earlier, so a silenced message triggers no further translations.
            return false;
        }

        // Don't execute if the input panel doesn't match.
        if (this.InputHandler?.InputPanel?.A(message) != true)
        {
            // Comparing with true also rejects when InputHandler or InputPanel is null, because
            // the null-conditional chain then yields null.
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns if this translation should be triggerd with a new keystroke.
    /// </summary>
    /// <param name="key">The key that was pressed or released.</param>
    /// <param name="action">Pressed or released.</param>
    private bool MatchesKeyInput(KeyCode key, KeyAction action)
    {
        // check type of translation and if the triggerd input action type matches this translations action type
        if (this.Settings.InputType != TranslationInputType.KEY)
        {
            return false;
        }

        // InputKeyType must equal the triggering action, so a DOWN translation ignores key-ups and
        // an UP translation ignores key-downs.
        if (this.Settings.InputKeyType != action)
        {
            return false;
        }

        // check if pressed key is in translation keys
        if (!this.Settings.InputKeys.Contains(key))
        {
            // The key that changed must belong to the combination; another key never triggers,
            // even while the whole combination is held.
            return false;
        }

        // with an exact match, no other keys may be pressed
        if (this.Settings.InputKeysExactMatch && PressedKeyTracker.GetPressedKeys().Count > this.Settings.InputKeys.Count)
        {
            // Exact matching compares against every key currently pressed. With InputKeys {Ctrl,
            // A} and Ctrl, Shift and A held, 3 > 2, so the match is rejected.
            return false;
        }

        if (action == KeyAction.DOWN)
        {
            // check if all keys are pressed
            if (!PressedKeyTracker.AreAllPressed(this.Settings.InputKeys))
            {
                // For a down action every key in InputKeys must be reported as pressed, including
                // the one that raised this event.
                return false;
            }
        }

        if (action == KeyAction.UP)
        {
            // For a key-up the released key is removed from a copy, so the settings list stays
            // intact, and only the remaining keys must still be held. Releasing A from {Ctrl, A}
            // while Ctrl is down matches; releasing it after Ctrl is already up does not.
            var otherKeys = new List<KeyCode>(this.Settings.InputKeys);
            otherKeys.Remove(key);
            if (!PressedKeyTracker.AreAllPressed(otherKeys))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns if this translation should be triggerd with a new osc message.
    /// </summary>
    /// <param name="message">The osc message to test.</param>
    private bool MatchesOscInput(LabeledList message)
    {
        // check if type of translation is not osc
        if (this.Settings.InputType != TranslationInputType.OSC)
        {
            return false;
        }

        // Don't execute if the event has to be silenced.
        if (message.IsMarked)
        {
            // IsMarked comes from an earlier translation with SilenceOsc that executed on this
            // message.
            return false;
        }

        // Don't execute if the input panel doesn't match.
        if (this.InputHandler?.InputPanel?.A(message) != true)
        {
            // A null InputHandler or InputPanel also rejects here, because null is not equal to
            // true.
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns if this translation can execute (whitelist/blacklist and cooldown).
    /// </summary>
    private bool PassesConditions()
    {
        // Cooldown is in seconds since lastExecution, which Execute stamps; with Cooldown 2 and a
        // previous run 1.5 s ago the trigger is rejected. lastExecution starts at
        // DateTime.MinValue, so the first trigger is not held back by an ordinary cooldown.
        if (DateTime.Now.Subtract(this.lastExecution).TotalSeconds < this.Settings.Cooldown)
        {
            return false;
        }

        // check if current process matches given allowed processes string
        if (this.Settings.OnlyWhenRunningProcesses.Length != 0 && !ProcessHelper.IsAnyProcessRunning(this.Settings.OnlyWhenRunningProcesses))
        {
            // An empty process list switches the condition off; a non-empty one requires at least
            // one listed process to be running.
            return false;
        }

        // check if this process is not in the blacklisted processes
        if (this.Settings.NotWhenRunningProcesses.Length != 0 && ProcessHelper.IsAnyProcessRunning(this.Settings.NotWhenRunningProcesses))
        {
            // The inverse list blocks execution as soon as any listed process is running.
            return false;
        }

        // check if current process matches given allowed processes string
        if (this.Settings.OnlyWhenFocussingProcesses.Length != 0 && !ProcessHelper.IsCurrentProcessNamed(this.Settings.OnlyWhenFocussingProcesses))
        {
            // Focus is checked last, against the names in OnlyWhenFocussingProcesses.
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns if this translation is a release translation for a midi event.
    /// </summary>
    /// <param name="message">The eventual midi event to test.</param>
    private bool IsMidiRelease(MidiMessage message)
    {
        // Only MATCH release mode with at least one armed hold can treat input as a release.
        // DURATION holds end on their timer, and TOGGLE holds end inside Execute.
        if (!this.HasActiveHolds() || this.Settings.ExecutionHoldReleaseMode != TranslationExecutionHoldReleaseMode.MATCH)
        {
            return false;
        }

        if (this.Settings.InputType != TranslationInputType.MIDI)
        {
            return false;
        }

        // The incoming event's type, converted to the translation's own event-type enum, must
        // equal the configured MIDIType.
        if (this.Settings.MIDIType != EventTypeConverter.ToTranslationEventType(message.Event.EventType, TranslationMidiEventType.NOTE))
        {
            return false;
        }

        switch (this.Settings.MIDIType)
        {
            case TranslationMidiEventType.NOTE:
            case TranslationMidiEventType.CONTROLCHANGE:
                // A release has the configured number and a second data byte of 0, for example
                // note 60 at velocity 0. The channel is not compared, and event types other than
                // note and control change never release.
                return this.Settings.MIDINumber == message.Data1 && message.Data2 == 0;
            default:
                return false;
        }
    }

    /// <summary>
    /// Returns if this translation is a release translation for an osc message.
    /// </summary>
    /// <param name="message">The eventual osc message to test.</param>
    private bool IsOscRelease(LabeledList message)
    {
        if (!this.HasActiveHolds() || this.Settings.ExecutionHoldReleaseMode != TranslationExecutionHoldReleaseMode.MATCH)
        {
            // Same guard as the MIDI case: only MATCH mode with an armed hold can release.
            return false;
        }

        if (this.Settings.InputType != TranslationInputType.OSC)
        {
            return false;
        }

        return message.Items?.FirstOrDefault() is true;
    }

    /// <summary>
    /// Returns if this translation is a release translation for a key.
    /// </summary>
    /// <param name="key">The eventual key to test.</param>
    private bool IsKeyRelease(KeyCode key)
    {
        if (!this.HasActiveHolds() || this.Settings.ExecutionHoldReleaseMode != TranslationExecutionHoldReleaseMode.MATCH)
        {
            return false;
        }

        if (this.Settings.InputType != TranslationInputType.KEY)
        {
            return false;
        }

        // A release is reported as soon as the combination is no longer fully held, whichever key
        // went up.
        return !PressedKeyTracker.AreAllPressed(this.Settings.InputKeys);
    }

    /// <summary>
    /// Returns if this input action (like midi ON event) is a 'hold start' event.
    /// </summary>
    public bool IsHoldInput()
    {
        switch (this.Settings.InputType)
        {
            case TranslationInputType.KEY:
                // Only key-down translations can start a hold; key-up ones are never hold starts.
                return this.Settings.InputKeyType == KeyAction.DOWN;
            case TranslationInputType.MIDI:
                // For MIDI input, notes start a hold when the target value is positive or exact
                // velocity matching is off. Control change number 64 starts a hold only with EXACT
                // matching on value 127, so the same controller with ANY matching does not.
                return this.Settings.MIDIType == TranslationMidiEventType.NOTE && (this.Settings.MIDIValue > 0 || !this.Settings.ExactVelocityMatch) ||
                    this.Settings.MIDIType == TranslationMidiEventType.CONTROLCHANGE && this.Settings.MIDINumber == 64 &&
                    this.Settings.CCMatchType == CCValueMatchType.EXACT && this.Settings.MIDIValue == 127;
            case TranslationInputType.OSC:
                return this.Settings.InputOscArguments.FirstOrDefault() is true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Returns if this execution is a 'hold' transaction, where an event should be sent when the first event input is received and another one when the second type of input listener catches an event.
    /// </summary>
    private bool IsHoldExecution()
    {
        switch (this.Settings.ExecutionType)
        {
            case TranslationExecutionType.KEY:
                // Key and click outputs hold only when their action is HOLD; scroll, script and
                // OSC outputs never hold.
                return this.Settings.KeyType == KeyAction.HOLD;
            case TranslationExecutionType.CLICK:
                return this.Settings.ClickAction == ClickAction.HOLD;
            case TranslationExecutionType.MIDI:
                // Only notes map to a simple up/down structure, since there we can send set 1 and 0 on our own.
                // Other things just don't make sense or are too complicated to simulate, so hold point is ignored.
                return this.Settings.ExecutionMIDIType == TranslationMidiEventType.NOTE &&
                    this.Settings.ExecutionHoldModeEnabled &&
                    this.Settings.ExecutionMIDIValue > 0;
            default:
                return false;
        }
    }

    /// <summary>
    /// Returns if this translation has armed holds ongoing.
    /// </summary>
    private bool HasActiveHolds()
    {
        // Enumerating a ConcurrentQueue works on a snapshot, so holds added or drained
        // concurrently don't throw. Queued holds that are no longer armed are ignored here but
        // stay queued until ReleaseHolds.
        foreach (var hold in this.pendingHolds)
        {
            if (hold.IsArmed())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns if this translation or its parent are active.
    /// </summary>
    public bool IsEnabled()
    {
        // An inactive folder disables every translation in it; a translation without a folder
        // depends only on its own IsActive.
        return (this.Folder == null || this.Folder.Config.IsActive) && this.Settings.IsActive;
    }

    /// <summary>
    /// Returns if the input or execution panel of this translation reports to be running.
    /// </summary>
    public bool IsRunning() => this.InputHandler?.InputPanel?.f() == true || this.InputHandler?.ExecutionPanel.f() == true;

    /// <summary>
    /// Executes this translation.
    /// </summary>
    /// <param name="trigger">The event that triggered the execution, if any.</param>
    public void Execute(object? trigger = null)
    {
        Logger.A(DebugCategory.TRANSLATIONS, ResourceKeys.TL(),
            new(ResourceKeys.Tl(), this.Settings.ID),
            new(ResourceKeys.TM(), this.Settings.Profile),
            new(ResourceKeys.Tm(), this.Settings.InputType),
            new(ResourceKeys.TN(), this.Settings.ExecutionType),
            new(ResourceKeys.Tn(), string.Join(ResourceKeys.fK(), this.Settings.OnlyWhenRunningProcesses)),
            new(ResourceKeys.TO(), string.Join(ResourceKeys.fK(), this.Settings.OnlyWhenFocussingProcesses)),
            new(ResourceKeys.To(), string.Join(ResourceKeys.fK(), this.Settings.NotWhenRunningProcesses)),
            new(ResourceKeys.Hq(), $"{this.Settings.ExecutionHoldModeEnabled}{ResourceKeys.BK()}{this.Settings.ExecutionHoldReleaseMode}{ResourceKeys.BL()}"),
            new(ResourceKeys.HM(), this.Settings.Cooldown));

        // hold stays null for non-hold executions, which makes the Execute* methods skip their
        // release setup.
        DelayedOneShot? hold = null;
        if (this.IsHoldExecution())
        {
            Logger.A(DebugCategory.TRANSLATIONS, ResourceKeys.TP(), new(ResourceKeys.Tl(), this.Settings.ID), new(ResourceKeys.Tp(), this.Settings.ExecutionHoldReleaseMode));
            // A new hold is created for each execution, but it is queued only after the
            // release-mode checks pass, so the early returns leave nothing pending.
            hold = new();
            switch (this.Settings.ExecutionHoldReleaseMode)
            {
                case TranslationExecutionHoldReleaseMode.MATCH:
                    // In MATCH mode only a hold-start input may press. Any other matching input
                    // returns here without sending output or touching the cooldown; ending the
                    // hold is left to the release checks in the On* handlers.
                    if (!this.IsHoldInput())
                    {
                        Logger.A(DebugCategory.TRANSLATIONS, ResourceKeys.TQ(), (ResourceKeys.Tl(), this.Settings.ID));
                        return;
                    }
                    break;
                case TranslationExecutionHoldReleaseMode.DURATION:
                    // DURATION arms a timer; with ExecutionHoldDuration 1.5 the hold fires 1.5
                    // seconds later and runs the Completed action that the output method assigns
                    // below.
                    while (this.pendingHolds.TryPeek(out var queued) && !queued.IsArmed())
                    {
                        this.pendingHolds.TryDequeue(out _);
                    }

                    hold.FireAfter(TimeSpan.FromSeconds(this.Settings.ExecutionHoldDuration));
                    break;
                case TranslationExecutionHoldReleaseMode.TOGGLE:
                    // TOGGLE alternates: a trigger while a hold is still armed fires all pending
                    // holds and stops, and the next trigger presses again.
                    if (this.HasActiveHolds())
                    {
                        this.ReleaseHolds();
                        Logger.A(DebugCategory.TRANSLATIONS, ResourceKeys.Tq(), (ResourceKeys.Tl(), this.Settings.ID));
                        return;
                    }
                    break;
            }

            // The hold is queued before the output is sent, so HasActiveHolds already sees it
            // while the output runs.
            this.pendingHolds.Enqueue(hold);
        }

        MainWindow.DiagnosticsCollector.A(new MetricEntry(ResourceKeys.TR(), 1, true, true));
        MainWindow.DiagnosticsCollector.A(new MetricEntry(ResourceKeys.Tr() + this.Settings.ID.ToString(), 1, true, true));

        // schedule the frame updates of this translation and its folder
        base.Schedule(0);
        // Both tasks are scheduled from offset 0, so OnFrame restarts the status badge countdown
        // over GetPeriod, 0.85 seconds. The folder is scheduled through its ScheduledTask base.
        if (this.Folder is not null)
        {
            this.Folder.Schedule(0);
        }

        // Only key and MIDI inputs have their own trigger counter; OSC triggers show up only in
        // the totals above.
        switch (this.Settings.InputType)
        {
            case TranslationInputType.KEY:
                MainWindow.DiagnosticsCollector.A(new MetricEntry(ResourceKeys.TS(), 1, true, true));
                break;
            case TranslationInputType.MIDI:
                MainWindow.DiagnosticsCollector.A(new MetricEntry(ResourceKeys.Ts(), 1, true, true));
                break;
        }

        // The stamp comes after the MATCH and TOGGLE early returns, so a skipped press or a toggle
        // release does not restart the cooldown.
        this.lastExecution = DateTime.Now;

        // Only the key, click and MIDI outputs receive the hold; scroll, script and OSC run once
        // and never register a release action.
        switch (this.Settings.ExecutionType)
        {
            case TranslationExecutionType.KEY:
                this.ExecuteKey(hold);
                break;
            case TranslationExecutionType.CLICK:
                this.ExecuteClick(hold);
                break;
            case TranslationExecutionType.SCROLL:
                this.ExecuteScroll();
                break;
            case TranslationExecutionType.SCRIPT:
                this.ExecuteScript(trigger);
                break;
            case TranslationExecutionType.MIDI:
                this.ExecuteMidi(hold);
                break;
            case TranslationExecutionType.OSC:
                this.ExecuteOsc();
                break;
        }
    }

    /// <summary>
    /// Executes a key translation.
    /// </summary>
    /// <param name="hold">Held for hold translations.</param>
    private void ExecuteKey(DelayedOneShot? hold = null)
    {
        Logger.A(DebugCategory.TRANSLATIONS, ResourceKeys.TT(), new(ResourceKeys.Tl(), this.Settings.ID), new(ResourceKeys.hA(), string.Join(ResourceKeys.fK(), this.Settings.Keys)), new(ResourceKeys.Tt(), this.Settings.KeyType));

        if (this.Settings.Keys.Count == 0)
        {
            Logger.A(DebugCategory.TRANSLATIONS, ResourceKeys.TU(), (ResourceKeys.Tl(), this.Settings.ID));
            return;
        }

        if (hold is not null)
        {
            Logger.A(DebugCategory.TRANSLATIONS, ResourceKeys.Tu(), new(ResourceKeys.Tl(), this.Settings.ID), new(ResourceKeys.hA(), string.Join(ResourceKeys.fK(), this.Settings.Keys)));
            // The keys are copied when pressed, so the release sends key-up for exactly these keys
            // even if Settings.Keys is edited while the hold is pending.
            var keys = new List<KeyCode>(this.Settings.Keys);
            hold.Completed = () => KeySimulator.SendKeys(keys, KeyAction.UP, 50, 2, null, true);
        }

        // The callback passed to SendKeys returns true when there is no hold or once the hold is
        // no longer armed.
        KeySimulator.SendKeys(this.Settings.Keys, this.Settings.KeyType, 50, 2, () => hold?.IsArmed() != true, false);
        MainWindow.DiagnosticsCollector.A(new MetricEntry(ResourceKeys.TV(), 1, true, true));
    }

    /// <summary>
    /// Executes a click translation.
    /// </summary>
    /// <param name="hold">Held for up translations.</param>
    private void ExecuteClick(DelayedOneShot? hold = null)
    {
        Logger.A(DebugCategory.TRANSLATIONS, ResourceKeys.Tv(), new(ResourceKeys.Tl(), this.Settings.ID), new(ResourceKeys.bv(), this.Settings.ClickType), new(ResourceKeys.TW(), this.Settings.ClickAction), new(ResourceKeys.hM(), MouseInput.DescribeCoordinates(this.Settings.ClickLocation)));

        if (hold is not null)
        {
            Logger.A(DebugCategory.TRANSLATIONS, ResourceKeys.Tw(), new(ResourceKeys.Tl(), this.Settings.ID), new(ResourceKeys.bv(), string.Join(ResourceKeys.fK(), this.Settings.ClickType)));
            // Unlike the key release, this lambda reads Settings when it runs, so click type or
            // location edits made between press and release apply to the release.
            hold.Completed = () => MouseInput.ClickAsync(this.Settings.ClickType, this.Settings.ClickLocation, ClickAction.UP, false, true, null, true);
        }

        // The fifth argument is true for every click action except HOLD. The callback returns true
        // only when a hold exists and is no longer armed.
        MouseInput.ClickAsync(this.Settings.ClickType, this.Settings.ClickLocation, this.Settings.ClickAction, this.Settings.DoubleClick, this.Settings.ClickAction is not ClickAction.HOLD, () => hold?.IsArmed() == false, false);
        MainWindow.DiagnosticsCollector.A(new MetricEntry(ResourceKeys.TX(), 1, true, true));
    }

    /// <summary>
    /// Executes a scroll translation.
    /// </summary>
    private void ExecuteScroll()
    {
        Logger.A(DebugCategory.TRANSLATIONS, ResourceKeys.Tx(), new(ResourceKeys.Tl(), this.Settings.ID), new(ResourceKeys.bO(), this.Settings.ScrollDelta));

        // ScrollDelta is passed through unchanged; the scroll has no hold or release.
        MouseInput.ScrollWheel(this.Settings.ScrollDelta);
        MainWindow.DiagnosticsCollector.A(new MetricEntry(ResourceKeys.TY(), 1, true, true));
    }

    /// <summary>
    /// Executes a script translation.
    /// </summary>
    /// <param name="trigger">Script variables.</param>
    private void ExecuteScript(object? trigger = null)
    {
    }

    /// <summary>
    /// Executes a midi translation.
    /// </summary>
    /// <param name="hold">Held for a note off event.</param>
    private void ExecuteMidi(DelayedOneShot? hold = null)
    {
        Logger.A(DebugCategory.TRANSLATIONS, ResourceKeys.Ty(), new(ResourceKeys.Tl(), this.Settings.ID), new(ResourceKeys.TZ(), this.Settings.MIDIType), new(ResourceKeys.Tz(), this.Settings.MIDINumber), new(ResourceKeys.tA(), this.Settings.MIDIValue));

        // Note, control change and program change numbers must lie in 0..127; a number such as 128
        // sends nothing, not even a release action.
        if (this.Settings.ExecutionMIDIType is TranslationMidiEventType.NOTE or TranslationMidiEventType.CONTROLCHANGE or TranslationMidiEventType.PROGRAMCHANGE)
        {
            if (this.Settings.ExecutionMIDINumber is < 0 or > 127)
            {
                return;
            }
        }

        if (hold is not null)
        {
            // The release is always a note-off at value 0 on the same number and channel, matching
            // IsHoldExecution, which allows MIDI holds only for notes with a positive value.
            MidiEvent releaseEvent = MidiHelper.CreateEvent(MidiEventType.NoteOff, this.Settings.ExecutionMIDINumber, 0, this.Settings.ExecutionMIDIChannel);
            MidiMessage releaseMessage = new(releaseEvent, null);
            // A configured device limits the output to the one device found for it; without one,
            // Targets is left null.
            releaseMessage.Targets = this.Settings.ExecutionMIDIDevice is not null ? new List<OutputDeviceRef> { MidiDeviceManager.FindDevice(this.Settings.ExecutionMIDIDevice) } : null;
            Logger.A(DebugCategory.TRANSLATIONS, ResourceKeys.ta(), new(ResourceKeys.Tl(), this.Settings.ID), new(ResourceKeys.HD(), releaseMessage));
            // The release message is built and its device resolved now, so the later release goes
            // to the same target as the press.
            hold.Completed = () => MidiDeviceManager.SendToOutputs(releaseMessage);
        }

        MainWindow.DiagnosticsCollector.A(new MetricEntry(ResourceKeys.tB(), 1, true, true));

        // The pressed event uses the configured type, number, value and channel, and is sent after
        // the release action is prepared.
        var message = new MidiMessage(MidiHelper.CreateEvent(EventTypeConverter.ToMidiEventType(this.Settings.ExecutionMIDIType), this.Settings.ExecutionMIDINumber, this.Settings.ExecutionMIDIValue, this.Settings.ExecutionMIDIChannel), null);
        message.Targets = this.Settings.ExecutionMIDIDevice is not null ? new List<OutputDeviceRef> { MidiDeviceManager.FindDevice(this.Settings.ExecutionMIDIDevice) } : null;
        MidiDeviceManager.SendToOutputs(message);
    }

    /// <summary>
    /// Executes an osc translation.
    /// </summary>
    private void ExecuteOsc()
    {
        Logger.A(DebugCategory.TRANSLATIONS, ResourceKeys.tb(),
            new(ResourceKeys.Tl(), this.Settings.ID),
            new(ResourceKeys.FC(), this.Settings.OutputOscAddress),
            new(ResourceKeys.tC(), string.Join(ResourceKeys.BH(), this.Settings.OutputOscArguments)));

        // Address and arguments are taken from Settings at send time; OSC output has no hold
        // handling.
        var message = new LabeledList(this.Settings.OutputOscAddress, this.Settings.OutputOscArguments);
        OscBridge.SendMessage(message);
        MainWindow.DiagnosticsCollector.A(new MetricEntry(ResourceKeys.tc(), 1, true, true));
    }

    /// <summary>
    /// Calls complete for all translations that are still held down/released/running.
    /// </summary>
    private void ReleaseHolds()
    {
        // Drains the whole queue and fires each dequeued hold, armed or not. TryDequeue hands each
        // hold to only one caller, so concurrent drains don't fire the same hold twice.
        while (this.pendingHolds.TryDequeue(out var hold))
        {
            Logger.A(DebugCategory.TRANSLATIONS, ResourceKeys.tD(), (ResourceKeys.Tl(), this.Settings.ID.ToString()));
            hold.Fire();
        }
    }

    /// <summary>
    /// Get a readable description of the execution of this translation.
    /// </summary>
    /// <returns>The description or null if the execution is not configured.</returns>
    public string? GetDescription()
    {
        // An unconfigured output, as judged by HasOutput, gives null instead of text.
        if (!this.HasOutput())
        {
            return null;
        }

        switch (this.Settings.ExecutionType)
        {
            case TranslationExecutionType.KEY:
                return KeySimulator.FormatShortcut(this.Settings.Keys, this.Settings.KeyType, null);
            case TranslationExecutionType.CLICK:
                return MouseInput.DescribeClick(this.Settings.ClickType, this.Settings.ClickAction, this.Settings.ClickLocation, this.Settings.DoubleClick);
            case TranslationExecutionType.SCROLL:
                return ResourceKeys.td() + this.Settings.ScrollDelta.ToString();
            case TranslationExecutionType.SCRIPT:
                var script = ScriptHub2.FindScriptByPath(this.Settings.Script);
                // Falls back to the raw script path when no script is found for it.
                return script is null ? this.Settings.Script : ScriptHub2.GetPrettyName(script);
            case TranslationExecutionType.MIDI:
                // The description is built on channel 0 whatever channel is configured, labelled
                // with the device setting; blank text becomes null.
                var text = new EventTextBuilder(new MidiMessage(MidiHelper.CreateEvent(EventTypeConverter.ToMidiEventType(this.Settings.ExecutionMIDIType), this.Settings.ExecutionMIDINumber, this.Settings.ExecutionMIDIValue, 0), null)).WithLabel(this.Settings.ExecutionMIDIDevice).WithIncludeValue(true).Build();
                if (string.IsNullOrWhiteSpace(text))
                {
                    return null;
                }

                return text;
            case TranslationExecutionType.OSC:
                // A null address gives null; otherwise each argument is highlighted, one true
                // entry per argument.
                return this.Settings.OutputOscAddress is null ? null : new SequenceTextBuilder(new LabeledList(this.Settings.OutputOscAddress, this.Settings.OutputOscArguments)).WithHighlights(Enumerable.Repeat(true, this.Settings.OutputOscArguments.Count()).ToList()).Build();
        }

        return null;
    }

    /// <summary>
    /// Get if the input of this translation is configured.
    /// </summary>
    /// <returns>True if the input can be used or false if not.</returns>
    public bool HasInput()
    {
        switch (this.Settings.InputType)
        {
            case TranslationInputType.MIDI:
                // -1 marks an unset MIDI number; OSC and any other input type always count as
                // configured.
                return this.Settings.MIDINumber != -1;
            case TranslationInputType.KEY:
                return !(this.Settings.InputKeys.Count == 0);
            default:
                return true;
        }
    }

    /// <summary>
    /// Get if the execution of this translation is configured.
    /// </summary>
    /// <returns>True if the execution can be used or false if not.</returns>
    public bool HasOutput()
    {
        switch (this.Settings.ExecutionType)
        {
            case TranslationExecutionType.KEY:
                // An empty key list or a MIDI number of -1 counts as unconfigured; all other
                // output types always count as configured.
                return !(this.Settings.Keys.Count == 0);
            case TranslationExecutionType.MIDI:
                return this.Settings.ExecutionMIDINumber != -1;
            default:
                return true;
        }
    }

    /// <summary>
    /// Get the defined color of the translation, if any.
    /// </summary>
    /// <returns>The color or null if not defined.</returns>
    public Avalonia.Media.Color? GetColor()
    {
        // -1 in any component means no colour. Other values are clamped to 0..255, so R 300, G -5,
        // B 128 gives an opaque colour of 255, 0, 128.
        if (this.Settings.ColorR == -1 || this.Settings.ColorG == -1 || this.Settings.ColorB == -1)
        {
            return null;
        }

        return Avalonia.Media.Color.FromArgb(255,
            (byte)Math.Max(0, Math.Min(255, this.Settings.ColorR)),
            (byte)Math.Max(0, Math.Min(255, this.Settings.ColorG)),
            (byte)Math.Max(0, Math.Min(255, this.Settings.ColorB)));
    }

    /// <summary>
    /// Called on every frame while scheduled; updates the status badge with the remaining progress.
    /// </summary>
    /// <param name="progress">The progress of the current period.</param>
    public override void OnFrame(FrameProgress progress)
    {
        // The badge receives 1 minus the period's progress, so a progress of 0.25 shows 0.75,
        // counting down after each Execute reschedules the task.
        this.InputHandler?.StatusBadge.SetOverlayOpacity(1D - progress.Progress);
    }
}
