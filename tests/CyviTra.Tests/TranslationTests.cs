/*
 * Jobs B1 to B5: the rule list page, the editor card, the engine that runs a matching rule's
 * action, profiles and storage; then the rules the matching rests on (MIDI type, channel and value
 * ranges, CC and pitch-bend match types, OSC arguments, key combinations), hold and cooldown. Keys
 * reach the program through the hook stand-in's event file, named here before any test starts the
 * hook; each test starts with no rules, folders or profiles.
 */
using System.Net.Sockets;
using System.Text;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using App.Model;
using App.Views;
using App.Views2;
using Melanchall.DryWetMidi.Core;
using Newtonsoft.Json.Linq;
using SharpHook.Data;
using Views;
using Xunit;
using MainWindow = App.Views.MainWindow;
using static CyviTra.Tests.ViewActions;
using SettingsStore = App.Views.SettingsStore;

namespace CyviTra.Tests
{
    public class TranslationTests
    {
        private static readonly string HookEvents = Path.Combine(TestApp.Root, "hook.in");
        private static readonly string Simulated = Path.Combine(TestApp.Root, "simulated.txt");

        // The main window (its start runs devices, OSC and the rule routing) on the rules page, empty.
        private static void Fresh()
        {
            MainWindow window = MainWindow.Instance ?? new MainWindow();
            window.ShowAndActivate();
            window.MainTabs.SelectedIndex = (int)MainWindow.TabPage.translations;
            Translation.All.ToList().ForEach(t => t.Unregister());
            Folder.Instances.Clear();
            TranslationProfile.Profiles.Clear();
            TranslationProfile.ActiveProfileName = wa.ResourceKeys.CD();
            File.WriteAllText(Simulated, "");
        }

        // A rule with these settings and its card, whose input panel the rule matches with.
        private static Translation Rule(Action<TranslationSettings> set)
        {
            Translation rule = new Translation(PanelManager.NextTrackId());
            set(rule.Settings);
            rule.CreateEditor();
            return rule;
        }

        private static MidiMessage Midi(MidiEventType type, int data1, int data2 = 100, int channel = 0) => new MidiMessage(MidiHelper.CreateEvent(type, data1, data2, channel), null);

        private static MidiMessage On(int note, int velocity = 100, int channel = 0) => Midi(MidiEventType.NoteOn, note, velocity, channel);

        private static void Matches(Translation rule, params (MidiMessage message, bool match)[] cases) => Assert.All(cases, c => Assert.Equal(c.match, rule.MatchesMidi(c.message)));

        private static string Sent() => File.ReadAllText(Simulated);

        private static IEnumerable<string> SentOnce() => Sent().Split('\n', StringSplitOptions.RemoveEmptyEntries).Distinct();

        // Key events into the hook: "+B" presses VcB, "-B" releases it.
        private static void Hook(params string[] keys) => File.AppendAllText(HookEvents, string.Concat(keys.Select(k => (k[0] == '+' ? "press Vc" : "release Vc") + k[1..] + "\n")));

        private static List<Translation> Shown() => ItemListView.Current.ItemsPanel.Children.OfType<TranslationEditorControl>().Select(c => c.Profile).ToList();

        private static TranslationEditor Editor(Translation rule)
        {
            rule.InputHandler.SetAdvancedVisible(true);
            MainWindow.Instance.UpdateLayout();
            return rule.InputHandler.AdvancedPanel.Children.OfType<TranslationEditor>().Single();
        }

        // Releases the mouse button over an entry of the rule editor's toolbar.
        private static void ClickEntry(Translation rule, string text)
        {
            TextBlock entry = Editor(rule).GetLogicalDescendants().OfType<TextBlock>().First(t => t.Text == text);
            entry.RaiseEvent(new PointerReleasedEventArgs(entry, new Pointer(Pointer.GetNextFreeId(), PointerType.Mouse, true), MainWindow.Instance, default, 0,
                new PointerPointProperties(RawInputModifiers.None, PointerUpdateKind.LeftButtonReleased), KeyModifiers.None, Avalonia.Input.MouseButton.Left));
        }

        private static void Choose(ComboBox box, string tag) => box.SelectedItem = box.Items.OfType<ComboBoxItem>().First(i => (string)i.Tag == tag);

        // Types into a focused box key by key, letting its deferred change events run.
        private static void Type(TextBox box, string text)
        {
            Assert.True(box.Focus());
            foreach (char c in text)
            {
                box.Text += c;
                Dispatcher.UIThread.RunJobs();
            }
        }

