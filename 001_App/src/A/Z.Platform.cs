/*
 * Windows helpers: start with the system through the user's Run key, install check, shortcut
 * creation through the shell, the foreground process and waiting for a process to end. Windows
 * only.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.Win32;
using wa;

namespace A
{
    public static partial class Z
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// Starts the executable at sign-in.
        /// </summary>
        public static void A(string exePath)
        {
            using RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKey);
            key.SetValue(ResourceKeys.M(), "\"" + exePath + "\"");
        }

        /// <summary>
        /// Stops starting at sign-in.
        /// </summary>
        public static void c()
        {
            using RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey, true);
            key?.DeleteValue(ResourceKeys.M(), false);
        }

        /// <summary>
        /// Whether the program is installed: its install folder exists.
        /// </summary>
        public static bool B() => global::Views.InstallLocationManager.ProgramInstallDir.Exists;

        /// <summary>
        /// Writes a shell shortcut at shortcut that starts target.
        /// </summary>
        public static void A(FileInfo shortcut, FileInfo target)
        {
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
            dynamic link = shell.CreateShortcut(shortcut.FullName);
            link.TargetPath = target.FullName;
            link.WorkingDirectory = target.DirectoryName;
            link.Save();
        }

        /// <summary>
        /// On Windows a process is its own platform process.
        /// </summary>
        public static Process B(Process process) => process;

        /// <summary>
        /// The process that owns the foreground window, or null.
        /// </summary>
        public static Process C()
        {
            GetWindowThreadProcessId(GetForegroundWindow(), out uint id);
            try
            {
                return id == 0 ? null : Process.GetProcessById((int)id);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Runs onExit once the process has ended.
        /// </summary>
        public static async Task A(Process process, Action onExit)
        {
            await process.WaitForExitAsync();
            onExit();
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr window, out uint processId);
    }
}
