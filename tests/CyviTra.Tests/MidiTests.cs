/*
 * Jobs C1 to C3 and D1 to D8: the MIDI device session and MIDI thru, the MIDI tab, the monitor, the
 * modifier chain with its page, picker, entries, drag and storage, and the six modifiers; then the
 * rate limit, the order of the message listeners, folders in the chain and the unlicensed limits.
 * Messages go into virtual inputs of the DryWetMidi stand-in and are read back from its outputs,
 * with the main window running the devices and the chain.
 */
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Threading;
using App.Model;
using App.Views;
using App.Views2;
using c;
using Melanchall.DryWetMidi.Core;
using Newtonsoft.Json.Linq;
using Views;
using wa;
using Xunit;
using MainWindow = App.Views.MainWindow;
using static CyviTra.Tests.ViewActions;
using SettingsStore = App.Model.SettingsStore;

namespace CyviTra.Tests
{
    public class MidiTests
    {
        private static readonly string Midi = Path.Combine(TestApp.Root, "midi");
        private static readonly string Simulated = Path.Combine(TestApp.Root, "simulated.txt");
        private static readonly string[] Ports = { "Midi In A.in", "Midi In B.in", "Midi Out A.out", "Midi Out B.out", "Midi In C.in", "Midi In A.out" };
        private static readonly Avalonia.Input.Pointer Cursor = new(Avalonia.Input.Pointer.GetNextFreeId(), PointerType.Mouse, true);

        /// <summary>
        /// The main window on the modifiers page, no rules, no modifiers; inputs In A (selected) and
        /// In B (known, left out), outputs Out A (selected) and Out B. Dispose puts all back.
        /// </summary>
        private sealed class Rig : IDisposable
        {
            private readonly List<string> inputs, outputs, known;
            private readonly int max;

            public Rig()
            {
                MainWindow window = MainWindow.Instance ?? new MainWindow();
                window.ShowAndActivate();
                window.MainTabs.SelectedIndex = (int)MainWindow.TabPage.modifiers;
                Translation.All.ToList().ForEach(rule => rule.Unregister());
                Clear();
                var s = SettingsManager.CurrentSettings;
                (inputs, outputs, known, max) = (s.InputDevices, s.OutputDevices, s.KnownInputDevices, s.MaxMidiEventsPerSecond);
                Ports.Take(4).ToList().ForEach(port => File.WriteAllText(Path.Combine(Midi, port), ""));
                File.WriteAllText(Simulated, "");
                (s.InputDevices, s.OutputDevices, s.KnownInputDevices, s.MaxMidiEventsPerSecond) = (["Midi In A"], ["Midi Out A"], known.Union(["Midi In A", "Midi In B"]).ToList(), 1000);
                MidiDeviceManager.RefreshDevices();
                Dispatcher.UIThread.RunJobs();
            }

            public void Dispose()
            {
                Clear();
                Ports.ToList().ForEach(port => File.Delete(Path.Combine(Midi, port)));
                var s = SettingsManager.CurrentSettings;
                (s.InputDevices, s.OutputDevices, s.KnownInputDevices, s.MaxMidiEventsPerSecond, s.SameDeviceThroughput) = (inputs, outputs, known, max, false);
                MidiDeviceManager.RefreshDevices();
                Dispatcher.UIThread.RunJobs();
                // The recorder holds the notes played here until they are released.
                for (int note = 0; note < 128; note++)
                {
                    Recorder.OnMidiEvent(new MidiMessage(MidiHelper.CreateEvent(MidiEventType.NoteOff, note, 0, 0), null), null);
                }
                Recorder.ResetSession();
            }

            private static void Clear()
            {
                Modifier.All.ToList().ForEach(modifier => modifier.Remove());
                ModifierFolder.All.ToList().ForEach(folder => folder.Remove());
            }
        }

        private static void Send(string input, params string[] lines) => File.AppendAllText(Path.Combine(Midi, input + ".in"), string.Join("\n", lines) + "\n");

        private static string[] Out(string output) => File.ReadAllLines(Path.Combine(Midi, output + ".out"));

        // What reached the output, once it holds at least count lines.
        private static string[] Received(string output, int count)
        {
            Assert.True(WaitFor(() => Out(output).Length >= count), string.Join("|", Out(output)));
            return Out(output);
        }

