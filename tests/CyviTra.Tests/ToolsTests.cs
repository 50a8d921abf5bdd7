/*
 * Jobs H1 to H7, A4 and A5: the general tab (options, about, what's new, debug log, inspector and
 * its hotkey), the support tab, the tray menu, the error log, the first-use tutorial, a start
 * argument and the floating dialogs; then the rules they rest on (tutorial steps, log filter,
 * dialog results, closing from the title bar). Shared settings, translations and windows are put back.
 */
using A;
using App.Model;
using App.Views;
using App.Views2;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Threading;
using CyviTra.UI.Generic;
using Newtonsoft.Json.Linq;
using SharpHook.Data;
using Views;
using Xunit;
using MainWindow = App.Views.MainWindow;
using SettingsStore = App.Views.SettingsStore;

namespace CyviTra.Tests
{
    public class ToolsTests
    {
        private static UserSettingsProperties S => SettingsManager.CurrentSettings;

        private static SettingsView Shown()
        {
            (MainWindow.Instance ?? new MainWindow()).ShowAndActivate();
            Pump();
            return SettingsView.Instance;
        }

        private static void Pump() => Dispatcher.UIThread.RunJobs();

        private static T In<T>(Control control) => control.GetLogicalDescendants().OfType<T>().Single();

        private static void Click(Control control) => control.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        private static void Click(Control parent, object content) =>
            Click(parent.GetLogicalDescendants().OfType<Button>().First(b => Equals(b.Content, content)));

        private static void Tick(CheckBox box)
        {
            box.IsChecked = !box.IsChecked;
            Click(box);
        }

