/*
 * Jobs C1 to C3 and D1 to D8: the MIDI device session and MIDI thru, the MIDI tab and the monitor,
 * the modifier chain, its page, picker, entries, drag and storage, and the six modifiers; then the
 * rate limit, the order of the message listeners, the chain's order with folders and the
 * unlicensed limits. Messages go in through virtual input ports of the DryWetMidi stand-in and are
 * read back from its output ports, with the main window running the devices and the chain.
 */
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Input.Raw;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Threading;
using App.Model;
using App.Views;
using App.Views2;
using c;
using Newtonsoft.Json.Linq;
using Views;
using wa;
using Xunit;
using MainWindow = App.Views.MainWindow;
using SettingsStore = App.Model.SettingsStore;

namespace CyviTra.Tests
{
    public class MidiTests
    {
        private static readonly string Midi = Path.Combine(TestApp.Root, "midi");
        private static readonly string Simulated = Path.Combine(TestApp.Root, "simulated.txt");
        private static readonly string[] Ports = { "Midi In A.in", "Midi In B.in", "Midi In C.in", "Midi Out A.out", "Midi Out B.out", "Midi In A.out" };

        /// <summary>
        /// The main window on the modifiers page with no rules and no modifiers; inputs In A and In
        /// B (both known, only A selected) and outputs Out A (selected) and Out B. Disposing puts
        /// the settings back and removes the ports and modifiers.
        /// </summary>
        private sealed class Rig : IDisposable
        {
            private readonly List<string> inputs, outputs, known;
            private readonly int max;

            public Rig()
            {
                MainWindow window = MainWindow.Instance ?? new MainWindow();
                window.Width = 1200;
                window.Height = 1000;
                window.ShowAndActivate();
                window.MainTabs.SelectedIndex = (int)MainWindow.TabPage.modifiers;
                foreach (Translation rule in Translation.All.ToList())
                {
                    rule.Unregister();
                }
                ClearModifiers();
                var s = SettingsManager.CurrentSettings;
                (inputs, outputs, known, max) = (s.InputDevices, s.OutputDevices, s.KnownInputDevices, s.MaxMidiEventsPerSecond);
                foreach (string port in Ports.Take(2).Concat(Ports.Skip(3).Take(2)))
                {
                    File.WriteAllText(Path.Combine(Midi, port), "");
                }
                File.WriteAllText(Simulated, "");
                s.KnownInputDevices = known.Union(new[] { "Midi In A", "Midi In B" }).ToList();
                s.InputDevices = new List<string> { "Midi In A" };
                s.OutputDevices = new List<string> { "Midi Out A" };
                s.MaxMidiEventsPerSecond = 1000;
                s.SameDeviceThroughput = false;
                MidiDeviceManager.RefreshDevices();
                Dispatcher.UIThread.RunJobs();
            }

            public void Dispose()
            {
                ClearModifiers();
                foreach (string port in Ports)
                {
                    File.Delete(Path.Combine(Midi, port));
                }
                var s = SettingsManager.CurrentSettings;
                (s.InputDevices, s.OutputDevices, s.KnownInputDevices, s.MaxMidiEventsPerSecond, s.SameDeviceThroughput) = (inputs, outputs, known, max, false);
                MidiDeviceManager.RefreshDevices();
                Dispatcher.UIThread.RunJobs();
            }

            private static void ClearModifiers()
            {
                foreach (Modifier modifier in Modifier.All.ToList())
                {
                    modifier.Remove();
                }
                foreach (ModifierFolder folder in ModifierFolder.All.ToList())
                {
                    folder.RecalculateFramePeriod();
                }
            }
        }

        private static void Send(string input, params string[] lines) => File.AppendAllText(Path.Combine(Midi, input + ".in"), string.Join("\n", lines) + "\n");

        private static string[] Out(string output) => File.ReadAllLines(Path.Combine(Midi, output + ".out"));