        private static Button AddButton() => ScriptBrowserView.Instance.GetLogicalDescendants().OfType<Button>().First(b => Equals(b.Content, "Add"));

        // A modifier of the type added from the page's picker; null when none is added.
        private static Modifier Pick(Type type)
        {
            int count = Modifier.All.Count;
            ModifierBrowser browser = Opened<ModifierBrowser>(() => Click(AddButton()));
            ModifierTile tile = browser.TileList.Children.OfType<ModifierTile>().Single(t => t.TitleText.Text == ModifierRegistry.ModifierAttributes[type].Name);
            Click(tile.GetLogicalDescendants().OfType<Button>().Single());
            return Modifier.All.Count > count ? Modifier.All.Last() : null;
        }

        private static T Pick<T>() where T : Modifier => (T)Pick(typeof(T));

        private static T View<T>(Modifier modifier) where T : Control => modifier.GetUiBinding().ContentGrid.Children.OfType<T>().Single();

        /// <summary>
        /// The left button pressed, held while moving (Other) or released at a point of the
        /// control, raised on the control: a headless window made in an earlier test no longer
        /// finds new controls under the pointer.
        /// </summary>
        private static void Mouse(Control control, PointerUpdateKind kind, Point? at = null)
        {
            MainWindow window = MainWindow.Instance;
            window.UpdateLayout();
            Point point = control.TranslatePoint(at ?? new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window)!.Value;
            var props = new PointerPointProperties(kind == PointerUpdateKind.LeftButtonReleased ? RawInputModifiers.None : RawInputModifiers.LeftMouseButton, kind);
            control.RaiseEvent(kind switch
            {
                PointerUpdateKind.LeftButtonPressed => new PointerPressedEventArgs(control, Cursor, window, point, 0, props, KeyModifiers.None),
                PointerUpdateKind.LeftButtonReleased => new PointerReleasedEventArgs(control, Cursor, window, point, 0, props, KeyModifiers.None, Avalonia.Input.MouseButton.Left),
                _ => new PointerEventArgs(InputElement.PointerMovedEvent, control, Cursor, window, point, 0, props, KeyModifiers.None)
            });
        }

        [AvaloniaFact]
        public void SelectedInputsReachSelectedOutputsAndRefreshSelectsOnlyNewInputs()
        {
            using Rig rig = new Rig();
            Send("Midi In B", "90 3D 64");
            Send("Midi In A", "90 3C 64", "B0 01 40");
            Assert.Equal(new[] { "90 3C 64", "B0 01 40" }, Received("Midi Out A", 2));
            Assert.Empty(Out("Midi Out B"));

            File.WriteAllText(Path.Combine(Midi, "Midi In C.in"), "");
            MidiDeviceManager.RefreshDevices();
            Assert.Contains("Midi In C", SettingsManager.CurrentSettings.InputDevices);
            Assert.DoesNotContain("Midi In B", SettingsManager.CurrentSettings.InputDevices);
            Send("Midi In C", "C0 05");
            Assert.Equal("C0 05", Received("Midi Out A", 3)[2]);
        }