        [AvaloniaFact]
        public void ListPageAddsDuplicatesReordersHidesAndDeletesRules()
        {
            Fresh();
            Button add = ItemListView.Current.GetLogicalDescendants().OfType<Button>().First();
            Click(add);
            Click(add);
            Click(add);
            Translation a = Translation.All[0], b = Translation.All[1], c = Translation.All[2];
            Assert.Equal(new[] { a, b, c }, Shown());

            b.Settings.MIDINumber = 60;
            ClickEntry(b, "Duplicate");
            Translation copy = Translation.All.Last();
            Assert.Equal((4, 60), (Translation.All.Count, copy.Settings.MIDINumber));
            Assert.Equal(new[] { a, b, copy, c }, Shown());

            // Dropping c on the drop target in front of b moves it there.
            DragContext.DraggedTranslation = c;
            DropTargetControl target = ItemListView.Current.ItemsPanel.Children.OfType<DropTargetControl>().First(t => t.DropContext == b);
            target.RaiseEvent(new DragEventArgs(DragDrop.DropEvent, new DataTransfer(), target, default, KeyModifiers.None));
            Assert.Equal(new[] { a, c, b, copy }, Shown());

            // Hidden, the rule stays listed but no longer runs.
            b.InputHandler.a();
            Assert.True(b.MatchesMidi(On(60)));
            ClickEntry(b, "Hide");
            Assert.False(b.MatchesMidi(On(60)));

            Button yes = null;
            using IDisposable opened = Window.WindowOpenedEvent.AddClassHandler<FloatingWindow>((w, e) => yes ??= w.GetLogicalDescendants().OfType<Button>().FirstOrDefault(x => Equals(x.Content, CyviTra.UI.Generic.MessageBoxResult.Yes)));
            b.InputHandler.BorderFrame.ContextMenu!.Items.OfType<MenuItem>().Single().RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            Dispatcher.UIThread.RunJobs();
            Click(yes);
            Assert.Equal(new[] { a, c, copy }, Translation.All);
            Assert.Equal(new[] { a, c, copy }, Shown());
        }

        [AvaloniaFact]
        public void TheTwentyFirstRuleIsRefusedWhileUnlicensed()
        {
            Fresh();
            Assert.False(LicenseManager.IsLicensed());
            for (int i = 0; i < Translation.DefaultLimit; i++)
            {
                Assert.NotNull(ItemListView.AddPanelItem());
            }
            Click(ItemListView.Current.GetLogicalDescendants().OfType<Button>().First());
            Assert.Null(ItemListView.AddPanelItem(Translation.All[0]));
            Assert.Equal(Translation.DefaultLimit, Translation.All.Count);
            Assert.Equal(Translation.DefaultLimit, Shown().Count);
        }

        [AvaloniaFact]
        public void EditorCardWritesTheRuleFromItsEditors()
        {
            Fresh();
            Translation rule = ItemListView.AddPanelItem();
            TranslationEditor editor = Editor(rule);
            Choose(editor.InputTypeComboBox, "OSC");
            Assert.IsType<OscInputEditor>(editor.InputEditorHost.Children[0]);
            Choose(editor.InputTypeComboBox, "KEY");
            Choose(Assert.IsType<InputKeysEditor>(editor.InputEditorHost.Children[0]).InputTypeBox, "UP");
            Assert.Equal((TranslationInputType.KEY, KeyAction.UP), (rule.Settings.InputType, rule.Settings.InputKeyType));
            Choose(editor.InputTypeComboBox, "MIDI");
            MidiMappingEditor midi = Assert.IsType<MidiMappingEditor>(editor.InputEditorHost.Children[0]);
            MainWindow.Instance.UpdateLayout();

            // A note number typed key by key: the box keeps its focus and text, and the card's
            // input panel matches the new note at once.
            Type(midi.MidiNumberTextBox, "60");
            Assert.Equal(60, rule.Settings.MIDINumber);
            Assert.True(midi.MidiNumberTextBox.IsFocused);
            Matches(rule, (On(60), true), (On(6), false));

            Choose(editor.ExecutionTypeComboBox, "SCROLL");
            Assert.IsType<ScrollDeltaView>(editor.ExecutionEditorHost.Children[0]);
            Choose(editor.ExecutionTypeComboBox, "KEY");
            KeyMappingView keys = Assert.IsType<KeyMappingView>(editor.ExecutionEditorHost.Children[0]);
            MainWindow.Instance.UpdateLayout();
            Type(Assert.IsType<ProcessConditionEditor>(editor.ExecutionEditorHost.Children[1]).OnlyWhenRunningBox, "obs");
            Assert.Equal(["obs"], rule.Settings.OnlyWhenRunningProcesses);
            Type(keys.keysEditor.KeyTextBox, "ctrl a");
            Assert.Equal(KeyCode.VcA, rule.Settings.Keys[1]);

            Choose(keys.keyTypeCombo, "HOLD");
            HoldExecutionEditor hold = keys.GetLogicalDescendants().OfType<HoldExecutionEditor>().Single();
            Choose(hold.ReleaseModeBox, "MATCH");
            Assert.Equal((KeyAction.HOLD, TranslationExecutionHoldReleaseMode.MATCH), (rule.Settings.KeyType, rule.Settings.ExecutionHoldReleaseMode));
            Assert.False(hold.DurationPanel.IsVisible);

            ColorPickerDialog label = null;
            using (Window.WindowOpenedEvent.AddClassHandler<FloatingWindow>((w, e) => label ??= w.GetLogicalDescendants().OfType<ColorPickerDialog>().FirstOrDefault()))
            {
                Click(rule.InputHandler.DetailsButton);
                Dispatcher.UIThread.RunJobs();
            }
            label.HexInput.Text = "Kick";
            Dispatcher.UIThread.RunJobs();
            Assert.Equal("Kick", rule.Settings.Name);
        }

