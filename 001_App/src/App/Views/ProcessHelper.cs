/*
 * Finds running processes by a normalized name prefix, maps processes to their platform
 * counterparts on Windows and macOS, waits for processes to exit, and starts programs or external
 * targets. GetProcessesByName keeps a short-lived cache per name, shared by all callers, and
 * IsAnyProcessRunning reads through it, so repeated checks within one second do not rescan the
 * process list. On other operating systems the methods return null or do nothing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using A;
using wa;

namespace App.Views
{
    internal class ProcessHelper
    {
        /// <summary>
        /// Maximum age of a ProcessCache entry, in milliseconds.
        /// </summary>
        public const int CacheMilliseconds = 1000;
        
        /// <summary>
        /// Keyed by normalized name; the concurrent dictionary lets callers on several threads read
        /// and replace entries.
        /// </summary>
        private static readonly ConcurrentDictionary<string, (DateTime timestamp, Process[] processes)> ProcessCache = new();
        
        /// <summary>
        /// A lookup at t=0 scans the process list and stores the result. A lookup of the same name
        /// at t=400 ms returns that same array, and one at t=1200 ms scans again. Matching is by
        /// prefix after normalization, so "ab" also matches "abc". Within the cache window, every
        /// caller receives the same Process objects.
        /// </summary>
        public static Process[] GetProcessesByName(string name)
        {
            name = NameNormalizer.A(name);
            if (ProcessCache.TryGetValue(name, out var cached))
            {
                if (DateTime.Now.Subtract(cached.timestamp).TotalMilliseconds < CacheMilliseconds)
                {
                    return cached.processes;
                }
            }
            var matches = new List<Process>();
            foreach (var process in Process.GetProcesses())
            {
                if (NameNormalizer.A(process.ProcessName).StartsWith(name))
                {
                    matches.Add(process);
                }
            }
            var result = matches.ToArray();
            ProcessCache[name] = (DateTime.Now, result);
            return result;
        }

        public static Process FindProcessByName(string name)
        {
            return App.Updater.ProcessLookup.FindProcessByName(name);
        }

        public static Process GetProcessById(int id)
        {
            return App.Updater.ProcessLookup.FindProcessById(id);
        }

        public static bool IsAnyProcessRunning(string[] names)
        {
            foreach (var name in names)
            {
                var processes = GetProcessesByName(name);
                if (processes.Count() > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns false when the platform cannot supply the current process. Otherwise returns
        /// true if its normalized name starts with any normalized entry of names.
        /// </summary>
        public static bool IsCurrentProcessNamed(string[] names)
        {
            var current = GetCurrentPlatformProcess();
            var currentName = current == null ? null : NameNormalizer.A(current.ProcessName);
            if (currentName == null)
            {
                return false;
            }

            foreach (var name in names)
            {
                if (currentName.StartsWith(NameNormalizer.A(name)))
                {
                    return true;
                }
            }

            return false;
        }

        public static Process GetPlatformProcess(Process process)
        {
            if (OperatingSystem.IsWindows())
            {
                return Z.B(process);
            }
            else if (OperatingSystem.IsMacOS())
            {
                return S.a(process);
            }
            return null;
        }

        public static Process GetCurrentPlatformProcess()
        {
            if (OperatingSystem.IsWindows())
            {
                return GetPlatformProcess(Z.C());
            }
            else if (OperatingSystem.IsMacOS())
            {
                return GetPlatformProcess(S.a());
            }
            return null;
        }

        /// <summary>
        /// Returns at once for a null or already-exited process. On Windows the awaited Z.A call
        /// receives a callback that sends a media-pause key through KeySimulator.
        /// </summary>
        public static async Task WaitForProcessExitAsync(Process process)
        {
            if (process == null || process.HasExited)
            {
                return;
            }

            if (OperatingSystem.IsWindows())
            {
                await Z.A(process, () =>
                {
                    KeySimulator.SendKeys(new List<SharpHook.Data.KeyCode>() { SharpHook.Data.KeyCode.VcMediaPause }, CyviTra.KeyAction.UP, 50, 2, null, true);
                });
            }
            else if (OperatingSystem.IsMacOS())
            {
                S.A(process);
            }
        }

        /// <summary>
        /// A path beginning with ResourceKeys.fI() is launched through the shell without a file
        /// check; any other path must exist as a file. A null or missing path returns null, and so
        /// does a failed start, which is also written to the console. The caller owns the returned
        /// Process.
        /// </summary>
        public static Process StartProcess(string path, string arguments = "")
        {
            if (path == null) return null;
            var useShell = path.StartsWith(ResourceKeys.fI());
            if (useShell || File.Exists(path))
            {
                try
                {
                    var process = new Process();
                    process.StartInfo.FileName = path;
                    process.StartInfo.Arguments = arguments;
                    if (useShell)
                    {
                        process.StartInfo.UseShellExecute = true;
                    }
                    process.Start();
                    return process;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// The command line is built from resource strings around target, with no check on target.
        /// The alternate flag chooses between two of those strings, on Windows only.
        /// </summary>
        public static void LaunchExternalTarget(string target, bool alternate = false)
        {
            if (OperatingSystem.IsWindows())
            {
                Process.Start(ResourceKeys.fi(), ResourceKeys.Df() + (alternate ? ResourceKeys.fj() : ResourceKeys.fJ()) + ResourceKeys.fK() + target);
            }
            else if (OperatingSystem.IsMacOS())
            {
                Process.Start(ResourceKeys.fj(), ResourceKeys.fk() + target + ResourceKeys.eK());
            }
        }
    }
}