        [AvaloniaFact]
        public void MidiTabChoosesDevicesLimitThroughputAndBanner()
        {
            using Rig rig = new Rig();
            MidiSettingsView tab = MidiSettingsView.Instance;
            tab.InputDeviceList.deviceList.CheckBoxes["Midi In B"].IsChecked = true;
            tab.OutputDeviceList.deviceList.CheckBoxes["Midi Out B"].IsChecked = true;
            Send("Midi In B", "90 3D 64");
            Assert.Equal(new[] { "90 3D 64" }, Received("Midi Out A", 1));
            Assert.Equal(new[] { "90 3D 64" }, Received("Midi Out B", 1));
            tab.MaxEventsSlider.SetValue(7);
            Assert.Equal(7, SettingsManager.CurrentSettings.MaxMidiEventsPerSecond);

            // An output named as the input gets its messages only with same-device throughput on.
            File.WriteAllText(Path.Combine(Midi, "Midi In A.out"), "");
            MidiDeviceManager.RefreshDevices();
            Dispatcher.UIThread.RunJobs();
            tab.OutputDeviceList.deviceList.CheckBoxes["Midi In A"].IsChecked = true;
            Send("Midi In A", "B0 01 01");
            Received("Midi Out A", 2);
            tab.SameDeviceThroughputCheckBox.IsChecked = true;
            Click(tab.SameDeviceThroughputCheckBox);
            Send("Midi In A", "B0 01 02");
            Assert.Equal(new[] { "B0 01 02" }, Received("Midi In A", 1));

            // The troubleshooter banner names the problem, unless switched off.
            SettingsManager.CurrentSettings.InputDevices = new List<string>();
            var notices = MainWindow.Instance.NoticePanel.Children;
            notices.RemoveAll(notices.OfType<TroubleShooterNotice>().ToList());
            tab.ShowTroubleShooterBannerCheckBox.IsChecked = false;
            Click(tab.ShowTroubleShooterBannerCheckBox);
            MidiHelper.ShowTroubleshooter();
            Assert.Empty(notices.OfType<TroubleShooterNotice>());
            tab.ShowTroubleShooterBannerCheckBox.IsChecked = true;
            Click(tab.ShowTroubleShooterBannerCheckBox);
            MidiHelper.ShowTroubleshooter();
            TroubleShooterNotice notice = Assert.Single(notices.OfType<TroubleShooterNotice>());
            Assert.Equal(TroubleShooterNotice.MidiTroubleShooterIssue.NoDeviceSelected, notice.Issue);
            notices.Remove(notice);
        }

        [AvaloniaFact]
        public void MonitorShowsEachMessageAsAColouredLine()
        {
            using Rig rig = new Rig();
            LogView log = Opened<LogView>(() => Click(MidiSettingsView.Instance.GetLogicalDescendants().OfType<Button>().First(b => Equals(b.Content, "MonitorMidi"))));
            try
            {
                Send("Midi In A", "90 3C 64");
                Assert.True(WaitFor(() => log.Editor.Text.Contains("NoteOn")), log.Editor.Text);
                Assert.Contains("Midi In A", log.Editor.Text);
                log.Window.UpdateLayout();
                var line = log.Editor.TextArea.TextView.GetOrConstructVisualLine(log.Editor.Document.GetLineByNumber(1));
                List<Color?> colours = line.Elements.Select(e => (e.TextRunProperties.ForegroundBrush as ISolidColorBrush)?.Color).ToList();
                Assert.Equal(Colors.Gray, colours[0]);
                Assert.True(colours.Distinct().Count() > 1);
            }
            finally
            {
                log.CloseWindow();
            }
        }

        [AvaloniaFact]
        public void RateLimitDropsTheExcessOfABurstUntilTheNextSecond()
        {
            using Rig rig = new Rig();
            SettingsManager.CurrentSettings.MaxMidiEventsPerSecond = 3;
            while (DateTime.Now.Millisecond > 300)
            {
                Thread.Sleep(10);
            }
            long second = DateTime.Now.Ticks / TimeSpan.TicksPerSecond;
            Send("Midi In A", Enumerable.Repeat("90 3C 64", 10).ToArray());
            Received("Midi Out A", 3);
            Thread.Sleep(200);
            Assert.Equal(3, Out("Midi Out A").Length);
            while (DateTime.Now.Ticks / TimeSpan.TicksPerSecond == second)
            {
                Thread.Sleep(10);
            }
            Send("Midi In A", "80 3C 00");
            Assert.Equal("80 3C 00", Received("Midi Out A", 4)[3]);
        }

