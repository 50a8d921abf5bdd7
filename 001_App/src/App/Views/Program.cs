/*
 * Starts the desktop app. It fixes the culture to invariant, lets only one process run, moves the
 * data directory into place if needed, loads the settings and then hands control to Avalonia's
 * classic desktop lifetime. A second launch on Windows forwards its arguments to the running
 * instance and exits. Any exception that escapes startup is passed to ErrorReporter.Log.
 */
using A;
using Avalonia;
using Avalonia.Controls;
using System;
using System.Globalization;
using CyviTra;
using wa;
using System.Threading;

namespace App.Views
{
    internal class Program
    {
        public static string[] Args;
        /// <summary>
        /// A named mutex is visible to every process on the machine, which is what lets a second
        /// launch detect the first.
        /// </summary>
        public static Mutex SingleInstanceMutex = new Mutex(true, ResourceKeys.Cc());

        // The main entry point for the application.
        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                // The invariant culture makes numbers and dates format the same on every machine,
                // for example with a decimal point rather than a comma.
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
                CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
                Args = args;

                // We need to check if the application is already running before starting.
                // If so, then we send a message to that process to parse the given arguments and open from there
                // so that we always only have a single process.
                if (!EnsureSingleInstance())
                {
                    return;
                }

                // Runs only when AppDataDirectory does not exist yet, so the move happens at most
                // once.
                if (!MainWindow.AppDataDirectory.Exists && MainWindow.ParentDataDirectory.Exists)
                {
                    System.IO.Directory.Move(MainWindow.ParentDataDirectory.FullName, MainWindow.AppDataDirectory.FullName);
                }

                // Settings must be loaded before the app is built, because ShowInDock is read from
                // them.
                SettingsManager.Initialize();
                BuildAvaloniaApp().With(new MacOSPlatformOptions()
                {
                    ShowInDock = SettingsManager.CurrentSettings.ShowInDock
                }).StartWithClassicDesktopLifetime(args);
            }
            catch (Exception e)
            {
                ErrorReporter.Log(e, false);
            }
        }

        // Avalonia configuration, don't remove; also used by visual designer.
        public static AppBuilder BuildAvaloniaApp()
            => AppBuilder.Configure<MainApp>()
                .UsePlatformDetect()
                .WithInterFont()
                .LogToTrace();

        /// <summary>
        /// WaitOne with a zero timeout returns at once; an abandoned mutex counts as acquired. A
        /// second instance on platforms other than Windows just returns false.
        /// </summary>
        public static bool EnsureSingleInstance()
        {
            bool isOnlyInstance = false;
            try
            {
                isOnlyInstance = SingleInstanceMutex.WaitOne(TimeSpan.Zero, true);
            }
            catch (AbandonedMutexException)
            {
                // The mutex was abandoned (i.e previous process crashed
                isOnlyInstance = true;
            }

            if (isOnlyInstance)
            {
                SingleInstanceMutex.ReleaseMutex();
                return true;
            }
            else
            {
                if (OperatingSystem.IsWindows())
                {
                    // The arguments are joined with a resource-key separator into a single message
                    // string.
                    IpcMessenger.Send(IpcMessenger.COYOTE_WM.WM_MESSAGE_RECEIVED_ARGS, NameNormalizer.Join(Args, ResourceKeys.BH()));
                }
                return false;
            }
        }
    }
}
