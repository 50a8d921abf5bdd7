/*
 * Jobs A1 to A3: the program's start (single instance, data folder move, settings), its main window
 * (title bar, pages, settings tabs) and the user settings (load, fallback file, backup with the
 * conflict dialog, save). Every settings test puts the shared settings object back when it ends.
 */
using System.Diagnostics;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using App.Views;
using App.Views2;
using CyviTra;
using Views;
using Xunit;
using MainWindow = App.Views.MainWindow;

namespace CyviTra.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Starts the program's own assembly with HOME and the XDG folders under home, no display
        /// and the servers on 127.0.0.1, and returns its exit code and output.
        /// </summary>
        private static (int code, string output) StartProgram(string home)
        {
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.ArgumentList.Add(typeof(MainApp).Assembly.Location);
            start.Environment["HOME"] = home;
            start.Environment["XDG_CONFIG_HOME"] = Path.Combine(home, "config");
            start.Environment["XDG_DATA_HOME"] = Path.Combine(home, "data");
            start.Environment["CYVITRA_SERVER"] = "http://127.0.0.1:9";
            start.Environment.Remove("DISPLAY");
            start.Environment.Remove("WAYLAND_DISPLAY");
            using Process process = Process.Start(start);
            Task<string> output = process.StandardOutput.ReadToEndAsync();
            Assert.True(process.WaitForExit(20000));
            return (process.ExitCode, output.Result);
        }

        [AvaloniaFact]
        public void SecondStartQuitsAtOnceAndAFirstStartMovesTheDataFolder()
        {
            // This process holds the single-instance mutex, as a running program does.
            Assert.True(Program.EnsureSingleInstance());
            string home = Path.Combine(TestApp.Root, "start-home");
            string oldData = Path.Combine(home, "config", MainWindow.ParentDataDirectory.Name);
            string newData = Path.Combine(home, "data", MainWindow.AppDataDirectory.Name);
            string settingsFile = Path.Combine(newData, SettingsManager.SettingsDirectory.Name, SettingsManager.SettingsFile.Name);
            Directory.CreateDirectory(Path.Combine(oldData, SettingsManager.SettingsDirectory.Name));
            File.WriteAllText(Path.Combine(oldData, SettingsManager.SettingsDirectory.Name, SettingsManager.SettingsFile.Name), "{\"selected_tab\": 2}");

            (int code, string output) = StartProgram(home);
            Assert.Equal(0, code);
            Assert.Equal("", output);
            Assert.True(Directory.Exists(oldData));
            Assert.False(Directory.Exists(newData));

            // Once the running program has ended, the next start moves the data folder into
            // place and reads the settings from there (it stops after that: there is no display).
            Program.SingleInstanceMutex.ReleaseMutex();
            try
            {
                (code, output) = StartProgram(home);
            }
            finally
            {
                try
                {
                    Program.SingleInstanceMutex.WaitOne(TimeSpan.FromSeconds(5));
                }
                catch (AbandonedMutexException)
                {
                }
            }
            Assert.False(Directory.Exists(oldData));
            Assert.True(File.Exists(settingsFile));
            Assert.Contains(settingsFile, output);
        }

        [AvaloniaFact]
        public void MainWindowHasItsTitleBarPagesAndSettingsTabs()
        {
            MainWindow window = Shown();
            Assert.Equal(5, window.MainTabs.ItemCount);
            global::Views.MainWindow settings = global::Views.MainWindow.Instance;
            Assert.DoesNotContain(settings.scriptSettingsTab, settings.mainTabs.Items);
            bool supported = new[] { "R", "F", "N" }.Contains(global::A.AppInfo.BuildInfo.BuildType);
            Assert.Equal(supported, settings.mainTabs.Items.Contains(settings.supportTab));

            void Click(string name) => window.TitleBar.FindControl<Button>(name).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Click("windowsThirdButton");
            Assert.Equal(WindowState.Maximized, window.WindowState);
            Click("windowsThirdButton");
            Assert.Equal(WindowState.Normal, window.WindowState);
            // Closing is held back: closing the main window ends the program.
            bool closing = false;
            EventHandler<WindowClosingEventArgs> hold = (s, e) => { closing = true; e.Cancel = true; };
            window.Closing += hold;
            Click("windowsFirstButton");
            window.Closing -= hold;
            Assert.True(closing);
            // Minimised, the window hides to the tray (the default setting).
            Click("windowsSecondButton");
            Assert.Equal(WindowState.Minimized, window.WindowState);
            Assert.False(window.IsVisible);
            window.ShowAndActivate();
        }

        [AvaloniaFact]
        public void SettingsSavedAreReadOnTheNextStart()
        {
            UserSettingsProperties before = SettingsManager.CurrentSettings;
            try
            {
                SettingsManager.CurrentSettings.AppWindowWidth = 912;
                SettingsManager.CurrentSettings.SelectedTab = 3;
                SettingsManager.SaveSettings();
                Assert.True(File.Exists(SettingsManager.BackupFile.FullName));

                SettingsManager.Initialize();
                Assert.NotSame(before, SettingsManager.CurrentSettings);
                Assert.True(SettingsManager.IsLoaded());
                Assert.Equal(912, SettingsManager.CurrentSettings.AppWindowWidth);
                Assert.Equal(3, SettingsManager.CurrentSettings.SelectedTab);
            }
            finally
            {
                before.AppWindowWidth = SettingsManager.DefaultWindowWidth;
                before.SelectedTab = 1;
                Restore(before);
            }
        }

        [AvaloniaFact]
        public void ABrokenSettingsFileFallsBackToTheFallbackFileThenToDefaults()
        {
            UserSettingsProperties before = SettingsManager.CurrentSettings;
            try
            {
                // Text that fails to parse and a JSON null both count as broken.
                foreach (string broken in new[] { "{not json", "null" })
                {
                    File.WriteAllText(SettingsManager.SettingsFile.FullName, broken);
                    File.WriteAllText(SettingsManager.FallbackSettingsFile.FullName, "{\"selected_tab\": 4}");
                    SettingsManager.Initialize();
                    Assert.Equal(4, SettingsManager.CurrentSettings.SelectedTab);
                    Assert.True(SettingsManager.IsLoaded());
                }
                // With no file at all, the defaults count as loaded and the next save writes them.
                File.Delete(SettingsManager.SettingsFile.FullName);
                File.Delete(SettingsManager.FallbackSettingsFile.FullName);
                File.Delete(SettingsManager.BackupFile.FullName);
                SettingsManager.Initialize();
                Assert.Equal(1, SettingsManager.CurrentSettings.SelectedTab);
                Assert.True(SettingsManager.IsLoaded());
                SettingsManager.SaveSettings();
                Assert.True(File.Exists(SettingsManager.SettingsFile.FullName));
                Assert.True(File.Exists(SettingsManager.BackupFile.FullName));
            }
            finally
            {
                Restore(before);
            }
        }

        [AvaloniaFact]
        public void WithOnlyTheBackupLeftTheUserChoosesToContinueWithDefaults()
        {
            UserSettingsProperties before = SettingsManager.CurrentSettings;
            try
            {
                FileInfoWindow dialog = LoadWithOnlyTheBackup(3);
                Assert.Equal(SettingsManager.FallbackSettingsFile.FullName, dialog.PathText.Text);
                // Until the user has chosen, defaults are in use and nothing is saved over the files.
                Assert.False(SettingsManager.IsLoaded());
                Assert.Equal(1, SettingsManager.CurrentSettings.SelectedTab);
                SettingsManager.SaveSettings();
                Assert.Equal("{not json", File.ReadAllText(SettingsManager.SettingsFile.FullName));

                Choose(dialog, dialog.OptionThree);
                Assert.True(SettingsManager.IsLoaded());
                Assert.Equal("{broken", File.ReadAllText(SettingsManager.FallbackSettingsFile.FullName + wa.ResourceKeys.tJ()));
                SettingsManager.SaveSettings();
                Assert.NotEqual("{not json", File.ReadAllText(SettingsManager.SettingsFile.FullName));
            }
            finally
            {
                Restore(before);
            }
        }

        [AvaloniaFact]
        public void RestoringTheBackupMakesItTheFallbackReadOnTheNextStart()
        {
            UserSettingsProperties before = SettingsManager.CurrentSettings;
            try
            {
                FileInfoWindow dialog = LoadWithOnlyTheBackup(3);
                // The choice also quits the program; held here, as it would end the test run's services.
                MainWindow.IsShuttingDown = true;
                try
                {
                    Choose(dialog, dialog.OptionTwo);
                }
                finally
                {
                    MainWindow.IsShuttingDown = false;
                }
                Assert.False(SettingsManager.IsLoaded());
                Assert.Equal("{broken", File.ReadAllText(SettingsManager.FallbackSettingsFile.FullName + wa.ResourceKeys.tJ()));

                SettingsManager.Initialize();
                Assert.True(SettingsManager.IsLoaded());
                Assert.Equal(3, SettingsManager.CurrentSettings.SelectedTab);
            }
            finally
            {
                Restore(before);
            }
        }

        /// <summary>
        /// The program builds its main window once (the services it starts run once), so the
        /// tests share it.
        /// </summary>
        private static MainWindow Shown()
        {
            MainWindow window = MainWindow.Instance ?? new MainWindow();
            window.ShowAndActivate();
            Dispatcher.UIThread.RunJobs();
            return window;
        }

        /// <summary>
        /// Saves settings with the given tab, which makes the first backup, then breaks the
        /// settings and fallback files and starts loading as the program does with its main window
        /// shown; returns the conflict dialog that opens.
        /// </summary>
        private static FileInfoWindow LoadWithOnlyTheBackup(int selectedTab)
        {
            if (Directory.Exists(SettingsManager.BackupDirectory.FullName))
            {
                SettingsManager.BackupDirectory.Delete(true);
            }
            SettingsManager.CurrentSettings = new UserSettingsProperties { SelectedTab = selectedTab };
            SettingsManager.SaveSettings();
            File.WriteAllText(SettingsManager.SettingsFile.FullName, "{not json");
            File.WriteAllText(SettingsManager.FallbackSettingsFile.FullName, "{broken");
            File.Delete(SettingsManager.FallbackSettingsFile.FullName + wa.ResourceKeys.tJ());
            Shown();
            FileInfoWindow dialog = null;
            using IDisposable opened = Window.WindowOpenedEvent.AddClassHandler<FloatingWindow>((w, e) => dialog ??= w.GetLogicalDescendants().OfType<FileInfoWindow>().FirstOrDefault());
            // As at a fresh start, nothing counts as loaded yet.
            SettingsManager.IsSettingsLoaded = false;
            SettingsManager.Initialize();
            for (int i = 0; dialog == null && i < 500; i++)
            {
                Dispatcher.UIThread.RunJobs();
                Thread.Sleep(10);
            }
            Assert.NotNull(dialog);
            return dialog;
        }

        /// <summary>
        /// Ticks one option of the conflict dialog (its handler clears the others) and closes it.
        /// </summary>
        private static void Choose(FileInfoWindow dialog, CheckBox option)
        {
            option.IsChecked = true;
            option.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Assert.Single(new[] { dialog.OptionOne, dialog.OptionTwo, dialog.OptionThree }, box => box.IsChecked == true);
            dialog.GetLogicalDescendants().OfType<Button>().Single(b => b is not CheckBox).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// Puts the settings object of the test run back in place, loaded, and on disk.
        /// </summary>
        private static void Restore(UserSettingsProperties settings)
        {
            SettingsManager.CurrentSettings = settings;
            SettingsManager.IsSettingsLoaded = true;
            File.Delete(SettingsManager.FallbackSettingsFile.FullName);
            File.Delete(SettingsManager.BackupFile.FullName);
            SettingsManager.SaveSettings();
        }
    }
}