        [AvaloniaFact]
        public void MidiKeysAndOscFromTheirDevicesRunTheMatchingRulesActions()
        {
            Fresh();
            string input = Path.Combine(TestApp.Root, "midi", "Rules In.in"), output = Path.Combine(TestApp.Root, "midi", "Rules Out.out");
            File.WriteAllText(input, "");
            File.WriteAllText(output, "");
            UserSettingsProperties settings = SettingsManager.CurrentSettings;
            List<int> ports = settings.InputOscPorts;
            UdpClient probe = new UdpClient(0);
            int port = ((System.Net.IPEndPoint)probe.Client.LocalEndPoint).Port;
            probe.Dispose();
            settings.InputDevices.Add("Rules In");
            settings.OutputDevices.Add("Rules Out");
            settings.InputOscPorts = [port];
            try
            {
                MidiDeviceManager.RefreshDevices();
                OscBridge.ReconcileInputPorts();
                Rule(s => { s.MIDINumber = 60; s.Keys = [KeyCode.VcA]; });
                Rule(s =>
                {
                    s.InputType = TranslationInputType.KEY;
                    s.InputKeys = [KeyCode.VcLeftControl, KeyCode.VcB];
                    s.ExecutionType = TranslationExecutionType.MIDI;
                    s.ExecutionMIDINumber = 62;
                    s.ExecutionMIDIValue = 100;
                    s.ExecutionMIDIDevice = "Rules Out";
                });
                Rule(s => { s.InputType = TranslationInputType.OSC; s.InputOscAddress = "/x"; s.ExecutionType = TranslationExecutionType.SCROLL; s.ScrollDelta = 3; });

                File.AppendAllText(input, "90 3C 64\n");
                Assert.True(WaitFor(() => SentOnce().SequenceEqual(["press VcA", "release VcA"])));
                Hook("+LeftControl", "+B", "-B", "-LeftControl");
                Assert.True(WaitFor(() => File.ReadAllText(output).StartsWith("90 3E 64\n")));
                // "/x" with the one argument true, in OSC 1.0.
                using UdpClient sender = new UdpClient();
                sender.Send(Encoding.ASCII.GetBytes("/x\0\0,T\0\0"), 8, "127.0.0.1", port);
                Assert.True(WaitFor(() => Sent().EndsWith("wheel 3\n")));
            }
            finally
            {
                settings.InputDevices.Remove("Rules In");
                settings.OutputDevices.Remove("Rules Out");
                settings.InputOscPorts = ports;
                File.Delete(input);
                File.Delete(output);
                MidiDeviceManager.RefreshDevices();
                OscBridge.ReconcileInputPorts();
            }
        }