        private static bool WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 150 && !done(); i++)
            {
                Dispatcher.UIThread.RunJobs();
                Thread.Sleep(20);
            }
            return done();
        }

        /// <summary>
        /// The lines that reach the output once it holds at least count of them.
        /// </summary>
        private static string[] Received(string output, int count)
        {
            Assert.True(WaitFor(() => Out(output).Length >= count), string.Join("|", Out(output)));
            return Out(output);
        }

        private static void Click(Control control) => control.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        private static T Opened<T>(Action open, Func<T, bool> match = null) where T : Control
        {
            T found = null;
            using (Window.WindowOpenedEvent.AddClassHandler<FloatingWindow>((w, e) => found ??= w.GetLogicalDescendants().OfType<T>().FirstOrDefault(match ?? (x => true))))
            {
                open();
                Dispatcher.UIThread.RunJobs();
            }
            return found;
        }

        private static Button AddButton() => ScriptBrowserView.Instance.GetLogicalDescendants().OfType<Button>().First(b => Equals(b.Content, "Add"));

        /// <summary>
        /// Adds a modifier of the type from the page's picker; null when the picker does not add
        /// one.
        /// </summary>
        private static Modifier Pick(Type type)
        {
            int count = Modifier.All.Count;
            ModifierBrowser browser = Opened<ModifierBrowser>(() => Click(AddButton()));
            string name = ModifierRegistry.ModifierAttributes[type].Name;
            Click(browser.TileList.Children.OfType<ModifierTile>().Single(t => t.TitleText.Text == name).GetLogicalDescendants().OfType<Button>().Single());
            Dispatcher.UIThread.RunJobs();
            return Modifier.All.Count > count ? Modifier.All.Last() : null;
        }

        private static T Pick<T>() where T : Modifier => (T)Pick(typeof(T));

        private static T View<T>(Modifier modifier) where T : Control => modifier.GetUiBinding().ContentGrid.Children.OfType<T>().Single();

        /// <summary>
        /// Lays out and renders the main window, so the pointer finds what it shows.
        /// </summary>
        private static MainWindow Settled()
        {
            MainWindow.Instance.UpdateLayout();
            AvaloniaHeadlessPlatform.ForceRenderTimerTick();
            Dispatcher.UIThread.RunJobs();
            return MainWindow.Instance;
        }

        private static Point Centre(Control control) => control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), MainWindow.Instance)!.Value;

        [AvaloniaFact]
        public void SelectedInputReachesSelectedOutputOnly()
        {
            using Rig rig = new Rig();
            Send("Midi In B", "90 3D 64");
            Send("Midi In A", "90 3C 64", "B0 01 40");
            Assert.Equal(new[] { "90 3C 64", "B0 01 40" }, Received("Midi Out A", 2));
            Assert.Empty(Out("Midi Out B"));
        }

        [AvaloniaFact]
        public void RefreshOpensANewInputSelectedButNotAKnownOneLeftOut()
        {
            using Rig rig = new Rig();
            File.WriteAllText(Path.Combine(Midi, "Midi In C.in"), "");
            MidiDeviceManager.RefreshDevices();
            Assert.Contains("Midi In C", SettingsManager.CurrentSettings.InputDevices);
            Assert.DoesNotContain("Midi In B", SettingsManager.CurrentSettings.InputDevices);
            Send("Midi In C", "C0 05");
            Assert.Equal(new[] { "C0 05" }, Received("Midi Out A", 1));
        }

        [AvaloniaFact]
        public void MidiTabChoosesDevicesLimitAndSameDeviceThroughput()
        {
            using Rig rig = new Rig();
            MidiSettingsView tab = MidiSettingsView.Instance;
            Assert.Contains("Midi In B", tab.InputDeviceList.deviceList.CheckBoxes.Keys);
            tab.InputDeviceList.deviceList.CheckBoxes["Midi In B"].IsChecked = true;
            tab.OutputDeviceList.deviceList.CheckBoxes["Midi Out B"].IsChecked = true;
            Assert.Contains("Midi In B", SettingsManager.CurrentSettings.InputDevices);
            Send("Midi In B", "90 3D 64");
            Assert.Equal(new[] { "90 3D 64" }, Received("Midi Out A", 1));
            Assert.Equal(new[] { "90 3D 64" }, Received("Midi Out B", 1));

            tab.MaxEventsSlider.SetValue(7);
            Assert.Equal(7, SettingsManager.CurrentSettings.MaxMidiEventsPerSecond);

            // An output named as the input gets the input's messages only with same-device
            // throughput on.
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
            List<string> seen = new();
            EventHandler received = (s, e) => seen.Add("received"), inspected = (s, e) => seen.Add("inspected"),
                observed = (s, e) => seen.Add("observed"), dispatched = (s, e) => seen.Add("dispatched");
            EventHandler filtered = (s, e) =>
            {
                seen.Add("filtered");
                ((MidiMessage)s).IsHandled |= ((MidiMessage)s).Data1 == 2;
            };
            MidiDeviceManager.MessageReceived += received;
            MidiDeviceManager.MessageInspected += inspected;
            MidiDeviceManager.MessageFiltered += filtered;
            MidiDeviceManager.MessageObserved += observed;
            MidiDeviceManager.MessageDispatched += dispatched;
            try
            {
                Send("Midi In A", "B0 02 40", "B0 01 40");
                Assert.Equal(new[] { "B0 01 40" }, Received("Midi Out A", 1));
                Assert.True(WaitFor(() => seen.Count == 10));
                string[] order = { "received", "inspected", "filtered", "observed", "dispatched" };
                Assert.Equal(order.Concat(order), seen);
            }
            finally
            {
                MidiDeviceManager.MessageReceived -= received;
                MidiDeviceManager.MessageInspected -= inspected;
                MidiDeviceManager.MessageFiltered -= filtered;
                MidiDeviceManager.MessageObserved -= observed;
                MidiDeviceManager.MessageDispatched -= dispatched;
            }
        }

        [AvaloniaFact]
        public void DraggingAModifierChangesTheOrderTheChainAppliesThem()
        {
            using Rig rig = new Rig();
            CcSwapSettingsHost first = Pick<CcSwapSettingsHost>(), second = Pick<CcSwapSettingsHost>();
            View<CcSwapView>(first).InputCcNumberBox.SetValue(1);
            View<CcSwapView>(first).OutputCcNumberBox.SetValue(7);
            View<CcSwapView>(second).InputCcNumberBox.SetValue(7);
            View<CcSwapView>(second).OutputCcNumberBox.SetValue(10);
            Send("Midi In A", "B0 01 40");
            Assert.Equal("B0 0A 40", Received("Midi Out A", 1)[0]);

            // Take the second by its swatch and drop it on the zone above the first.
            MainWindow window = Settled();
            window.MouseDown(Centre(second.GetUiBinding().ColorSwatch), Avalonia.Input.MouseButton.Left);
            window.MouseUp(Centre(second.GetUiBinding().ColorSwatch), Avalonia.Input.MouseButton.Left);
            Assert.Same(second, DragContext.Gw);
            var panels = ScriptBrowserView.Instance.ItemsPanel.Children;
            Point zone = Centre(panels[panels.IndexOf(first.GetUiBinding()) - 1]);
            window.DragDrop(zone, RawDragEventType.DragEnter, new DataTransfer(), DragDropEffects.Link);
            window.DragDrop(zone, RawDragEventType.Drop, new DataTransfer(), DragDropEffects.Link);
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
            Assert.Equal(new Control[] { transpose.GetUiBinding(), swap.GetUiBinding() }, ScriptBrowserView.Instance.ItemsPanel.Children.OfType<ModifierEntryView>());
            Assert.IsType<DragDropPanel>(ScriptBrowserView.Instance.ItemsPanel.Children.Last());

            ModifierEntryView entry = transpose.GetUiBinding();
            Click(entry.ExpandButton);
            Assert.False(transpose.Settings().IsExpanded);
            Assert.False(entry.ContentGrid.IsVisible);
            Click(entry.ActiveCheckBox);
            Assert.False(transpose.Settings().IsActive);
            View<TransposeView>(transpose).OffsetBox.SetValue(5);
            ColorPickerDialog dialog = Opened<ColorPickerDialog>(() =>
            {
                Settled().MouseDown(Centre(entry.TitleText), Avalonia.Input.MouseButton.Left);
                MainWindow.Instance.MouseUp(Centre(entry.TitleText), Avalonia.Input.MouseButton.Left);
            });
            dialog.HexInput.Text = "Up";
            dialog.SetColor(Colors.Red);
            dialog.Picker.Close();
            Assert.Equal("Up", entry.TitleText.Text);

            // Stored and loaded again as at a restart.
            SettingsStore.Save();
            JObject saved = JObject.Parse(File.ReadAllText(SettingsStore.SettingsFile.FullName));
            Modifier.All.Clear();
            ModifierRegistry.InvalidateModifierCache();
            SettingsStore.ParseSettings(saved);
            var loaded = ModifierRegistry.GetSortedModifiers();
            ControlChangeSwapModifier again = Assert.IsType<ControlChangeSwapModifier>(loaded[0]);
            Assert.IsType<CcSwapSettingsHost>(loaded[1]);
            Assert.Equal(("Up", (Color?)Colors.Red, 5, false, false), (again.Settings().Name, again.Settings().AccentColor, again.a().Offset, again.Settings().IsActive, again.Settings().IsExpanded));

            // Delete, confirmed in the message box.
            Click(Opened<Button>(() => Click(loaded[1].GetUiBinding().DeleteButton), b => Equals(b.Content, CyviTra.UI.Generic.MessageBoxResult.Yes)));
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
            CcSwapSettingsHost swap = Pick<CcSwapSettingsHost>();
            View<CcSwapView>(swap).InputCcNumberBox.SetValue(1);
            View<CcSwapView>(swap).OutputCcNumberBox.SetValue(7);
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
            DeviceRoutingView view = View<DeviceRoutingView>(Pick<DeviceRoutingHost>());
            view.OutputDeviceList.deviceList.CheckBoxes["Midi Out B"].IsChecked = true;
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
            MainWindow window = Settled();
            Point from = view.PlotCanvas.TranslatePoint(new Point(1, 150), window)!.Value;
            window.MouseDown(from, Avalonia.Input.MouseButton.Left);
            for (int x = 1; x <= 507; x += 2)
            {
                window.MouseMove(from + new Point(x, 0), RawInputModifiers.LeftMouseButton);
            }
            window.MouseUp(from + new Point(507, 0), Avalonia.Input.MouseButton.Left);
            int drawn = view.YToValue(150);
            Assert.Equal(drawn, curve.Settings.Curve[100]);
            Send("Midi In A", "90 3C 64", "90 3C 01");
            Assert.Equal(new[] { "90 3C " + drawn.ToString("X2"), "90 3C " + drawn.ToString("X2") }, Received("Midi Out A", 2));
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
            Send("Midi In A", "B0 01 40");
            Assert.Equal("B0 07 40", Received("Midi Out A", 1)[0]);

            ModifierRegistry.SetPanelIndex(folder, ModifierRegistry.GetPanelIndex(outside) + 2);
            Assert.Equal(new Modifier[] { outside, inside }, ModifierRegistry.GetSortedModifiers());
            Send("Midi In A", "B0 01 40");
            Assert.Equal("B0 0A 40", Received("Midi Out A", 2)[1]);

            folder.Settings.IsActive = false;
            Assert.False(inside.IsEffectivelyActive());
            Send("Midi In A", "B0 01 40");
            Assert.Equal("B0 07 40", Received("Midi Out A", 3)[2]);
        }

        [AvaloniaFact]
        public void UnlicensedLimitsHold()
        {
            using Rig rig = new Rig();
            Assert.False(LicenseManager.IsLicensed());
            JObject modifiers = new JObject();
            for (int i = 0; i < 12; i++)
            {
                string type = i < 2 ? "MidiKeyboardModifierSettings" : "TransposeModifierSettings";
                modifiers.Add((201 + i).ToString(), new JObject { ["type_identifier"] = type, ["panel_index"] = i });
            }
            JObject file = new JObject { [ResourceKeys.Sa()] = modifiers, [ResourceKeys.Cg()] = new JObject { ["9"] = new JObject { ["name"] = "F" } } };
            try
            {
                // Ten entries load at most, one keyboard among them, and no folder; the rest is
                // kept and written back.
                SettingsStore.ParseSettings(file);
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
                foreach (string leftovers in new[] { "LeftoverModifiers", "LeftoverFolders" })
                {
                    typeof(SettingsStore).GetField(leftovers, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new List<JProperty>());
                }
            }
        }
    }
}