        [AvaloniaFact]
        public void ListenersRunInOrderAndAHandledMessageIsNotSent()
        {
            using Rig rig = new Rig();
            string[] order = { "MessageReceived", "MessageInspected", "MessageFiltered", "MessageObserved", "MessageDispatched" };
            List<string> seen = new();
            var listeners = order.Select(name => (field: typeof(MidiDeviceManager).GetField(name), handler: (EventHandler)((s, e) =>
            {
                seen.Add(name);
                ((MidiMessage)s).IsHandled |= name == "MessageFiltered" && ((MidiMessage)s).Data1 == 2;
            }))).ToList();
            listeners.ForEach(l => l.field.SetValue(null, Delegate.Combine((Delegate)l.field.GetValue(null), l.handler)));
            try
            {
                Send("Midi In A", "B0 02 40", "B0 01 40");
                Assert.Equal(new[] { "B0 01 40" }, Received("Midi Out A", 1));
                Assert.True(WaitFor(() => seen.Count == 10));
                Assert.Equal(order.Concat(order), seen);

                // A listener that writes a pitch bend's value back keeps the bend as it was.
                MidiMessage bend = new MidiMessage(MidiHelper.CreateEvent(MidiEventType.PitchBend, 8192, 8192, 0), null);
                bend.SetData2(bend.Data2);
                Assert.Equal(8192, ((PitchBendEvent)bend.Event).PitchValue);
            }
            finally
            {
                listeners.ForEach(l => l.field.SetValue(null, Delegate.Remove((Delegate)l.field.GetValue(null), l.handler)));
            }
        }

        [AvaloniaFact]
        public void DraggingAModifierChangesTheOrderTheChainAppliesThem()
        {
            using Rig rig = new Rig();
            CcSwapSettingsHost first = Pick<CcSwapSettingsHost>(), second = Pick<CcSwapSettingsHost>();
            (first.B().InputCCNumber, first.B().OutputCCNumber, second.B().InputCCNumber, second.B().OutputCCNumber) = (1, 7, 7, 10);
            Send("Midi In A", "B0 01 40");
            Assert.Equal("B0 0A 40", Received("Midi Out A", 1)[0]);

            // The second taken by its swatch and dropped on the zone above the first.
            Mouse(second.GetUiBinding().ColorSwatch, PointerUpdateKind.LeftButtonPressed);
            var rows = ScriptBrowserView.Instance.ItemsPanel.Children;
            Control above = rows[rows.IndexOf(first.GetUiBinding()) - 1];
            above.RaiseEvent(new DragEventArgs(DragDrop.DropEvent, new DataTransfer(), above, default, KeyModifiers.None));
            Assert.Equal(new Modifier[] { second, first }, ModifierRegistry.GetSortedModifiers());
            Send("Midi In A", "B0 01 40");
            Assert.Equal("B0 07 40", Received("Midi Out A", 2)[1]);
        }

        [AvaloniaFact]
        public void PageAddsEntriesThatCollapseRenameColourDeleteAndAreStored()
        {
            using Rig rig = new Rig();
            ControlChangeSwapModifier transpose = Pick<ControlChangeSwapModifier>();
            CcSwapSettingsHost swap = Pick<CcSwapSettingsHost>();
            ModifierEntryView entry = transpose.GetUiBinding();
            Assert.Equal(new[] { entry, swap.GetUiBinding() }, ScriptBrowserView.Instance.ItemsPanel.Children.OfType<ModifierEntryView>());
            Click(entry.ExpandButton);
            Assert.False(entry.ContentGrid.IsVisible);
            Click(entry.ActiveCheckBox);
            View<TransposeView>(transpose).OffsetBox.SetValue(5);
            ColorPickerDialog dialog = Opened<ColorPickerDialog>(() =>
            {
                Mouse(entry.TitleText, PointerUpdateKind.LeftButtonPressed);
                Mouse(entry.TitleText, PointerUpdateKind.LeftButtonReleased);
            });
            dialog.HexInput.Text = "Up";
            dialog.SetColor(Colors.Red);
            Dispatcher.UIThread.RunJobs();
            dialog.Picker.Close();
            Assert.Equal("Up", entry.TitleText.Text);

            // Saved, and loaded again as at the next start.
            SettingsStore.Save();
            Modifier.All.Clear();
            SettingsStore.ParseSettings(JObject.Parse(File.ReadAllText(SettingsStore.SettingsFile.FullName)));
            var loaded = ModifierRegistry.GetSortedModifiers();
            var again = Assert.IsType<ControlChangeSwapModifier>(loaded[0]);
            Assert.IsType<CcSwapSettingsHost>(loaded[1]);
            Assert.Equal(("Up", (Color?)Colors.Red, 5, false, false), (again.Settings().Name, again.Settings().AccentColor, again.a().Offset, again.Settings().IsActive, again.Settings().IsExpanded));

            MessageBoxWindow box = Opened<MessageBoxWindow>(() => Click(loaded[1].GetUiBinding().DeleteButton));
            Assert.Equal(Constants.DeleteModifierConfirmation, box.messageText.Text);
            Click(box.buttonPanel.Children.OfType<Button>().First(b => Equals(b.Content, CyviTra.UI.Generic.MessageBoxResult.Yes)));
            Assert.Equal(new[] { again }, Modifier.All);
        }