        [AvaloniaFact]
        public void ProfilesAreCreatedRenamedActivatedAndRemoved()
        {
            Fresh();
            TranslationProfile.EnsureDefaultProfile();
            TranslationProfile live = new TranslationProfile(TranslationProfile.GenerateUniqueName());
            Assert.ThrowsAny<Exception>(() => new TranslationProfile(live.Settings.Name));
            TranslationProfile.Activate(live);
            Translation first = ItemListView.AddPanelItem();
            Assert.Equal(live.Settings.Name, first.Settings.Profile);

            live.Rename("Live");
            Assert.Equal(("Live", "Live"), (TranslationProfile.ActiveProfileName, first.Settings.Profile));
            TranslationProfile.Activate(TranslationProfile.Profiles[0]);
            Translation other = ItemListView.AddPanelItem();
            live.Remove();
            Assert.Equal([TranslationProfile.Profiles[0].Settings.Name], TranslationProfile.GetProfileNames());
            Assert.Equal(new[] { other }, Translation.All);
            Assert.Equal(new[] { other }, Shown());
        }

        [AvaloniaFact]
        public void RulesFoldersAndProfilesAreSavedAndLoadedWithTheFreeLimit()
        {
            Fresh();
            Folder folder = ItemListView.AddPanelGroup("Drums");
            Assert.Contains(folder.Header, ItemListView.Current.ItemsPanel.Children);
            new TranslationProfile("Live");
            new TranslationProfile("Studio");
            TranslationProfile.ActiveProfileName = "Studio";
            // One rule more than the free limit, as a file from a licensed install holds them.
            for (int i = 0; i <= Translation.DefaultLimit; i++)
            {
                Rule(s => { s.PanelIndex = i; s.Profile = "Live"; s.MIDINumber = i; s.FolderID = folder.Config.ID; });
            }
            string[] ids = Translation.All.Select(t => t.Settings.ID.ToString()).ToArray();
            try
            {
                SettingsStore.Save();
                Fresh();
                SettingsStore.Load();
                Assert.Equal(ids.Take(Translation.DefaultLimit), Translation.All.Select(t => t.Settings.ID.ToString()));
                Assert.Equal(Enumerable.Range(0, Translation.DefaultLimit), Translation.All.Select(t => t.Settings.MIDINumber));
                Assert.Equal("Live", Translation.All[0].Settings.Profile);
                Assert.Equal(Translation.All, Shown());
                Assert.Equal(["Live", "Studio"], TranslationProfile.GetProfileNames());
                Assert.Equal("Studio", TranslationProfile.ActiveProfileName);
                // Unlicensed, the folder is not loaded and its rules show at the top level; the
                // folder and the rule over the limit stay in the file.
                Assert.Empty(Folder.Instances);
                Assert.Null(Translation.All[0].Folder);
                SettingsStore.Save();
                JObject saved = JObject.Parse(File.ReadAllText(SettingsStore.PrimaryFile.FullName));
                Assert.Equal(ids, saved[wa.ResourceKeys.CH()].Children<JProperty>().Select(p => p.Name));
                Assert.Equal("Drums", (string)saved[wa.ResourceKeys.Cg()][folder.Config.ID.ToString()]["name"]);
            }
            finally
            {
                SettingsStore.PrimaryFile.Delete();
            }
        }

        [AvaloniaFact]
        public void MidiRulesMatchTypeNumberChannelAndVelocity()
        {
            Fresh();
            Matches(Rule(s => s.MIDINumber = 60),
                (On(60, 1, 5), true), (On(61), false),
                (Midi(MidiEventType.NoteOff, 60, 0), false), (Midi(MidiEventType.ControlChange, 60), false));
            Matches(Rule(s => { s.MIDINumber = 60; s.MIDIChannel = 2; }),
                (On(60, 100, 2), true), (On(60, 100, 3), false));
            Matches(Rule(s => { s.MIDINumber = 60; s.ExactVelocityMatch = true; s.MIDIValue = 64; s.MIDIValueRangeEnd = 100; }),
                (On(60, 64), true), (On(60, 100), true),
                (On(60, 63), false), (On(60, 101), false));
            Matches(Rule(s => { s.MIDIType = TranslationMidiEventType.PROGRAMCHANGE; s.MIDINumber = 5; }),
                (Midi(MidiEventType.ProgramChange, 5), true), (Midi(MidiEventType.ProgramChange, 6), false));
        }

