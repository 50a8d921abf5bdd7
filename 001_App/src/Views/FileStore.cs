/*
 * Reads, compares, writes, backs up and deserializes settings files, with all file access
 * serialized through the shared FileLock. Writes are skipped when the content is unchanged and
 * retried when they fail, and backups are refreshed only when they are old. The JSON helpers turn
 * exceptions and null results into a false return. WatchFileSync shows a window with choices and
 * acts on the user's pick when the window is dismissed.
 */
using System;
using System.IO;
using App.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using wa;

namespace Views
{
    internal class FileStore
    {
        /// <summary>
        /// Used by every method here. Monitor locks are reentrant, so FileContentMatches can hold
        /// this lock while TryReadFile takes it again.
        /// </summary>
        public static object FileLock = new object();

        /// <summary>
        /// There are three outcomes. OptionOne calls MainApp.A(). OptionTwo backs up sourceFile
        /// next to itself with the ResourceKeys.tJ() suffix, overwrites it with targetFile and
        /// calls MainApp.A(). Any other choice makes the same backup and then runs onComplete.
        /// </summary>
        public static void WatchFileSync(FileInfo sourceFile, FileInfo targetFile, System.Action onComplete)
        {
            var file = new FileInfoWindow(sourceFile);
            file.Dismissed += (o, _) =>
            {
                if (file.OptionOne.IsChecked.Value)
                {
                    MainApp.A();
                }
                else if (file.OptionTwo.IsChecked.Value)
                {
                    if (File.Exists(sourceFile.FullName))
                    {
                        File.Copy(sourceFile.FullName, sourceFile.FullName + ResourceKeys.tJ(), true);
                    }

                    // The directory is created after the backup check, so copying targetFile still
                    // works when sourceFile's folder is missing.
                    if (!Directory.Exists(sourceFile.Directory.FullName))
                    {
                        Directory.CreateDirectory(sourceFile.Directory.FullName);
                    }

                    File.Copy(targetFile.FullName, sourceFile.FullName, true);
                    MainApp.A();
                }
                else
                {
                    if (File.Exists(sourceFile.FullName))
                    {
                        File.Copy(sourceFile.FullName, sourceFile.FullName + ResourceKeys.tJ(), true);
                    }

                    onComplete?.Invoke();
                }
            };
            file.ShowCentered();
        }

        public static bool FileContentMatches(FileInfo file, string content)
        {
            lock (FileLock)
            {
                if (TryReadFile(file, out var str))
                {
                    return content == str;
                }

                return false;
            }
        }

        /// <summary>
        /// If the file is missing or cannot be read, content stays ResourceKeys.a() and the method
        /// returns false; read errors are also logged.
        /// </summary>
        public static bool TryReadFile(FileInfo file, out string content)
        {
            content = ResourceKeys.a();
            if (!File.Exists(file.FullName))
            {
                return false;
            }

            try
            {
                lock (FileLock)
                {
                    content = File.ReadAllText(file.FullName);
                    return true;
                }
            }
            catch (Exception ex)
            {
                ErrorReporter.Log(ex, true);
                return false;
            }
        }

        /// <summary>
        /// Each failure is followed by a 50 ms pause and another try. Failures with count 0 through
        /// 10 are logged and retried; the twelfth failure rethrows, after about 550 ms of waiting
        /// in total.
        /// </summary>
        public static void WriteFileIfChanged(string content, FileInfo file)
        {
            if (FileContentMatches(file, content))
            {
                return;
            }
            bool flag = true;
            int count = 0;
            while (flag)
            {
                try
                {
                    lock (FileLock)
                    {
                        if (!file.Directory.Exists)
                        {
                            file.Directory.Create();
                        }

                        File.WriteAllText(file.FullName, content);
                    }
                    flag = false;
                }
                catch (Exception ex)
                {
                    if (count > 10)
                    {
                        throw;
                    }
                    ErrorReporter.Log(ex, true);
                    count++;
                    System.Threading.Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// Returns true whenever the backup step completes, whether or not a copy was made. With
        /// maxAge of one day, a backup written three hours ago is left as it is; with no backup, or
        /// one two days old, the file is copied over it.
        /// </summary>
        public static bool BackupFileIfStale(FileInfo file, DirectoryInfo backupDir, TimeSpan maxAge)
        {
            if (!File.Exists(file.FullName))
            {
                return false;
            }

            try
            {
                lock (FileLock)
                {
                    if (!backupDir.Exists)
                    {
                        backupDir.Create();
                    }

                    var dest = new FileInfo(Path.Combine(backupDir.FullName, file.Name));
                    if (!File.Exists(dest.FullName) || DateTime.Now.Subtract(dest.LastWriteTime) > maxAge)
                    {
                        File.Copy(file.FullName, dest.FullName, true);
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                ErrorReporter.Log(ex, true);
                return false;
            }
        }

        /// <summary>
        /// The result is typed as object, so callers cast it to T. A JSON null literal deserializes
        /// to null and returns false without an exception.
        /// </summary>
        public static bool TryDeserializeWithSettings<T>(string json, JsonSerializerSettings settings, out object result, bool logErrors = false)
        {
            try
            {
                result = JsonConvert.DeserializeObject<T>(json, settings);
                if (result != null)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                result = null;
                if (logErrors)
                {
                    ErrorReporter.Log(ex, true);
                }

                return false;
            }
        }

        /// <summary>
        /// Same contract as TryDeserializeWithSettings, except the converters are passed directly
        /// instead of through a settings object.
        /// </summary>
        public static bool TryDeserializeWithConverters<T>(string json, JsonConverter[] converters, out object result, bool logErrors = false)
        {
            try
            {
                result = JsonConvert.DeserializeObject<T>(json, converters);
                if (result != null)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                result = null;
                if (logErrors)
                {
                    ErrorReporter.Log(ex, true);
                }

                return false;
            }
        }

        /// <summary>
        /// JObject.Parse accepts only a JSON object, so arrays, scalar values and invalid text all
        /// return false with result set to null.
        /// </summary>
        public static bool TryParseJson(string json, out JObject result, bool logErrors = false)
        {
            try
            {
                result = JObject.Parse(json);
                if (result != null)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                result = null;
                if (logErrors)
                {
                    ErrorReporter.Log(ex, false);
                }

                return false;
            }
        }
    }
}