        [AvaloniaFact]
        public void TransposeShiftsNotesAndLetsThemPassWhenInactive()
        {
            using Rig rig = new Rig();
            ControlChangeSwapModifier transpose = Pick<ControlChangeSwapModifier>();
            Click(View<TransposeView>(transpose).GetLogicalDescendants().OfType<Button>().Single(b => Equals(b.Content, "+12")));
            Send("Midi In A", "90 3C 64");
            Assert.Equal("90 48 64", Received("Midi Out A", 1)[0]);
            Click(transpose.GetUiBinding().ActiveCheckBox);
            Send("Midi In A", "90 3C 64");
            Assert.Equal("90 3C 64", Received("Midi Out A", 2)[1]);
        }

        [AvaloniaFact]
        public void CcSwapTurnsOneControllerIntoAnother()
        {
            using Rig rig = new Rig();
            CcSwapView view = View<CcSwapView>(Pick<CcSwapSettingsHost>());
            view.InputCcNumberBox.SetValue(1);
            view.OutputCcNumberBox.SetValue(7);
            Send("Midi In A", "B0 01 40", "B0 02 40");
            Assert.Equal(new[] { "B0 07 40", "B0 02 40" }, Received("Midi Out A", 2));
        }

        [AvaloniaFact]
        public void ChannelSplitterCopiesToTheTickedChannelsOnly()
        {
            using Rig rig = new Rig();
            ChannelSplitterView view = View<ChannelSplitterView>(Pick<ChannelSplitterHost>());
            foreach (CheckBox box in new[] { view.OutputChannel3CheckBox, view.OutputChannel5CheckBox })
            {
                box.IsChecked = true;
                Click(box);
            }
            Send("Midi In A", "90 3C 64");
            Assert.Equal(new[] { "92 3C 64", "94 3C 64" }, Received("Midi Out A", 2));
        }

        [AvaloniaFact]
        public void DeviceRoutingSendsToTheChosenOutputOnly()
        {
            using Rig rig = new Rig();
            SettingsManager.CurrentSettings.OutputDevices.Add("Midi Out B");
            MidiDeviceManager.RefreshDevices();
            View<DeviceRoutingView>(Pick<DeviceRoutingHost>()).OutputDeviceList.deviceList.CheckBoxes["Midi Out B"].IsChecked = true;
            Send("Midi In A", "90 3C 64", "B0 01 40");
            Assert.Equal(new[] { "90 3C 64", "B0 01 40" }, Received("Midi Out B", 2));
            Assert.Empty(Out("Midi Out A"));
        }

        [AvaloniaFact]
        public void VelocityCurveGivesTheVelocitiesAsDrawn()
        {
            using Rig rig = new Rig();
            CurveModifier curve = Pick<CurveModifier>();
            CurveEditorView view = View<CurveEditorView>(curve);
            // A flat line drawn across the whole plot.
            Mouse(view.PlotCanvas, PointerUpdateKind.LeftButtonPressed, new Point(1, 150));
            for (int x = 1; x <= 508; x += 2)
            {
                Mouse(view.PlotCanvas, PointerUpdateKind.Other, new Point(x, 150));
            }
            Mouse(view.PlotCanvas, PointerUpdateKind.LeftButtonReleased, new Point(508, 150));
            string drawn = view.YToValue(150).ToString("X2");
            Assert.Equal(view.YToValue(150), curve.Settings.Curve[100]);
            // A later left-drag elsewhere in the page leaves the curve as it is.
            Mouse(ScriptBrowserView.Instance, PointerUpdateKind.Other, new Point(1, 1));
            Assert.Equal(view.YToValue(150), curve.Settings.Curve[1]);
            Assert.Equal(view.YToValue(150), curve.Settings.Curve[127]);
            Send("Midi In A", "90 3C 64", "90 3C 01");
            Assert.Equal(new[] { "90 3C " + drawn, "90 3C " + drawn }, Received("Midi Out A", 2));
        }