        [AvaloniaFact]
        public void ControlChangeAndPitchBendMatchTypes()
        {
            Fresh();
            Translation CC(CCValueMatchType type) => Rule(s => { s.MIDIType = TranslationMidiEventType.CONTROLCHANGE; s.MIDINumber = 7; s.MIDIValue = 20; s.MIDIValueRangeEnd = 30; s.CCMatchType = type; });
            MidiMessage Cc(int number, int value) => Midi(MidiEventType.ControlChange, number, value);
            Matches(CC(CCValueMatchType.EXACT), (Cc(7, 20), true), (Cc(7, 21), false), (Cc(8, 20), false));
            Matches(CC(CCValueMatchType.ANY), (Cc(7, 99), true));
            Matches(CC(CCValueMatchType.RANGE), (Cc(7, 25), true), (Cc(7, 31), false));
            // Increase and decrease compare with the last value that passed the rule routing.
            MidiDeviceManager.MessageFiltered?.Invoke(Cc(7, 40), null);
            Matches(CC(CCValueMatchType.INCREASE), (Cc(7, 41), true), (Cc(7, 40), false));
            Matches(CC(CCValueMatchType.DECREASE), (Cc(7, 39), true), (Cc(7, 41), false));

            Translation Bend(PitchbendValueMatchType type) => Rule(s => { s.MIDIType = TranslationMidiEventType.PITCHBEND; s.MIDINumber = 8192; s.PitchBendMatchType = type; });
            MidiMessage Pb(int value) => Midi(MidiEventType.PitchBend, value);
            Matches(Bend(PitchbendValueMatchType.EXACT), (Pb(8192), true), (Pb(8193), false));
            Matches(Bend(PitchbendValueMatchType.APPROXIMATE), (Pb(8199), true), (Pb(8200), false));
            Matches(Bend(PitchbendValueMatchType.ANY), (Pb(100), true));
        }

        [AvaloniaFact]
        public void OscRulesMatchAddressAndArguments()
        {
            Fresh();
            LabeledList Osc(string address, params object[] args) => new LabeledList(address, args.ToList());
            Translation rule = Rule(s =>
            {
                s.InputType = TranslationInputType.OSC;
                s.InputOscAddress = "/fader";
                s.InputOscArguments = [0.25, "on", 1];
                s.InputOscArgumentConditions = [OscValueMatchType.RANGE, OscValueMatchType.EXACT, OscValueMatchType.ANY];
                s.InputOscArgumentRangeEnds = new() { [0] = 0.75 };
            });
            Assert.True(rule.MatchesOsc(Osc("/fader", 0.5f, "on", 7)));
            Assert.False(rule.MatchesOsc(Osc("/fader", 0.8f, "on", 7)));
            Assert.False(rule.MatchesOsc(Osc("/fader", 0.5f, "off", 7)));
            Assert.False(rule.MatchesOsc(Osc("/other", 0.5f, "on", 7)));
            Assert.False(rule.MatchesOsc(Osc("/fader", 0.5f, "on")));
            // With exact port matching, only the recorded receiving port matches.
            Translation port = Rule(s => { s.InputType = TranslationInputType.OSC; s.InputOscAddress = "/pad"; s.InputOscPort = 9000; s.ExactOscPortMatch = true; });
            Assert.True(port.MatchesOsc(new LabeledList("/pad", [true]) { Index = 9000 }));
            Assert.False(port.MatchesOsc(new LabeledList("/pad", [true]) { Index = 9001 }));

            Translation up = Rule(s => { s.InputType = TranslationInputType.OSC; s.InputOscAddress = "/knob"; s.InputOscArguments = [0]; s.InputOscArgumentConditions = [OscValueMatchType.INCREASE]; });
            OscBridge.MessageReceivedC?.Invoke(null, new OscEventArgs { Message = Osc("/knob", 10) });
            Assert.True(up.MatchesOsc(Osc("/knob", 11)));
            Assert.False(up.MatchesOsc(Osc("/knob", 9)));
        }

