/*
 * Runs the tests in the program's own Avalonia application, headless, with every folder the program
 * writes to (settings, data, scripts) and every stand-in file (virtual MIDI ports, the key hook's events, simulated keys)
 * moved into one fresh temporary folder before any of the program's classes is touched.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Xunit;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using App.Views;
using App.Views2;
using CyviTra.Tests;

[assembly: AvaloniaTestApplication(typeof(TestApp))]
// One application for the whole run, as the program has: its background threads (devices, OSC,
// timers) post to the UI thread at any time, which a reset between tests would race with.
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyviTra.Tests
{
    public static class TestApp
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "cyvitra-tests-" + Environment.ProcessId);

        [ModuleInitializer]
        internal static void MoveFolders()
        {
            Directory.CreateDirectory(Path.Combine(Root, "midi"));
            Environment.SetEnvironmentVariable("HOME", Root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            Environment.SetEnvironmentVariable("CYVITRA_MIDI_DIR", Path.Combine(Root, "midi"));
            Environment.SetEnvironmentVariable("CYVITRA_HOOK_OUTPUT", Path.Combine(Root, "simulated.txt"));
            File.WriteAllText(Path.Combine(Root, "hook.in"), "");
            Environment.SetEnvironmentVariable("CYVITRA_HOOK_EVENTS", Path.Combine(Root, "hook.in"));
            // The program's UI thread never stops, but the test session's stops between tests and
            // while a test waits; the program's timers then block a pool thread each (FrameScheduler
            // sixty times a second) until it runs again, and the runner must still find a thread.
            ThreadPool.SetMinThreads(1000, 1000);
        }

        /// <summary>
        /// As Program.Main, with no start argument and with the Inter font: the settings are loaded before the application is built.
        /// </summary>
        public static AppBuilder BuildAvaloniaApp()
        {
            Program.Args = Array.Empty<string>();
            SettingsManager.Initialize();
            return AppBuilder.Configure<MainApp>().UseSkia().WithInterFont().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
        }
    }

    /// <summary>
    /// What the tests do to the program's views, as the user would.
    /// </summary>
    public static class ViewActions
    {
        public static void Click(Control control) =>
            control.RaiseEvent(new RoutedEventArgs(control is MenuItem ? MenuItem.ClickEvent : Button.ClickEvent));

        /// <summary>
        /// Runs the UI thread's layout and jobs (other threads post back to it) until done or time is up.
        /// </summary>
        public static bool WaitFor(Func<bool> done, int milliseconds = 3000, int step = 10)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!done() && clock.ElapsedMilliseconds < milliseconds)
            {
                MainWindow.Instance?.UpdateLayout();
                Dispatcher.UIThread.RunJobs();
                Thread.Sleep(step);
            }
            return done();
        }

        /// <summary>
        /// The first control of type T, meeting match, in a window that open opens.
        /// </summary>
        public static T Opened<T>(Action open, Func<T, bool> match = null) where T : Control
        {
            T found = null;
            using (Window.WindowOpenedEvent.AddClassHandler<FloatingWindow>((w, e) => found ??= w.GetLogicalDescendants().OfType<T>().FirstOrDefault(match ?? (_ => true))))
            {
                open();
                Dispatcher.UIThread.RunJobs();
            }
            Assert.NotNull(found);
            return found;
        }
    }
}