        private static void Press(Window window, Key key) =>
            window.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = key });

        // Runs act and returns the first floating window it opens.
        private static FloatingWindow Opening(Action act)
        {
            FloatingWindow opened = null;
            using (Window.WindowOpenedEvent.AddClassHandler<FloatingWindow>((w, e) => opened ??= w))
            {
                act();
                Pump();
            }
            return Assert.IsType<FloatingWindow>(opened);
        }

        private static void CloseFromTitleBar(FloatingWindow window)
        {
            Click(window.TitleBar.FindControl<Button>("windowsFirstButton"));
            Pump();
        }

        // Runs the test on a copy of the settings read from disk, then puts the run's own back.
        private static void WithSettings(Action test)
        {
            UserSettingsProperties before = S;
            SettingsManager.SaveSettings();
            SettingsManager.Initialize();
            try
            {
                test();
            }
            finally
            {
                SettingsManager.CurrentSettings = before;
                SettingsManager.IsSettingsLoaded = true;
                SettingsManager.SaveSettings();
                SettingsView.Instance.RefreshToggleStates();
            }
        }

        [AvaloniaFact]
        public void GeneralTabOptionsChangeTheirSettingsAndSurviveARestart()
        {
            SettingsView view = Shown();
            // Start with the system (H7) is registered on Windows and macOS only; here it is stored.
            var options = new (CheckBox box, Func<bool> setting)[]
            {
                (view.LaunchOnStartupCheckBox, () => S.LaunchOnStartup),
                (view.HideToTrayCheckBox, () => S.HideToTrayWhenMinimized),
                (view.LaunchMinimizedCheckBox, () => S.LaunchMinimized),
                (view.ShowInDockCheckBox, () => S.ShowInDock),
                (view.ResolveInputLayoutCheckBox, () => S.ResolveInputLayout),
            };
            WithSettings(() =>
            {
                view.RefreshToggleStates();
                bool[] flipped = options.Select(o => !o.setting()).ToArray();
                foreach (var option in options)
                    Tick(option.box);
                Assert.Equal(flipped, options.Select(o => o.setting()));

                SettingsManager.SaveSettings();
                SettingsManager.Initialize();
                view.RefreshToggleStates();
                Assert.Equal(flipped, options.Select(o => o.box.IsChecked == true));
            });
        }

        [AvaloniaFact]
        public void TurningSharingOffAsksAndOnlyYesTurnsItOff()
        {
            SettingsView view = Shown();
            WithSettings(() =>
            {
                S.ShareAppData = true;
                view.RefreshToggleStates();
                // A "no", and a close from the title bar, leave sharing on.
                foreach (Action<FloatingWindow> answer in new Action<FloatingWindow>[]
                {
                    w => Click(w, MessageBoxResult.No), CloseFromTitleBar, w => Click(w, MessageBoxResult.Yes)
                })
                {
                    FloatingWindow box = Opening(() => Tick(view.ShareAppDataCheckBox));
                    Assert.True(S.ShareAppData);
                    answer(box);
                    Assert.False(box.IsVisible);
                    Assert.Equal(view.ShareAppDataCheckBox.IsChecked, S.ShareAppData);
                    Assert.Equal(S.ShareAppData, MainWindow.DiagnosticsCollector.IsEnabled);
                }
                Assert.False(S.ShareAppData);
                MainWindow.DiagnosticsCollector.IsEnabled = true;
            });
        }

        [AvaloniaFact]
        public void AboutWhatsNewAndTheDebugLogOpenFromTheGeneralTab()
        {
            SettingsView view = Shown();
            FloatingWindow about = Opening(() => Click(view, "About"));
            Assert.Contains(AppInfo.BuildInfo.Build.ToString(), In<AboutWindow>(about).VersionText.Text);
            CloseFromTitleBar(about);
            Assert.False(about.IsVisible);

            FloatingWindow news = Opening(() => Click(view, "Announcement"));
            In<AnnouncementView>(news);
            CloseFromTitleBar(news);

            FloatingWindow log = Opening(() => Click(view, "DebugLog"));
            var editor = In<AvaloniaEdit.TextEditor>(log);
            Logger.Log(DebugCategory.General, "tools-line-one");
            Pump();
            Assert.Contains("tools-line-one", editor.Text);
            // Closed, the window's session stops.
            CloseFromTitleBar(log);
            Logger.Log(DebugCategory.General, "tools-line-two");
            Pump();
            Assert.DoesNotContain("tools-line-two", editor.Text);
        }

        [AvaloniaFact]
        public void SupportTabShowsSystemInfoAndItsToolsDoWhatTheyName()
        {
            Shown();
            string buildType = AppInfo.BuildInfo.BuildType;
            // The tab is built for three build types only; this build is none of them.
            AppInfo.BuildInfo.BuildType = wa.ResourceKeys.bc();
            try
            {
                var support = new SupportWindow();
                Assert.Contains(MainApp.RuntimeDescription, support.VersionText.Text);

                Exception crash = Assert.ThrowsAny<Exception>(() => Click(support, "CrashTest"));
                Assert.IsType<NullReferenceException>(crash.InnerException ?? crash);

                SettingsManager.BackupDirectory.Create();
                Click(support, "DeleteBackups");
                Assert.False(Directory.Exists(SettingsManager.BackupDirectory.FullName));

                Click(support, "StartOnboarding");
                Assert.All(Translation.All, t => Assert.Equal(1, t.Settings.TutorialStep));
                OnboardingView onboarding = MainWindow.Instance.NoticePanel.Children.OfType<OnboardingView>().Last();
                Assert.Equal(Translation.All.Count > 0, onboarding.IsVisible);
                MainWindow.Instance.NoticePanel.Children.Remove(onboarding);
                Translation.All.ForEach(t => t.Settings.TutorialStep = 0);
            }
            finally
            {
                AppInfo.BuildInfo.BuildType = buildType;
            }
        }

        [AvaloniaFact]
        public void TrayMenuShowsTheWindowAndItsItemsDoWhatTheyName()
        {
            Shown();
            MainWindow window = MainWindow.Instance;
            // The icon is drawn off the UI thread, as at start, and brings its menu. (The test
            // platform gives each test its own application, which holds the icons.)
            TrayIconManager.ApplyIconColor(null, true);
            for (int i = 0; TrayIcon.GetIcons(Application.Current) == null && i < 500; i++)
            {
                Thread.Sleep(10);
                Pump();
            }
            var items = TrayIcon.GetIcons(Application.Current)[0].Menu.Items.OfType<NativeMenuItem>().ToList();
            void Pick(NativeMenuItem item)
            {
                ((INativeMenuItemExporterEventsImplBridge)item).RaiseClicked();
                Pump();
            }

            window.Hide();
            Pick(items[0]);
            Assert.True(window.IsVisible);
            window.MainTabs.SelectedIndex = 2;
            Pick(items[1]);
            Assert.Equal(0, window.MainTabs.SelectedIndex);
            // The recording entry and the mute menu's instrument entry each toggle their setting.
            foreach ((NativeMenuItem item, Func<bool> setting) in new (NativeMenuItem, Func<bool>)[]
            {
                (items[4], () => S.MidiRecordingEnabled),
                (items[5].Menu.Items.OfType<NativeMenuItem>().First(), () => S.PlayInstrument)
            })
            {
                bool before = setting();
                Pick(item);
                Assert.Equal(!before, setting());
                Pick(item);
            }
            FloatingWindow about = Opening(() => Pick(items[7]));
            In<AboutWindow>(about);
            CloseFromTitleBar(about);
            window.MainTabs.SelectedIndex = 1;
        }

        [AvaloniaFact]
        public void AnErrorIsWrittenToTheLogFileAndLogLinesReachSessionsOfTheirCategory()
        {
            ErrorReporter.Log(new InvalidOperationException("tools-error"), true);
            Assert.Contains("tools-error", File.ReadAllText(MainWindow.LogFile.FullName));

            LogSession session = Logger.DebugLog();
            session.Categories.Add(DebugCategory.UriScheme);
            Logger.Log(DebugCategory.General, "tools-other");
            Logger.Log(DebugCategory.UriScheme, "tools-kept");
            session.Stop();
            Logger.Log(DebugCategory.UriScheme, "tools-late");
            Assert.Contains("tools-kept", Assert.Single(session.GetLines()));
        }

        [AvaloniaFact]
        public void TutorialShowsOnFirstUseAndNotOnceDismissed()
        {
            Shown();
            var saved = Translation.All.ToList();
            string profile = TranslationProfile.ActiveProfileName;
            TutorialOverlay OverlayOf(Translation t)
            {
                Pump();
                return t.InputHandler.GetLogicalDescendants().OfType<TutorialOverlay>().SingleOrDefault();
            }
            void FreshStart()
            {
                typeof(BindingHelper).GetField("overlay", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
                Translation.All.Clear();
            }
            try
            {
                // The first rule the user adds after the load gets the tutorial at step 1.
                FreshStart();
                Translation first = ItemListView.AddPanelItem();
                TutorialOverlay overlay = OverlayOf(first);
                Assert.True(overlay.IsVisible);
                Assert.Equal(1, first.Settings.TutorialStep);
                Click(overlay.CloseButton);
                Assert.False(overlay.IsVisible);
                Assert.Equal(0, first.Settings.TutorialStep);

                // On the next start that rule, still empty, loads dismissed: no tutorial; one
                // loaded halfway resumes.
                foreach (int step in new[] { 0, 3 })
                {
                    FreshStart();
                    SettingsStore.isLoaded = false;
                    SettingsStore.ApplyJson(new JObject { [wa.ResourceKeys.CH()] = new JObject { ["901"] = new JObject { ["tutorial_step"] = step } } });
                    Assert.Equal(step == 3, OverlayOf(Translation.All.Single())?.IsVisible == true);
                }
            }
            finally
            {
                FreshStart();
                Translation.All.AddRange(saved);
                SettingsStore.isLoaded = true;
                TranslationProfile.ActiveProfileName = profile;
                ItemListView.Current.RefreshItems();
            }
        }

        [AvaloniaFact]
        public void TutorialStepsFollowWhatTheRuleHasAndAFinishedOneStaysHidden()
        {
            Shown();
            var rule = new Translation();
            try
            {
                rule.Settings.TutorialStep = 1;
                var overlay = new TutorialOverlay { Tutorial = rule };
                var steps = new List<int>();
                foreach (Action change in new Action[]
                {
                    () => { },
                    () => rule.Settings.InputType = TranslationInputType.OSC,
                    () => rule.Settings.ExecutionType = TranslationExecutionType.CLICK,
                    () => rule.Settings.OpenedLabelSettings = true,
                    () => rule.Settings.OpenedAdvancedSettings = true
                })
                {
                    change();
                    overlay.AdvanceStep();
                    steps.Add(overlay.Step);
                }
                Assert.Equal(new[] { 1, 3, 5, 6, 7 }, steps);

                // Loaded finished, it is hidden and stays so.
                overlay = new TutorialOverlay { Tutorial = rule };
                overlay.AdvanceStep();
                Assert.False(overlay.IsVisible);
                Assert.Equal(0, rule.Settings.TutorialStep);
            }
            finally
            {
                Translation.All.Remove(rule);
            }
        }

        [AvaloniaFact]
        public void InspectorOpensAndClosesFromItsButtonAndItsHotkey()
        {
            SettingsView view = Shown();
            void Hotkey() => view.keyHook.RaiseEvent(new RoutedEventArgs(InputRecorderControl.TriggerDetectedEvent));
            FloatingWindow overlay = Opening(() => Click(view, "Inspector"));
            In<InfoPanel>(overlay);
            Hotkey();
            Pump();
            Assert.False(overlay.IsVisible);

            overlay = Opening(Hotkey);
            Click(view, "Inspector");
            Pump();
            Assert.False(overlay.IsVisible);

            // A hotkey stored in the older form, with trigger detection on, matches its keys.
            var older = new InputRecorderControl().LoadSettings(wa.ResourceKeys.Qs() + wa.ResourceKeys.aZ() + "True", 0, [KeyCode.VcI]);
            Assert.True(older.MatchesKeys([KeyCode.VcI]));
            older.Detach();
        }

        [AvaloniaFact]
        public void AScriptFileGivenAtStartIsOpenedAndItsLinkOnlyLogged()
        {
            Shown();
            ScriptExplorerView page = ScriptExplorerView.Instance;
            string file = Path.Combine(TestApp.Root, "argument" + wa.ResourceKeys.FilePickerScriptFileExtension());
            File.WriteAllText(file, "");
            LogSession log = Logger.DebugLog();
            log.Categories.Add(DebugCategory.UriScheme);
            try
            {
                Program.Args = new[] { file };
                UriRouter.HandleStartupArgs();
                Assert.Contains(new Uri(file).AbsoluteUri, Assert.Single(log.GetLines()));
                Assert.Equal(file, new ScriptExplorerView().Workspace.GetActive().File.FullName);

                // A word is no link: nothing is routed.
                Program.Args = new[] { "word" };
                UriRouter.HandleStartupArgs();
                Assert.Single(log.GetLines());
            }
            finally
            {
                log.Stop();
                Program.Args = Array.Empty<string>();
                ScriptExplorerView.Instance = page;
            }
        }

        [AvaloniaFact]
        public void FloatingDialogsAreDraggedByTheirTitleBarWhereAllowedAndClosedFromIt()
        {
            Shown();
            void Drag(FloatingWindow w) =>
                w.TitleBar.RaiseEvent(new PixelRoutedEventArgs(MainView.MacFirstClicked, w.TitleBar) { Position = new PixelPoint(30, 20) });

            FloatingWindow about = Opening(() => new AboutWindow().PopulateInfo());
            PixelPoint at = about.Position;
            Drag(about);
            Assert.Equal(at + new PixelPoint(30, 20), about.Position);
            CloseFromTitleBar(about);
            Assert.False(about.IsVisible);

            // The notice popup holds still and dims the main window while open.
            var notice = new HostView();
            notice.Show("notice");
            at = notice.Popup.Position;
            Drag(notice.Popup);
            Assert.Equal(at, notice.Popup.Position);
            Assert.True(MainWindow.Instance.ContentOverlay.IsVisible);
            CloseFromTitleBar(notice.Popup);
            Assert.False(MainWindow.Instance.ContentOverlay.IsVisible);

            // The error report popup sits in the window's sidebar until closed from its title bar.
            PopupMenu report = new ErrorReportView(null, new InvalidOperationException("tools-report")).ShowReportPopup();
            Assert.Contains("tools-report", In<ErrorReportView>(report).detailsTextBox.Text);
            Assert.Contains(report, MainWindow.Instance.SidebarPanel.Children);
            Click(report.ItemList.FindControl<Button>("windowsFirstButton"));
            Pump();
            Assert.False(report.IsOpen());
            Assert.DoesNotContain(report, MainWindow.Instance.SidebarPanel.Children);
        }

        [AvaloniaFact]
        public void DialogsGiveBackTheirResults()
        {
            Shown();
            // The message box: a close from the title bar answers Close.
            Task<MessageBoxResult?> answer = null;
            CloseFromTitleBar(Opening(() => answer = MessageBoxWindow.ShowAsync("m", "t", new[] { MessageBoxResult.Ok })));
            Assert.True(answer.Wait(2000));
            Assert.Equal(MessageBoxResult.Close, answer.Result);

            // The input box: Enter accepts the text; its button also tells it was dismissed.
            foreach (bool viaButton in new[] { false, true })
            {
                var input = new InputBoxWindow("t", "ab").ShowAndFocus();
                string accepted = null;
                bool dismissed = false;
                input.Accepted += (s, e) => accepted = input.GetInputText();
                input.Dismissed += (s, e) => dismissed = true;
                if (viaButton)
                    Click(input.CloseButton);
                else
                    Press(input.Window, Key.Enter);
                Assert.Equal("ab", accepted);
                Assert.Equal(viaButton, dismissed);
            }

            // The alpha-free picker: Reset gives the initial colour, OK hands it on, any close cancels.
            var picker = new ColorPickerDialog2("t", Colors.Red, Colors.Blue);
            var events = new List<string>();
            picker.AddAccepted((s, e) => events.Add(picker.GetColor().ToString()));
            picker.AddCancelled((s, e) => events.Add("cancel"));
            picker.ShowWindow();
            Click(picker.ResetButton);
            Click(picker.OkButton);
            Assert.Equal(new[] { Colors.Blue.ToString(), "cancel" }, events);

            // The label picker: changes and Reset are told; Escape closes it.
            var label = new ColorPickerDialog("t");
            events.Clear();
            label.AddColorChangedHandler((s, e) => events.Add("changed"));
            label.AddColorSelectedHandler((s, e) => events.Add("reset"));
            label.AddClosedHandler((s, e) => events.Add("closed"));
            label.ShowCentered();
            label.SetColor(Colors.Green);
            Click(label.ConfirmButton);
            Press(label.Picker, Key.Escape);
            Assert.Equal(new[] { "changed", "changed", "reset", "closed" }, events);
        }
    }
}