        [AvaloniaFact]
        public void KeyCombinationsMatchAllTheirKeysAndExactMatchWantsNoOthers()
        {
            Fresh();
            void Keys(KeyAction type, bool exact, params KeyCode[] keys) => Rule(s =>
            {
                s.InputType = TranslationInputType.KEY;
                s.InputKeys = keys.SkipLast(1).ToList();
                s.InputKeyType = type;
                s.InputKeysExactMatch = exact;
                s.Keys = [keys.Last()];
                s.KeyType = KeyAction.DOWN;
            });
            Keys(KeyAction.DOWN, false, KeyCode.VcLeftControl, KeyCode.VcB, KeyCode.VcX);
            Keys(KeyAction.DOWN, true, KeyCode.VcLeftControl, KeyCode.VcB, KeyCode.VcY);
            Keys(KeyAction.UP, false, KeyCode.VcLeftControl, KeyCode.VcB, KeyCode.VcZ);
            Keys(KeyAction.DOWN, false, KeyCode.VcF12, KeyCode.VcF11);

            // B alone, then Shift+Ctrl+B (not exact), then B released while Ctrl is still held.
            Hook("+B", "-B", "+LeftShift", "+LeftControl", "+B", "-LeftShift", "-B", "-LeftControl", "+F12", "-F12");
            Assert.True(WaitFor(() => Sent().Contains("VcF11")));
            Assert.Equal(["press VcX", "press VcZ", "press VcF11"], SentOnce());
            File.WriteAllText(Simulated, "");
            Hook("+LeftControl", "+B", "-LeftControl", "-B", "+F12", "-F12");
            Assert.True(WaitFor(() => Sent().Contains("VcF11")));
            Assert.Equal(["press VcX", "press VcY", "press VcZ", "press VcF11"], SentOnce());
        }

        [AvaloniaFact]
        public void HoldsEndOnTheMatchingReleaseAfterTheirDurationOrOnTheNextToggle()
        {
            Fresh();
            Translation Hold(TranslationExecutionHoldReleaseMode mode, KeyCode key) => Rule(s =>
            {
                s.MIDINumber = 60;
                s.Keys = [key];
                s.KeyType = KeyAction.HOLD;
                s.ExecutionHoldReleaseMode = mode;
                s.ExecutionHoldDuration = 0.2;
            });
            Translation match = Hold(TranslationExecutionHoldReleaseMode.MATCH, KeyCode.VcM);
            Translation duration = Hold(TranslationExecutionHoldReleaseMode.DURATION, KeyCode.VcD);
            Translation toggle = Hold(TranslationExecutionHoldReleaseMode.TOGGLE, KeyCode.VcT);
            new[] { match, duration, toggle }.ToList().ForEach(t => t.OnMidiInput(On(60)));
            Assert.True(WaitFor(() => Sent().Contains("release VcD")));
            Assert.Contains("press VcM", Sent());
            Assert.Contains("press VcT", Sent());
            Assert.DoesNotContain("release VcM", Sent());

            match.OnMidiInput(Midi(MidiEventType.NoteOff, 60, 0));
            toggle.OnMidiInput(Midi(MidiEventType.NoteOff, 60, 0));
            Assert.Contains("release VcM", Sent());
            Assert.DoesNotContain("release VcT", Sent());
            toggle.OnMidiInput(On(60));
            Assert.Contains("release VcT", Sent());

            // An OSC hold starts on true, and the next true ends it; as that true also matches, it
            // presses again, and a toggle ends that hold.
            Translation osc = Rule(s => { s.InputType = TranslationInputType.OSC; s.InputOscAddress = "/hold"; s.Keys = [KeyCode.VcO]; s.KeyType = KeyAction.HOLD; s.ExecutionHoldReleaseMode = TranslationExecutionHoldReleaseMode.MATCH; });
            osc.OnOscInput(new LabeledList("/hold", [true]));
            Assert.True(WaitFor(() => Sent().Contains("press VcO")));
            osc.OnOscInput(new LabeledList("/hold", [true]));
            Assert.True(WaitFor(() => Sent().Contains("release VcO")));
            osc.Settings.ExecutionHoldReleaseMode = TranslationExecutionHoldReleaseMode.TOGGLE;
            osc.Execute();
            Assert.True(WaitFor(() => Sent().Split("release VcO").Length == 3));
        }

        [AvaloniaFact]
        public void CooldownAndProcessConditionsHoldARuleBack()
        {
            Fresh();
            Translation rule = Rule(s => { s.MIDINumber = 60; s.Cooldown = 0.3; s.ExecutionType = TranslationExecutionType.SCROLL; });
            MidiMessage note = On(60);
            rule.Execute(note);
            Assert.False(rule.MatchesMidi(note));
            Thread.Sleep(350);
            Assert.True(rule.MatchesMidi(note));

            string running = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
            rule.Settings.OnlyWhenRunningProcesses = ["no-such-process-" + Environment.ProcessId];
            Assert.False(rule.MatchesMidi(note));
            rule.Settings.OnlyWhenRunningProcesses = [running];
            Assert.True(rule.MatchesMidi(note));
            rule.Settings.NotWhenRunningProcesses = [running];
            Assert.False(rule.MatchesMidi(note));
        }
    }
}
