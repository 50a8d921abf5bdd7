/*
 * Chooses the user settings at startup and then keeps writing them back to disk. The settings file
 * is tried first, then the fallback file, then a backup copy, and defaults are used if none of
 * these is found. After loading, a 30-minute timer calls SaveSettings, and other code may call it
 * directly too. Both paths share one lock, and they share the IsSettingsLoaded flag, which blocks
 * every save until a load has finished. Initialize has to run before anything reads
 * CurrentSettings, because every load branch sets it and nothing else here does.
 */
using Avalonia.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Timers;
using CyviTra;
using System.IO;

namespace App.Views
{
    /// <summary>
    /// Loads and saves the user settings.
    /// </summary>
    internal class SettingsManager
    {
        /// <summary>
        /// The default width of the main window.
        /// </summary>
        public const int DefaultWindowWidth = 800;
        /// <summary>
        /// The default height of the main window.
        /// </summary>
        public const int DefaultWindowHeight = 450;
        /// <summary>
        /// The directory holding the user settings.
        /// </summary>
        public static DirectoryInfo SettingsDirectory = new DirectoryInfo(Path.Combine(MainWindow.AppDataDirectory.FullName, wa.ResourceKeys.bh()));
        /// <summary>
        /// The fallback user settings file.
        /// </summary>
        public static FileInfo FallbackSettingsFile = new FileInfo(Path.Combine(SettingsDirectory.FullName, wa.ResourceKeys.bI()));
        /// <summary>
        /// The user settings file.
        /// </summary>
        public static FileInfo SettingsFile = new FileInfo(Path.Combine(SettingsDirectory.FullName, wa.ResourceKeys.bi()));
        /// <summary>
        /// True when the user settings are loaded from file.
        /// </summary>
        public static bool IsSettingsLoaded = false;
        /// <summary>
        /// The directory holding the settings backups.
        /// </summary>
        public static DirectoryInfo BackupDirectory = new DirectoryInfo(Path.Combine(MainWindow.AppDataDirectory.FullName, wa.ResourceKeys.bJ()));
        /// <summary>
        /// The backup of the settings file, under the name SaveSettings writes it.
        /// </summary>
        public static FileInfo BackupFile = new FileInfo(Path.Combine(BackupDirectory.FullName, SettingsFile.Name));
        /// <summary>
        /// Maximum age of the settings backup.
        /// </summary>
        public static readonly TimeSpan BackupMaxAge = TimeSpan.FromDays(7);
        /// <summary>
        /// Time between saving the user settings.
        /// </summary>
        public static readonly TimeSpan AutoSaveInterval = TimeSpan.FromMinutes(30);
        /// <summary>
        /// The last time the runtime was added to the user settings.
        /// </summary>
        private static DateTime LastRuntimeUpdate = DateTime.Now;
        /// <summary>
        /// The default settings for loading/saving the user settings
        /// </summary>
        public static readonly JsonSerializerSettings SettingsSerializerOptions = new JsonSerializerSettings()
        {
            ContractResolver = new DefaultContractResolver()
            {
                NamingStrategy = new SnakeCaseNamingStrategy()
            },
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };
        /// <summary>
        /// The user settings for the app
        /// </summary>
        public static UserSettingsProperties CurrentSettings = null;
        /// <summary>
        /// This handles concurrent threads for writing config/user settings to disk.
        /// </summary>
        private static readonly object SettingsLock = new object();

        /// <summary>
        /// Loads the user settings and starts saving them periodically.
        /// </summary>
        public static void Initialize()
        {
            // Loading runs before the timer exists, so the first timed save always sees the load
            // result. Only the backup branch finishes later.
            LoadSettings();
            // 30 minutes gives an interval of 1,800,000 ms. Timers.Timer repeats by default, and
            // Elapsed is raised on a thread-pool thread, which is why SaveSettings takes
            // SettingsLock.
            var saveTimer = new System.Timers.Timer(AutoSaveInterval.TotalMilliseconds);
            saveTimer.Elapsed += (s, d) => SaveSettings();
            saveTimer.Start();
        }

        /// <summary>
        /// Checks to see if the user settings are loaded.
        /// </summary>
        /// <returns></returns>
        public static bool IsLoaded()
        {
            // Both checks are needed. The backup branch sets CurrentSettings to defaults at once
            // but leaves IsSettingsLoaded false until its sync callback runs, so in that window
            // this returns false.
            return SettingsManager.CurrentSettings != null && SettingsManager.IsSettingsLoaded;
        }

