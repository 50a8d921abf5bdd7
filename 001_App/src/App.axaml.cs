/*
 * The Avalonia application. It loads the theme and resources from App.axaml and opens the main
 * window, unless the user starts minimised. Every way out (Shutdown, Exit, A, Restart, closing
 * the main window) lets the main window announce the shutdown and ends the lifetime, whose Exit
 * event saves the user settings; a restart then starts the program again once the
 * single-instance mutex is free.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;

namespace App.Views
{
    public partial class MainApp : Application
    {
        /// <summary>
        /// The file that starts this program (the host, when it runs through dotnet).
        /// </summary>
        public static string ExecutablePath => Environment.ProcessPath;

        /// <summary>
        /// The name and version of the .NET runtime, for system information.
        /// </summary>
        public static string RuntimeDescription => RuntimeInformation.FrameworkDescription;

        private static bool restartRequested;

        private static bool saveOnExit = true;

        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public override void OnFrameworkInitializationCompleted()
        {
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                // The window may hide to the tray, so only an explicit shutdown ends the program.
                desktop.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                desktop.Exit += OnExit;
                MainWindow window = new MainWindow();
                // The lifetime shows its main window when it starts; a minimised start leaves the
                // window hidden until the tray brings it up.
                if (!SettingsManager.CurrentSettings.LaunchMinimized)
                {
                    desktop.MainWindow = window;
                }
            }
            base.OnFrameworkInitializationCompleted();
        }

        private static void OnExit(object sender, ControlledApplicationLifetimeExitEventArgs e)
        {
            MainWindow.Shutdown();
            if (saveOnExit)
            {
                SettingsManager.SaveSettings();
            }
            if (restartRequested)
            {
                // The mutex is held by this (the main) thread; freeing it lets the new run start.
                try
                {
                    Program.SingleInstanceMutex.ReleaseMutex();
                }
                catch (ApplicationException)
                {
                }
                ProcessStartInfo start = new ProcessStartInfo(ExecutablePath);
                string[] args = Environment.GetCommandLineArgs();
                if (!args[0].Equals(ExecutablePath, StringComparison.OrdinalIgnoreCase) && args[0].EndsWith(".dll"))
                {
                    start.ArgumentList.Add(args[0]);
                }
                Process.Start(start);
            }
        }

        /// <summary>
        /// Ends the program, saving the user settings on the way out when saveSettings is true.
        /// </summary>
        public static void Shutdown(bool saveSettings)
        {
            if (MainWindow.IsShuttingDown)
            {
                return;
            }
            saveOnExit = saveSettings;
            MainWindow.Shutdown();
            (Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Shutdown();
        }

        public static void Exit(bool saveSettings) => Shutdown(saveSettings);

        public static void A() => Shutdown(false);

        public static void A(bool saveSettings) => Shutdown(saveSettings);

        public static void Restart()
        {
            restartRequested = true;
            Shutdown(true);
        }

        /// <summary>
        /// Asks the server for the current update state; its answer shows in the views.
        /// </summary>
        public static void Notify(bool showWindow)
        {
            if (showWindow)
            {
                MainWindow.Instance.ShowAndActivate();
            }
            MainWindow.Instance.ServerClient.CheckForUpdates();
        }

        /// <summary>
        /// Shows the settings page; unless keepTab, on its first (general) tab.
        /// </summary>
        public static void OpenSettings(bool keepTab)
        {
            MainWindow.Instance.ShowAndActivate();
            MainWindow.Instance.MainTabs.SelectedIndex = (int)MainWindow.TabPage.settings;
            if (!keepTab)
            {
                global::Views.MainWindow.Instance.mainTabs.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Shows the main window with the about popup over it.
        /// </summary>
        public static void OpenMainView()
        {
            MainWindow.Instance.ShowAndActivate();
            new global::Views.AboutWindow().PopulateInfo();
        }
    }
}
