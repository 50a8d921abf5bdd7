/*
 * Jobs B1 to B5: the rule list page (add, duplicate, reorder, hide, delete, the free limit), the
 * editor card and its editors, the engine that runs a matching rule's action, the profiles and the
 * storage of rules, folders and profiles; then the rules the matching rests on (MIDI type, channel
 * and value ranges, CC and pitch-bend match types, OSC address and arguments, key combinations),
 * hold and cooldown. Keys reach the program through the hook stand-in's event file, named here
 * before any test starts the hook; every test starts with no rules, folders or profiles.
 */
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using Avalonia.Controls;
using Avalonia.Headless;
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
using SettingsStore = App.Views.SettingsStore;

namespace CyviTra.Tests
{
    public class TranslationTests
    {
        private static readonly string HookEvents = Path.Combine(TestApp.Root, "hook.in");
        private static readonly string Simulated = Path.Combine(TestApp.Root, "simulated.txt");
        private static readonly string MidiFolder = Path.Combine(TestApp.Root, "midi");

        [ModuleInitializer]
        internal static void NameTheHookEvents()
        {
            Directory.CreateDirectory(TestApp.Root);
            File.WriteAllText(HookEvents, "");
            Environment.SetEnvironmentVariable("CYVITRA_HOOK_EVENTS", HookEvents);
        }

        /// <summary>
        /// Shows the main window (its start runs the devices, the OSC bridge and the rule routing)
        /// on the translations page, with no rules, folders or profiles and no simulated events.
        /// </summary>
        private static MainWindow Fresh()
        {
            MainWindow window = MainWindow.Instance ?? new MainWindow();
            window.ShowAndActivate();
            window.MainTabs.SelectedIndex = (int)MainWindow.TabPage.translations;
            foreach (Translation rule in Translation.All.ToList())
            {
                rule.Unregister();
            }
            Folder.Instances.Clear();
            TranslationProfile.Profiles.Clear();
            TranslationProfile.ActiveProfileName = wa.ResourceKeys.CD();
            PanelManager.InvalidateTrackCache();
            ItemListView.Current.RefreshItems();
            File.WriteAllText(Simulated, "");
            Dispatcher.UIThread.RunJobs();
            return window;
        }

        /// <summary>
        /// A rule with the given settings and its card, whose input panel the rule matches with.
        /// </summary>
        private static Translation Rule(Action<TranslationSettings> set)
        {
            Translation rule = new Translation(PanelManager.NextTrackId());
            set(rule.Settings);
            rule.Unschedule();
            return rule;
        }

        private static MidiMessage Midi(MidiEventType type, int data1, int data2, int channel = 0) => new MidiMessage(MidiHelper.CreateEvent(type, data1, data2, channel), null);