        [AvaloniaFact]
        public void MidiKeyboardPlaysTheKeyAndSilencesTheNote()
        {
            using Rig rig = new Rig();
            Pick<KeyboardViewModel>();
            Send("Midi In A", "90 3C 64", "80 3C 00", "B0 01 40");
            Assert.True(WaitFor(() => File.ReadAllText(Simulated).Contains("release VcA")), File.ReadAllText(Simulated));
            Assert.StartsWith("press VcA\n", File.ReadAllText(Simulated));
            Assert.Equal(new[] { "B0 01 40" }, Received("Midi Out A", 1));
        }

        [AvaloniaFact]
        public void FolderPositionAndStateDecideTheChain()
        {
            using Rig rig = new Rig();
            CcSwapSettingsHost outside = Pick<CcSwapSettingsHost>(), inside = Pick<CcSwapSettingsHost>();
            (outside.B().InputCCNumber, outside.B().OutputCCNumber, inside.B().InputCCNumber, inside.B().OutputCCNumber) = (1, 7, 7, 10);
            Click(ScriptBrowserView.Instance.RunButton);
            ModifierFolder folder = Assert.Single(ModifierFolder.All);
            ModifierRegistry.MoveToFolder(inside, folder);
            ModifierRegistry.SetPanelIndex(folder, ModifierRegistry.GetPanelIndex(outside));
            Assert.Equal(new Modifier[] { inside, outside }, ModifierRegistry.GetSortedModifiers());
            ModifierRegistry.SetPanelIndex(folder, ModifierRegistry.GetPanelIndex(outside) + 2);
            Assert.Equal(new Modifier[] { outside, inside }, ModifierRegistry.GetSortedModifiers());
            Send("Midi In A", "B0 01 40");
            Assert.Equal("B0 0A 40", Received("Midi Out A", 1)[0]);
            folder.Settings.IsActive = false;
            Send("Midi In A", "B0 01 40");
            Assert.Equal("B0 07 40", Received("Midi Out A", 2)[1]);
        }

        [AvaloniaFact]
        public void UnlicensedLimitsHold()
        {
            using Rig rig = new Rig();
            Assert.False(LicenseManager.IsLicensed());
            JObject modifiers = new JObject();
            for (int i = 0; i < 12; i++)
            {
                modifiers.Add((201 + i).ToString(), new JObject { ["type_identifier"] = i < 2 ? "MidiKeyboardModifierSettings" : "TransposeModifierSettings" });
            }
            try
            {
                // Ten entries at most load, one keyboard among them, and no folder; the rest is
                // kept and written back.
                SettingsStore.ParseSettings(new JObject { [ResourceKeys.Sa()] = modifiers, [ResourceKeys.Cg()] = new JObject { ["9"] = new JObject() } });
                Assert.Equal(9, Modifier.All.Count);
                Assert.Single(Modifier.All.OfType<KeyboardViewModel>());
                Assert.Empty(ModifierFolder.All);
                SettingsStore.Save();
                JObject saved = JObject.Parse(File.ReadAllText(SettingsStore.SettingsFile.FullName));
                Assert.Equal(12, ((JObject)saved[ResourceKeys.Sa()]).Count);
                Assert.NotNull(saved[ResourceKeys.Cg()]["9"]);

                // The picker refuses a second keyboard, and the page an eleventh modifier.
                Opened<HostView>(() => Assert.Null(Pick(typeof(KeyboardViewModel)))).Popup.Close();
                Assert.NotNull(Pick<CcSwapSettingsHost>());
                Opened<HostView>(() => Click(AddButton())).Popup.Close();
                Assert.Equal(10, Modifier.All.Count);
            }
            finally
            {
                // The held-back entries are dropped again, as a new start of the program would.
                foreach (string leftovers in new[] { "LeftoverModifiers", "LeftoverFolders" })
                {
                    typeof(SettingsStore).GetField(leftovers, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new List<JProperty>());
                }
            }
        }
    }
}
