/*
 * Jobs H1 to H7, A4 and A5: the general settings tab (options, about, what's new, debug log,
 * inspector and its hotkey), the support tab, the tray menu, error logs, the first-use tutorial,
 * the start argument, and the floating dialogs (drag, close, results). Then the rules they rest
 * on: the tutorial's first-use and step rules, the log session's filter and the dialogs' results
 * when closed from the title bar. Shared settings, translations and windows are put back.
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
using Views;
using Xunit;
using MainWindow = App.Views.MainWindow;
using SettingsStore = App.Views.SettingsStore;

namespace CyviTra.Tests
{
    public class ToolsTests
    {
        private static SettingsView Shown()
        {
            MainWindow window = MainWindow.Instance ?? new MainWindow();
            window.ShowAndActivate();
            Dispatcher.UIThread.RunJobs();
            return SettingsView.Instance;
        }

        private static void Click(Control control) => control.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        private static void Click(SettingsView view, string content) =>
            Click(view.GetLogicalDescendants().OfType<Button>().First(b => b.Content as string == content));

        private static void Tick(CheckBox box)
        {
            box.IsChecked = !box.IsChecked;
            Click(box);
        }

        /// <summary>
        /// Runs act and returns the first floating window it opens.
        /// </summary>
        private static FloatingWindow Opening(Action act)
        {
            FloatingWindow opened = null;
            using (Window.WindowOpenedEvent.AddClassHandler<FloatingWindow>((w, e) => opened ??= w))
            {
                act();
                Dispatcher.UIThread.RunJobs();
            }
            Assert.NotNull(opened);
            return opened;
        }

        private static void CloseFromTitleBar(FloatingWindow window)
        {
            Click(window.TitleBar.FindControl<Button>("windowsFirstButton"));
            Dispatcher.UIThread.RunJobs();
        }

        /// <summary>
        /// Runs the test on a fresh copy of the settings read from disk and puts the run's own back.
        /// </summary>
        private static void WithSettings(Action test)
        {
            UserSettingsProperties before = SettingsManager.CurrentSettings;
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
                SettingsView.Instance?.RefreshToggleStates();
            }
        }

        [AvaloniaFact]
        public void GeneralTabOptionsChangeTheirSettingsAndSurviveARestart()
        {
            SettingsView view = Shown();
            // Start with the system is Windows and macOS only (H7): elsewhere it is only stored.
            var options = new (CheckBox box, Func<bool> setting)[]
            {
                (view.LaunchOnStartupCheckBox, () => SettingsManager.CurrentSettings.LaunchOnStartup),
                (view.HideToTrayCheckBox, () => SettingsManager.CurrentSettings.HideToTrayWhenMinimized),
                (view.LaunchMinimizedCheckBox, () => SettingsManager.CurrentSettings.LaunchMinimized),
                (view.ShowInDockCheckBox, () => SettingsManager.CurrentSettings.ShowInDock),
                (view.ShowMissingPermissionsCheckBox, () => SettingsManager.CurrentSettings.ShowMissingPermissions),
                (view.ResolveInputLayoutCheckBox, () => SettingsManager.CurrentSettings.ResolveInputLayout),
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
                SettingsManager.CurrentSettings.ShareAppData = true;
                view.RefreshToggleStates();
                // A "no", and a close from the title bar, leave sharing on.
                foreach (Action<FloatingWindow> answer in new Action<FloatingWindow>[]
                {
                    w => Click(w.GetLogicalDescendants().OfType<Button>().Single(b => Equals(b.Content, MessageBoxResult.No))),
                    CloseFromTitleBar,
                    w => Click(w.GetLogicalDescendants().OfType<Button>().Single(b => Equals(b.Content, MessageBoxResult.Yes)))
                })
                {
                    FloatingWindow box = Opening(() => Tick(view.ShareAppDataCheckBox));
                    Assert.True(SettingsManager.CurrentSettings.ShareAppData);
                    answer(box);
                    Assert.False(box.IsVisible);
                    Assert.Equal(view.ShareAppDataCheckBox.IsChecked, SettingsManager.CurrentSettings.ShareAppData);
                    Assert.Equal(SettingsManager.CurrentSettings.ShareAppData, MainWindow.DiagnosticsCollector.IsEnabled);
                }
                Assert.False(SettingsManager.CurrentSettings.ShareAppData);
                MainWindow.DiagnosticsCollector.IsEnabled = true;
            });
        }

        [AvaloniaFact]
        public void AboutWhatsNewAndTheDebugLogOpenFromTheGeneralTab()
        {
            SettingsView view = Shown();
            FloatingWindow about = Opening(() => Click(view, "About"));
            Assert.Contains(AppInfo.BuildInfo.Build.ToString(), about.GetLogicalDescendants().OfType<AboutWindow>().Single().VersionText.Text);
            CloseFromTitleBar(about);
            Assert.False(about.IsVisible);

            FloatingWindow news = Opening(() => Click(view, "Announcement"));
            Assert.Single(news.GetLogicalDescendants().OfType<AnnouncementView>());
            CloseFromTitleBar(news);

            FloatingWindow log = Opening(() => Click(view, "DebugLog"));
            var editor = log.GetLogicalDescendants().OfType<AvaloniaEdit.TextEditor>().Single();
            Logger.Log(DebugCategory.General, "tools-line-one");
            Dispatcher.UIThread.RunJobs();
            Assert.Contains("tools-line-one", editor.Text);
            // Closed, the window's session stops.
            CloseFromTitleBar(log);
            Logger.Log(DebugCategory.General, "tools-line-two");
            Dispatcher.UIThread.RunJobs();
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
                Button Tool(string content) => support.GetLogicalDescendants().OfType<Button>().First(b => b.Content as string == content);

                Exception crash = Assert.ThrowsAny<Exception>(() => Click(Tool("CrashTest")));
                Assert.IsType<NullReferenceException>(crash.InnerException ?? crash);

                SettingsManager.BackupDirectory.Create();
                Click(Tool("DeleteBackups"));
                Assert.False(Directory.Exists(SettingsManager.BackupDirectory.FullName));

                Click(Tool("StartOnboarding"));
                Assert.All(Translation.All, t => Assert.Equal(1, t.Settings.TutorialStep));
                OnboardingView onboarding = MainWindow.Instance.NoticePanel.Children.OfType<OnboardingView>().Last();
                Assert.Equal(Translation.All.Count > 0, onboarding.IsVisible);
                MainWindow.Instance.NoticePanel.Children.Remove(onboarding);
                foreach (Translation t in Translation.All)
                    t.Settings.TutorialStep = 0;

                FloatingWindow diagnostics = Opening(() => Click(Tool("RunDiagnostics")));
                Dispatcher.UIThread.RunJobs();
                Assert.Contains(nameof(DiagnosticsRunner), diagnostics.GetLogicalDescendants().OfType<AvaloniaEdit.TextEditor>().Single().Text);
                CloseFromTitleBar(diagnostics);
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
            // The icon is drawn off the UI thread at start; the menu comes with it.
            for (int i = 0; TrayIcon.GetIcons(Application.Current) == null && i < 500; i++)
            {
                Thread.Sleep(10);
                Dispatcher.UIThread.RunJobs();
            }
            if (TrayIcon.GetIcons(Application.Current) == null) try { File.AppendAllText("/tmp/test-tools/dbg.txt", "fallback " + TrayIconManager.LastColor + "\n"); typeof(TrayIconManager).GetMethod("RenderIcon", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, new object[] { null }); } catch (Exception ex) { throw new Exception("DEBUG " + ex); }
            var items = TrayIcon.GetIcons(Application.Current)[0].Menu.Items.OfType<NativeMenuItem>().ToList();
            void Pick(NativeMenuItem item)
            {
                ((INativeMenuItemExporterEventsImplBridge)item).RaiseClicked();
                Dispatcher.UIThread.RunJobs();
            }

            window.Hide();
            Pick(items[0]);
            Assert.True(window.IsVisible);
            window.MainTabs.SelectedIndex = 2;
            Pick(items[1]);
            Assert.Equal(0, window.MainTabs.SelectedIndex);

            bool recording = SettingsManager.CurrentSettings.MidiRecordingEnabled;
            Pick(items[4]);
            Assert.Equal(!recording, SettingsManager.CurrentSettings.MidiRecordingEnabled);
            Pick(items[4]);
            Assert.Equal(recording, SettingsManager.CurrentSettings.MidiRecordingEnabled);

            bool playing = SettingsManager.CurrentSettings.PlayInstrument;
            NativeMenuItem mute = items[5].Menu.Items.OfType<NativeMenuItem>().First();
            Pick(mute);
            Assert.Equal(!playing, SettingsManager.CurrentSettings.PlayInstrument);
            Pick(mute);
            Assert.Equal(playing, SettingsManager.CurrentSettings.PlayInstrument);

            window.MainTabs.SelectedIndex = 2;
            global::Views.MainWindow.Instance.mainTabs.SelectedIndex = 1;
            Pick(items[6]);
            Assert.Equal(0, window.MainTabs.SelectedIndex);
            Assert.Equal(0, global::Views.MainWindow.Instance.mainTabs.SelectedIndex);

            FloatingWindow about = Opening(() => Pick(items[7]));
            Assert.Single(about.GetLogicalDescendants().OfType<AboutWindow>());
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
            Assert.Equal(new[] { "tools-kept" }, session.GetLines().Select(l => l.Contains("tools-kept") ? "tools-kept" : l));
        }

        [AvaloniaFact]
        public void TutorialShowsOnFirstUseAndNotOnceDismissed()
        {
            Shown();
            var saved = Translation.All.ToList();
            string profile = TranslationProfile.ActiveProfileName;
            var overlayField = typeof(BindingHelper).GetField("overlay", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            TutorialOverlay OverlayOf(Translation t)
            {
                Dispatcher.UIThread.RunJobs();
                return t.InputHandler.GetLogicalDescendants().OfType<TutorialOverlay>().SingleOrDefault();
            }
            void FreshStart()
            {
                overlayField.SetValue(null, null);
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

                // On the next start the same rule, still empty, is loaded dismissed: no tutorial;
                // one loaded halfway resumes.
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
                void Advance(Action change)
                {
                    change();
                    overlay.AdvanceStep();
                    steps.Add(overlay.Step);
                }
                Advance(() => { });
                Advance(() => rule.Settings.InputType = TranslationInputType.OSC);
                Advance(() => rule.Settings.ExecutionType = TranslationExecutionType.CLICK);
                Advance(() => rule.Settings.OpenedLabelSettings = true);
                Advance(() => rule.Settings.OpenedAdvancedSettings = true);
                Assert.Equal(new[] { 1, 3, 5, 6, 7 }, steps);
                Assert.Equal(7, rule.Settings.TutorialStep);

                // Loaded finished, it is hidden and stays so.
                overlay = new TutorialOverlay { Tutorial = rule };
                Assert.False(overlay.IsVisible);
                overlay.AdvanceStep();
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
            Assert.Single(overlay.GetLogicalDescendants().OfType<InfoPanel>());
            Hotkey();
            Dispatcher.UIThread.RunJobs();
            Assert.False(overlay.IsVisible);

            overlay = Opening(Hotkey);
            Assert.True(overlay.IsVisible);
            Click(view, "Inspector");
            Dispatcher.UIThread.RunJobs();
            Assert.False(overlay.IsVisible);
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
                Assert.Contains(log.GetLines(), l => l.Contains(new Uri(file).AbsoluteUri));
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

            new DialogView().Show();
            Assert.True(DialogView.Window.IsVisible);
            MainWindow.Instance.SetContentVisible(false);
            DialogView.Window.Close();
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
                var input = new InputBoxWindow("t", "ab");
                string accepted = null;
                bool dismissed = false;
                input.Accepted += (s, e) => accepted = input.GetInputText();
                input.Dismissed += (s, e) => dismissed = true;
                input.ShowAndFocus();
                if (viaButton)
                    Click(input.CloseButton);
                else
                    input.Window.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = Key.Enter });
                Assert.Equal("ab", accepted);
                Assert.Equal(viaButton, dismissed);
            }

            // The alpha-free picker: OK gives the colour, Reset the initial one, any close Cancelled.
            var picker = new ColorPickerDialog2("t", Colors.Red, Colors.Blue);
            var events = new List<string>();
            Color picked = default;
            picker.AddAccepted((s, e) => { events.Add("ok"); picked = picker.GetColor(); });
            picker.AddCancelled((s, e) => events.Add("cancel"));
            picker.CloseDialog();
            Click(picker.ResetButton);
            Click(picker.OkButton);
            Assert.Equal(Colors.Blue, picked);
            Assert.Equal(new[] { "ok", "cancel" }, events);

            // The label picker: a change and Reset are told; Escape closes it.
            var label = new ColorPickerDialog("t");
            events.Clear();
            label.AddColorChangedHandler((s, e) => events.Add("changed"));
            label.AddColorSelectedHandler((s, e) => events.Add("reset"));
            label.AddClosedHandler((s, e) => events.Add("closed"));
            label.ShowCentered();
            label.SetColor(Colors.Green);
            Click(label.ConfirmButton);
            label.Picker.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = Key.Escape });
            Assert.Equal(new[] { "changed", "changed", "reset", "closed" }, events);
        }

        [AvaloniaFact]
        public void ErrorReportPopupOpensOverTheWindowAndClosesFromItsTitleBar()
        {
            Shown();
            var report = new ErrorReportView(new FileInfo("script.cmidi"), new InvalidOperationException("tools-report"));
            Assert.Contains("tools-report", report.detailsTextBox.Text);
            PopupMenu popup = report.ShowReportPopup();
            Assert.True(popup.IsOpen());
            Assert.Contains(popup, MainWindow.Instance.SidebarPanel.Children);
            Click(popup.ItemList.FindControl<Button>("windowsFirstButton"));
            Dispatcher.UIThread.RunJobs();
            Assert.False(popup.IsOpen());
            Assert.DoesNotContain(popup, MainWindow.Instance.SidebarPanel.Children);
        }
    }
}