        private static bool WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 150 && !done(); i++)
            {
                Dispatcher.UIThread.RunJobs();
                Thread.Sleep(20);
            }
            return done();
        }

        private static string Sent() => File.ReadAllText(Simulated);

        private static void Hook(params string[] lines) => File.AppendAllText(HookEvents, string.Join("\n", lines) + "\n");

        private static List<Translation> Shown() => ItemListView.Current.ItemsPanel.Children.OfType<TranslationEditorControl>().Select(c => c.Profile).ToList();

        private static void Click(Control control) => control.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        /// <summary>
        /// Clicks the text of the rule editor's toolbar entry with the mouse.
        /// </summary>
        private static void ClickEntry(Translation rule, string text)
        {
            TextBlock entry = Editor(rule).GetLogicalDescendants().OfType<TextBlock>().First(t => t.Text == text);
            MainWindow.Instance.UpdateLayout();
            var point = Avalonia.VisualExtensions.TranslatePoint(entry, new Avalonia.Point(entry.Bounds.Width / 2, entry.Bounds.Height / 2), MainWindow.Instance)!.Value;
            MainWindow.Instance.MouseDown(point, Avalonia.Input.MouseButton.Left);
            MainWindow.Instance.MouseUp(point, Avalonia.Input.MouseButton.Left);
        }

        private static TranslationEditor Editor(Translation rule)
        {
            rule.InputHandler.SetAdvancedVisible(true);
            MainWindow.Instance.UpdateLayout();
            return rule.InputHandler.AdvancedPanel.Children.OfType<TranslationEditor>().Single();
        }

        private static void Choose(ComboBox box, string tag) => box.SelectedItem = box.Items.OfType<ComboBoxItem>().First(i => (string)i.Tag == tag);

        /// <summary>
        /// Types into a box key by key, each key a change of its text, and lets the box's deferred
        /// change events run.
        /// </summary>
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
            List<Translation> rules = Translation.All.ToList();
            Assert.Equal(rules, Shown());
            Translation a = rules[0], b = rules[1], c = rules[2];

            // The editor's duplicate places a copy of b right after it.
            b.Settings.Name = "b";
            ClickEntry(b, "Duplicate");
            Translation copy = Translation.All.Last();
            Assert.Equal("b", copy.Settings.Name);
            Assert.NotEqual(b.Settings.ID, copy.Settings.ID);
            Assert.Equal(new[] { a, b, copy, c }, Shown());

            // Dropping c on the drop target in front of b moves it there.
            DragContext.DraggedTranslation = c;
            DropTargetControl target = ItemListView.Current.ItemsPanel.Children.OfType<DropTargetControl>().First(t => t.DropContext == b);
            target.RaiseEvent(new DragEventArgs(DragDrop.DropEvent, new DataTransfer(), target, default, KeyModifiers.None));
            Assert.Equal(new[] { a, c, b, copy }, Shown());

            // Hide: the rule stays listed but no longer runs.
            b.Settings.InputType = TranslationInputType.MIDI;
            b.Settings.MIDINumber = 60;
            b.InputHandler.a();
            Assert.True(b.MatchesMidi(Midi(MidiEventType.NoteOn, 60, 100)));
            ClickEntry(b, "Hide");
            Assert.False(b.Settings.IsActive);
            Assert.False(b.MatchesMidi(Midi(MidiEventType.NoteOn, 60, 100)));

            // Delete from the card's menu, confirmed in the message box.
            Button yes = null;
            using IDisposable opened = Window.WindowOpenedEvent.AddClassHandler<FloatingWindow>((w, e) => yes ??= w.GetLogicalDescendants().OfType<Button>().FirstOrDefault(x => Equals(x.Content, CyviTra.UI.Generic.MessageBoxResult.Yes)));
            Click(b.InputHandler.BorderFrame.ContextMenu!.Items.OfType<MenuItem>().Single());
            Dispatcher.UIThread.RunJobs();
            Assert.NotNull(yes);
            Click(yes);
            Assert.DoesNotContain(b, Translation.All);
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
            Assert.Null(ItemListView.AddPanelItem());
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
            Assert.Equal(TranslationInputType.OSC, rule.Settings.InputType);
            Assert.IsType<OscInputEditor>(editor.InputEditorHost.Children[0]);
            Choose(editor.InputTypeComboBox, "MIDI");
            MidiMappingEditor midi = Assert.IsType<MidiMappingEditor>(editor.InputEditorHost.Children[0]);
            MainWindow.Instance.UpdateLayout();

            // A note number typed key by key: the box keeps its focus and text, and the card's
            // input panel matches the new note at once.
            Type(midi.MidiNumberTextBox, "60");
            Assert.Equal(60, rule.Settings.MIDINumber);
            Assert.True(midi.MidiNumberTextBox.IsFocused);
            Assert.True(rule.MatchesMidi(Midi(MidiEventType.NoteOn, 60, 90)));
            Assert.False(rule.MatchesMidi(Midi(MidiEventType.NoteOn, 6, 90)));

            Choose(editor.ExecutionTypeComboBox, "SCROLL");
            Assert.IsType<ScrollDeltaView>(editor.ExecutionEditorHost.Children[0]);
            Choose(editor.ExecutionTypeComboBox, "KEY");
            KeyMappingView keys = Assert.IsType<KeyMappingView>(editor.ExecutionEditorHost.Children[0]);
            Assert.IsType<ProcessConditionEditor>(editor.ExecutionEditorHost.Children[1]);
            MainWindow.Instance.UpdateLayout();
            Type(keys.keysEditor.KeyTextBox, "ctrl a");
            Assert.Equal(2, rule.Settings.Keys.Count);
            Assert.Equal(KeyCode.VcA, rule.Settings.Keys[1]);

            // Key hold: its release mode is chosen in the hold editor.
            Choose(keys.keyTypeCombo, "HOLD");
            Assert.Equal(KeyAction.HOLD, rule.Settings.KeyType);
            HoldExecutionEditor hold = keys.GetLogicalDescendants().OfType<HoldExecutionEditor>().Single();
            Choose(hold.ReleaseModeBox, "MATCH");
            Assert.Equal(TranslationExecutionHoldReleaseMode.MATCH, rule.Settings.ExecutionHoldReleaseMode);
            Assert.False(hold.DurationPanel.IsVisible);
            Choose(hold.ReleaseModeBox, "DURATION");
            Assert.True(hold.DurationPanel.IsVisible);

            // The name typed in the label editor names the rule and its badge.
            ColorPickerDialog label = null;
            using (Window.WindowOpenedEvent.AddClassHandler<FloatingWindow>((w, e) => label ??= w.GetLogicalDescendants().OfType<ColorPickerDialog>().FirstOrDefault()))
            {
                Click(rule.InputHandler.DetailsButton);
                Dispatcher.UIThread.RunJobs();
            }
            label.HexInput.Text = "Kick";
            Assert.Equal("Kick", rule.Settings.Name);
            Assert.True(rule.Settings.OpenedLabelSettings);
        }

        [AvaloniaFact]
        public void MidiNoteOnAVirtualInputPressesAndReleasesKeyA()
        {
            Fresh();
            string input = Path.Combine(MidiFolder, "Rules In.in");
            File.WriteAllText(input, "");
            SettingsManager.CurrentSettings.InputDevices.Add("Rules In");
            try
            {
                MidiDeviceManager.RefreshDevices();
                Rule(s =>
                {
                    s.MIDINumber = 60;
                    s.Keys = [KeyCode.VcA];
                    s.KeyType = KeyAction.STROKE;
                });

                File.AppendAllText(input, "90 3C 64\n");
                Assert.True(WaitFor(() => Sent().Contains("release VcA")));
                Assert.StartsWith("press VcA\n", Sent());
            }
            finally
            {
                SettingsManager.CurrentSettings.InputDevices.Remove("Rules In");
                File.Delete(input);
                MidiDeviceManager.RefreshDevices();
            }
        }

        [AvaloniaFact]
        public void KeyCombinationFromTheHookSendsAMidiNoteOut()
        {
            Fresh();
            string output = Path.Combine(MidiFolder, "Rules Out.out");
            File.WriteAllText(output, "");
            SettingsManager.CurrentSettings.OutputDevices.Add("Rules Out");
            try
            {
                MidiDeviceManager.RefreshDevices();
                Rule(s =>
                {
                    s.InputType = TranslationInputType.KEY;
                    s.InputKeys = [KeyCode.VcLeftControl, KeyCode.VcB];
                    s.ExecutionType = TranslationExecutionType.MIDI;
                    s.ExecutionMIDINumber = 62;
                    s.ExecutionMIDIValue = 100;
                    s.ExecutionMIDIDevice = "Rules Out";
                });
                Hook("press VcB", "release VcB", "press VcLeftControl", "press VcB", "release VcB", "release VcLeftControl");
                Assert.True(WaitFor(() => File.ReadAllText(output) != ""));
                Assert.Equal("90 3E 64\n", File.ReadAllText(output));
            }
            finally
            {
                SettingsManager.CurrentSettings.OutputDevices.Remove("Rules Out");
                File.Delete(output);
                MidiDeviceManager.RefreshDevices();
            }
        }

        [AvaloniaFact]
        public void OscMessageScrolls()
        {
            Fresh();
            List<int> ports = SettingsManager.CurrentSettings.InputOscPorts;
            using UdpClient sender = new UdpClient(0);
            int port;
            using (UdpClient probe = new UdpClient(0))
            {
                port = ((System.Net.IPEndPoint)probe.Client.LocalEndPoint).Port;
            }
            SettingsManager.CurrentSettings.InputOscPorts = [port];
            try
            {
                OscBridge.ReconcileInputPorts();
                Rule(s =>
                {
                    s.InputType = TranslationInputType.OSC;
                    s.InputOscAddress = "/x";
                    s.ExecutionType = TranslationExecutionType.SCROLL;
                    s.ScrollDelta = 3;
                });
                // "/x" with the one argument true, as OSC 1.0 puts it.
                byte[] message = Encoding.ASCII.GetBytes("/x\0\0,T\0\0");
                sender.Send(message, message.Length, "127.0.0.1", port);
                Assert.True(WaitFor(() => Sent() != ""));
                Assert.Equal("wheel 3\n", Sent());
            }
            finally
            {
                SettingsManager.CurrentSettings.InputOscPorts = ports;
                OscBridge.ReconcileInputPorts();
            }
        }

        [AvaloniaFact]
        public void ProfilesAreCreatedRenamedActivatedAndRemoved()
        {
            Fresh();
            TranslationProfile.EnsureDefaultProfile();
            TranslationProfile live = new TranslationProfile(TranslationProfile.GenerateUniqueName());
            Assert.NotEqual(TranslationProfile.Profiles[0].Settings.Name, live.Settings.Name);
            Assert.ThrowsAny<Exception>(() => new TranslationProfile(live.Settings.Name));

            TranslationProfile.Activate(live);
            Assert.Equal(live.Settings.Name, TranslationProfile.ActiveProfileName);
            Translation first = ItemListView.AddPanelItem();
            Translation second = ItemListView.AddPanelItem();
            Assert.Equal(live.Settings.Name, first.Settings.Profile);

            live.Rename("Live");
            Assert.Equal("Live", TranslationProfile.ActiveProfileName);
            Assert.Equal("Live", second.Settings.Profile);
            Assert.Same(live, TranslationProfile.FindByName("Live"));

            TranslationProfile.Activate(TranslationProfile.Profiles[0]);
            Translation other = ItemListView.AddPanelItem();
            live.Remove();
            Assert.Null(TranslationProfile.FindByName("Live"));
            Assert.Equal(new[] { other }, Translation.All);
            Assert.Equal(new[] { other }, Shown());
        }

        [AvaloniaFact]
        public void RulesFoldersAndProfilesAreSavedAndLoadedWithTheFreeLimit()
        {
            Fresh();
            Folder folder = new Folder(PanelManager.NextFolderId());
            folder.Config.Name = "Drums";
            new TranslationProfile("Live");
            new TranslationProfile("Studio");
            TranslationProfile.ActiveProfileName = "Studio";
            // One rule more than the free limit, as a file from a licensed install holds them.
            for (int i = 0; i <= Translation.DefaultLimit; i++)
            {
                Rule(s =>
                {
                    s.Name = "rule" + i;
                    s.PanelIndex = i;
                    s.Profile = "Live";
                });
            }
            Translation first = Translation.All[0];
            first.Settings.MIDINumber = 60;
            first.Settings.Keys = [KeyCode.VcA];
            first.Settings.FolderID = folder.Config.ID;
            int[] ids = Translation.All.Select(t => t.Settings.ID).ToArray();
            try
            {
                SettingsStore.Save();
                foreach (Translation rule in Translation.All.ToList())
                {
                    rule.Unregister();
                }
                Folder.Instances.Clear();
                TranslationProfile.Profiles.Clear();
                TranslationProfile.ActiveProfileName = wa.ResourceKeys.CD();

                SettingsStore.Load();
                Assert.Equal(ids.Take(Translation.DefaultLimit), Translation.All.Select(t => t.Settings.ID));
                Translation loaded = Translation.All[0];
                Assert.Equal(("rule0", 60, "Live"), (loaded.Settings.Name, loaded.Settings.MIDINumber, loaded.Settings.Profile));
                Assert.Equal([KeyCode.VcA], loaded.Settings.Keys);
                Assert.Equal(Translation.All, Shown());
                Assert.Equal(new[] { "Live", "Studio" }, TranslationProfile.GetProfileNames());
                Assert.Equal("Studio", TranslationProfile.ActiveProfileName);
                // Unlicensed, the folder is not loaded and its rule shows at the top level; the
                // folder and the rule over the limit stay in the file.
                Assert.Empty(Folder.Instances);
                Assert.Null(loaded.Folder);
                SettingsStore.Save();
                JObject saved = JObject.Parse(File.ReadAllText(SettingsStore.PrimaryFile.FullName));
                Assert.Equal(ids.Select(i => i.ToString()), saved[wa.ResourceKeys.CH()].Children<JProperty>().Select(p => p.Name));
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
            Translation note = Rule(s => s.MIDINumber = 60);
            Assert.True(note.MatchesMidi(Midi(MidiEventType.NoteOn, 60, 1, 5)));
            Assert.False(note.MatchesMidi(Midi(MidiEventType.NoteOn, 61, 100)));
            Assert.False(note.MatchesMidi(Midi(MidiEventType.NoteOff, 60, 0)));
            Assert.False(note.MatchesMidi(Midi(MidiEventType.ControlChange, 60, 100)));

            Translation channel = Rule(s => { s.MIDINumber = 60; s.MIDIChannel = 2; });
            Assert.True(channel.MatchesMidi(Midi(MidiEventType.NoteOn, 60, 100, 2)));
            Assert.False(channel.MatchesMidi(Midi(MidiEventType.NoteOn, 60, 100, 3)));

            Translation range = Rule(s => { s.MIDINumber = 60; s.ExactVelocityMatch = true; s.MIDIValue = 64; s.MIDIValueRangeEnd = 100; });
            Assert.True(range.MatchesMidi(Midi(MidiEventType.NoteOn, 60, 64)));
            Assert.True(range.MatchesMidi(Midi(MidiEventType.NoteOn, 60, 100)));
            Assert.False(range.MatchesMidi(Midi(MidiEventType.NoteOn, 60, 63)));
            Assert.False(range.MatchesMidi(Midi(MidiEventType.NoteOn, 60, 101)));

            Translation program = Rule(s => { s.MIDIType = TranslationMidiEventType.PROGRAMCHANGE; s.MIDINumber = 5; });
            Assert.True(program.MatchesMidi(Midi(MidiEventType.ProgramChange, 5, 0)));
            Assert.False(program.MatchesMidi(Midi(MidiEventType.ProgramChange, 6, 0)));
        }

        [AvaloniaFact]
        public void ControlChangeAndPitchBendMatchTypes()
        {
            Fresh();
            Translation CC(CCValueMatchType type) => Rule(s => { s.MIDIType = TranslationMidiEventType.CONTROLCHANGE; s.MIDINumber = 7; s.MIDIValue = 20; s.MIDIValueRangeEnd = 30; s.CCMatchType = type; });
            Translation exact = CC(CCValueMatchType.EXACT), any = CC(CCValueMatchType.ANY), range = CC(CCValueMatchType.RANGE);
            Assert.True(exact.MatchesMidi(Midi(MidiEventType.ControlChange, 7, 20)));
            Assert.False(exact.MatchesMidi(Midi(MidiEventType.ControlChange, 7, 21)));
            Assert.False(exact.MatchesMidi(Midi(MidiEventType.ControlChange, 8, 20)));
            Assert.True(any.MatchesMidi(Midi(MidiEventType.ControlChange, 7, 99)));
            Assert.True(range.MatchesMidi(Midi(MidiEventType.ControlChange, 7, 25)));
            Assert.False(range.MatchesMidi(Midi(MidiEventType.ControlChange, 7, 31)));

            // Increase and decrease compare with the last value that passed the rule routing.
            Translation up = CC(CCValueMatchType.INCREASE), down = CC(CCValueMatchType.DECREASE);
            MidiDeviceManager.MessageFiltered?.Invoke(Midi(MidiEventType.ControlChange, 7, 40), null);
            Assert.Equal(40, PanelManager.GetCachedValue(7));
            Assert.True(up.MatchesMidi(Midi(MidiEventType.ControlChange, 7, 41)));
            Assert.False(up.MatchesMidi(Midi(MidiEventType.ControlChange, 7, 40)));
            Assert.True(down.MatchesMidi(Midi(MidiEventType.ControlChange, 7, 39)));
            Assert.False(down.MatchesMidi(Midi(MidiEventType.ControlChange, 7, 41)));

            Translation Bend(PitchbendValueMatchType type) => Rule(s => { s.MIDIType = TranslationMidiEventType.PITCHBEND; s.MIDINumber = 8192; s.PitchBendMatchType = type; });
            Translation bend = Bend(PitchbendValueMatchType.EXACT), near = Bend(PitchbendValueMatchType.APPROXIMATE), anyBend = Bend(PitchbendValueMatchType.ANY);
            Assert.True(bend.MatchesMidi(Midi(MidiEventType.PitchBend, 8192, 0)));
            Assert.False(bend.MatchesMidi(Midi(MidiEventType.PitchBend, 8193, 0)));
            Assert.True(near.MatchesMidi(Midi(MidiEventType.PitchBend, 8199, 0)));
            Assert.False(near.MatchesMidi(Midi(MidiEventType.PitchBend, 8200, 0)));
            Assert.True(anyBend.MatchesMidi(Midi(MidiEventType.PitchBend, 100, 0)));
        }

        [AvaloniaFact]
        public void OscRulesMatchAddressAndArguments()
        {
            Fresh();
            Translation rule = Rule(s =>
            {
                s.InputType = TranslationInputType.OSC;
                s.InputOscAddress = "/fader";
                s.InputOscArguments = [0.25, "on", 1];
                s.InputOscArgumentConditions = [OscValueMatchType.RANGE, OscValueMatchType.EXACT, OscValueMatchType.ANY];
                s.InputOscArgumentRangeEnds = new() { [0] = 0.75 };
            });
            LabeledList Osc(string address, params object[] args) => new LabeledList(address, args.ToList());
            Assert.True(rule.MatchesOsc(Osc("/fader", 0.5f, "on", 7)));
            Assert.False(rule.MatchesOsc(Osc("/fader", 0.8f, "on", 7)));
            Assert.False(rule.MatchesOsc(Osc("/fader", 0.5f, "off", 7)));
            Assert.False(rule.MatchesOsc(Osc("/other", 0.5f, "on", 7)));

            Translation up = Rule(s =>
            {
                s.InputType = TranslationInputType.OSC;
                s.InputOscAddress = "/knob";
                s.InputOscArguments = [0];
                s.InputOscArgumentConditions = [OscValueMatchType.INCREASE];
            });
            OscBridge.MessageReceivedC?.Invoke(null, new OscEventArgs { Message = Osc("/knob", 10) });
            Assert.True(up.MatchesOsc(Osc("/knob", 11)));
            Assert.False(up.MatchesOsc(Osc("/knob", 9)));
        }

        [AvaloniaFact]
        public void KeyCombinationsMatchAllTheirKeysAndExactMatchWantsNoOthers()
        {
            Fresh();
            Translation Keys(KeyAction type, bool exact, KeyCode output) => Rule(s =>
            {
                s.InputType = TranslationInputType.KEY;
                s.InputKeys = [KeyCode.VcLeftControl, KeyCode.VcB];
                s.InputKeyType = type;
                s.InputKeysExactMatch = exact;
                s.Keys = [output];
                s.KeyType = KeyAction.DOWN;
            });
            Keys(KeyAction.DOWN, false, KeyCode.VcX);
            Keys(KeyAction.DOWN, true, KeyCode.VcY);
            Keys(KeyAction.UP, false, KeyCode.VcZ);
            Rule(s => { s.InputType = TranslationInputType.KEY; s.InputKeys = [KeyCode.VcF12]; s.Keys = [KeyCode.VcF11]; s.KeyType = KeyAction.DOWN; });

            // B alone, then Shift+Ctrl+B (not exact), then B released while Ctrl is still held.
            Hook("press VcB", "release VcB", "press VcLeftShift", "press VcLeftControl", "press VcB", "release VcLeftShift", "release VcB", "release VcLeftControl", "press VcF12", "release VcF12");
            Assert.True(WaitFor(() => Sent().Contains("VcF11")));
            Assert.Equal("press VcX\npress VcZ\npress VcF11\n", Sent());
            File.WriteAllText(Simulated, "");
            Hook("press VcLeftControl", "press VcB", "release VcLeftControl", "release VcB", "press VcF12", "release VcF12");
            Assert.True(WaitFor(() => Sent().Contains("VcF11")));
            Assert.Equal("press VcX\npress VcY\npress VcZ\npress VcF11\n", Sent());
        }

        [AvaloniaFact]
        public void HoldsEndOnTheMatchingReleaseAfterTheirDurationOrOnTheNextToggle()
        {
            Fresh();
            Translation Hold(TranslationExecutionHoldReleaseMode mode, KeyCode key) => Rule(s =>
            {
                s.MIDINumber = 60;
                s.SilenceMIDI = false;
                s.Keys = [key];
                s.KeyType = KeyAction.HOLD;
                s.ExecutionHoldReleaseMode = mode;
                s.ExecutionHoldDuration = 0.2;
            });
            Translation match = Hold(TranslationExecutionHoldReleaseMode.MATCH, KeyCode.VcM);
            Translation duration = Hold(TranslationExecutionHoldReleaseMode.DURATION, KeyCode.VcD);
            Translation toggle = Hold(TranslationExecutionHoldReleaseMode.TOGGLE, KeyCode.VcT);
            foreach (Translation rule in new[] { match, duration, toggle })
            {
                rule.OnMidiInput(Midi(MidiEventType.NoteOn, 60, 100));
            }
            Assert.True(WaitFor(() => Sent().Contains("release VcD")));
            Assert.Contains("press VcM", Sent());
            Assert.Contains("press VcT", Sent());
            Assert.DoesNotContain("release VcM", Sent());
            Assert.DoesNotContain("release VcT", Sent());

            match.OnMidiInput(Midi(MidiEventType.NoteOff, 60, 0));
            Assert.Contains("release VcM", Sent());
            // The toggle ignores the note-off (no velocity) and ends on its next trigger.
            toggle.OnMidiInput(Midi(MidiEventType.NoteOff, 60, 0));
            Assert.DoesNotContain("release VcT", Sent());
            toggle.OnMidiInput(Midi(MidiEventType.NoteOn, 60, 100));
            Assert.Contains("release VcT", Sent());
        }

        [AvaloniaFact]
        public void CooldownAndProcessConditionsHoldARuleBack()
        {
            Fresh();
            Translation rule = Rule(s => { s.MIDINumber = 60; s.Cooldown = 0.3; s.ExecutionType = TranslationExecutionType.SCROLL; });
            MidiMessage note = Midi(MidiEventType.NoteOn, 60, 100);
            Assert.True(rule.MatchesMidi(note));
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