        /// <summary>
        /// Figures out what the user settings should be on startup.
        /// </summary>
        private static void LoadSettings()
        {
            // SaveSettings uses the same lock, so a timed or manual save can't run while a source
            // is still being chosen.
            lock (SettingsManager.SettingsLock)
            {
                A.Logger.A(DebugCategory.SETTINGS, wa.ResourceKeys.bD());
                if (!SettingsDirectory.Exists)
                {
                    SettingsDirectory.Create();
                    A.Logger.A(DebugCategory.SETTINGS, wa.ResourceKeys.bd(), (wa.ResourceKeys.BN(), SettingsDirectory.FullName));
                }
                // The file must be both read and deserialized. A settings file that exists but
                // fails to parse falls through to the fallback file instead of stopping the load.
                if (global::Views.FileStore.TryReadFile(SettingsFile, out string settingsJson) == true && global::Views.FileStore.TryDeserializeWithSettings<UserSettingsProperties>(settingsJson, SettingsManager.SettingsSerializerOptions, out object loadedSettings, true) == true)
                {
                    SettingsManager.CurrentSettings = loadedSettings as UserSettingsProperties;
                    SettingsManager.IsSettingsLoaded = true;
                    A.Logger.A(DebugCategory.SETTINGS, wa.ResourceKeys.bE(), (wa.ResourceKeys.BN(), SettingsManager.SettingsFile.FullName));
                }
                else if (global::Views.FileStore.TryReadFile(FallbackSettingsFile, out string fallbackJson) == true && global::Views.FileStore.TryDeserializeWithSettings<UserSettingsProperties>(fallbackJson, SettingsManager.SettingsSerializerOptions, out object fallbackSettings, true) == true)
                {
                    SettingsManager.CurrentSettings = fallbackSettings as UserSettingsProperties;
                    SettingsManager.IsSettingsLoaded = true;
                    A.Logger.A(DebugCategory.SETTINGS, wa.ResourceKeys.be(), (wa.ResourceKeys.BN(), SettingsManager.FallbackSettingsFile.FullName));
                }
                else if (File.Exists(SettingsManager.BackupFile.FullName) == true)
                {
                    A.Logger.A(DebugCategory.SETTINGS, wa.ResourceKeys.bF());
                    SettingsManager.CurrentSettings = new UserSettingsProperties();
                    // The task is not awaited, so the lock is released and startup continues. Its
                    // callback later sets IsSettingsLoaded outside SettingsLock.
                    Task.Factory.StartNew(async () =>
                    {
                        A.Logger.A(DebugCategory.SETTINGS, wa.ResourceKeys.UV());
                        // The null-conditional check covers the time before MainWindow.Instance
                        // exists, because null compared with true counts as not loaded. Each wait
                        // lasts at least 1 ms.
                        while (MainWindow.Instance?.IsLoaded != true)
                        {
                            await Task.Delay(1);
                        }
                        A.Logger.A(DebugCategory.SETTINGS, wa.ResourceKeys.Uv());
                        Dispatcher.UIThread.Invoke(() =>
                        {
                            // The watch is started on the UI thread with the fallback file and the
                            // backup file. Saving is unblocked only when its completion callback
                            // runs.
                            global::Views.FileStore.WatchFileSync(FallbackSettingsFile, BackupFile, () =>
                            {
                                SettingsManager.IsSettingsLoaded = true;
                                A.Logger.A(DebugCategory.SETTINGS, wa.ResourceKeys.Tb());
                            });
                        });
                    });
                }
                else
                {
                    // No source exists, so defaults count as loaded. The next save then creates
                    // SettingsFile from them.
                    SettingsManager.CurrentSettings = new UserSettingsProperties();
                    SettingsManager.IsSettingsLoaded = true;
                    A.Logger.A(DebugCategory.SETTINGS, wa.ResourceKeys.bf());
                }
            }
        }

        /// <summary>
        /// Saves the user settings to file and backs up the file.
        /// </summary>
        public static void SaveSettings()
        {
            lock (SettingsManager.SettingsLock)
            {
                A.Logger.A(DebugCategory.SETTINGS, wa.ResourceKeys.bG());
                // This guard leaves the files untouched while a load is unfinished. It also
                // returns before LastRuntimeUpdate is reset.
                if (SettingsManager.IsSettingsLoaded == false || SettingsManager.CurrentSettings == null)
                {
                    A.Logger.A(DebugCategory.SETTINGS, wa.ResourceKeys.bg());
                    return;
                }
                SettingsManager.CurrentSettings.AppVersionBuild = A.AppInfo.BuildInfo.Build;
                // Runtime adds the time since the last successful save, or since the class was
                // first used. For example, saves at 30 and 60 minutes each add 30 minutes. If
                // saves were skipped by the guard above, the next one that succeeds adds the whole
                // gap.
                SettingsManager.CurrentSettings.TotalRuntime += DateTime.Now.Subtract(SettingsManager.LastRuntimeUpdate);
                SettingsManager.LastRuntimeUpdate = DateTime.Now;
                // The serializer options are the same ones used to load, so the snake_case keys
                // round-trip.
                global::Views.FileStore.WriteFileIfChanged(JsonConvert.SerializeObject(SettingsManager.CurrentSettings, SettingsManager.SettingsSerializerOptions), SettingsManager.SettingsFile);
                // This runs after the write, on SettingsFile, with the seven-day BackupMaxAge and
                // BackupDirectory.
                global::Views.FileStore.BackupFileIfStale(SettingsManager.SettingsFile, SettingsManager.BackupDirectory, BackupMaxAge);
                A.Logger.A(DebugCategory.SETTINGS, wa.ResourceKeys.bH(), (wa.ResourceKeys.BN(), SettingsManager.SettingsFile.FullName));
            }
        }
    }
}
