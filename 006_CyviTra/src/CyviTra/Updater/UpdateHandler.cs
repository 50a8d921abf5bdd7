using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using YamlDotNet.Serialization;

namespace CyviTra.Updater
{
    public static class UpdateHandler
    {
        public static UpdaterUserSettings Settings;

        /// The updater version of the current app version.
        public const int CurrentAppVersion = VersionInfo.CurrentBuild;

        static TimeSpan UpdateCheckFrequency = TimeSpan.FromMinutes(30);
        static DirectoryInfo WorkingDirectory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);

        public static WebClient Client = new WebClient();

        /// Used to deserialize version information.
        private static IDeserializer Deserializer = new DeserializerBuilder().IgnoreUnmatchedProperties().Build();
        
        public static VersionInfo LastCheckedUpdate = VersionInfo.Current;
        public static UpdateStatus LastUpdateStatus = UpdateStatus.UpToDate;

        public static bool UpdateIsDownloading = false;

        /// Indicates that the update has already occured, so another update should not be attempted until the app is restarted.
        public static bool HasTriedUpdate = false;

        public static EventHandler UpdateStatusChanged;


        private static volatile bool DoUpdateCheck = true;

        public static string UpdateFileName = Path.Combine(WorkingDirectory.FullName, "CyviTra-update.exe");
        public static string ZippedFileName = Path.Combine(WorkingDirectory.FullName, "CyviTra-update.zip");
        public static string ExtractFolder = Path.Combine(WorkingDirectory.FullName, "extract");
        public static string BackupFileName = Path.Combine(WorkingDirectory.FullName, "CyviTra-backup.BAK");
        public static string MainFileName = Path.Combine(WorkingDirectory.FullName, "CyviTra.exe");

        public enum UpdateStatus
        {
            NoConnection,
            UpToDate,
            UpdateAvailable,
            UpdateDownloading,
            UpdateDownloaded,
            UpdateDownloadFailed
        }
        
        public static void Initiate(Func<CyviTra.Updater.UpdaterLicenseInfo> updateLicenseInfoFunction)
        {
            Settings = UpdaterUserSettings.Instance;
            if (Settings == null) throw new NullReferenceException();
            
            UpdaterLicenseInfo.RequestInfo = updateLicenseInfoFunction;

            CheckForUpdateLoop();
            CleanExtractionFiles();
            CleanUpdateFile();
        }

        /// Disables future update cycles.
        public static void Disable()
        {

            DoUpdateCheck = false;
        }

        /// Starts the update loop to check for updates.
        public static void CheckForUpdateLoop()
        {
            Task.Factory.StartNew(() =>
            {
                while (DoUpdateCheck)
                {
                    CheckForUpdate();
                    Thread.Sleep((int)UpdateCheckFrequency.TotalMilliseconds);
                }
            });
        }
        
        /// Changes the update status.
        private static void ChangeUpdateStatus(UpdateStatus status)
        {
            LastUpdateStatus = status;
            UpdateStatusChanged?.Invoke(status, null);
        }

        /// Check to see if app needs updating.
        public static void CheckForUpdate()
        {
            Task.Factory.StartNew(() =>
            {
                // If has already updated, do not check again
                if (HasTriedUpdate) return;
                
                // Get latest version
                VersionInfo latest = CheckLatestVersion();
                
                // No connection, abort
                if (latest == null)
                {
                    ChangeUpdateStatus(UpdateStatus.NoConnection);
                    return;
                }

                // Check if update is needed
                if (ShouldUpdate(latest))
                {
                    LastCheckedUpdate = latest;
                    ChangeUpdateStatus(UpdateStatus.UpdateAvailable);

                    // Check if automatic updating is enabled
                    if (shouldAutoUpdate())
                    {
                        TryUpdate();
                    }
                }
                else
                {
                    ChangeUpdateStatus(UpdateStatus.UpToDate);
                }
            });
        }

        /// Checks to see what the latest version of the app is.
        public static VersionInfo CheckLatestVersion()
        {
            try
            {
                string versionData = Client.DownloadStringTaskAsync(GetUpdateVersionURL()).Result;
                VersionInfo version = Deserializer.Deserialize<VersionInfo>(versionData);
                return version;
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp);
            }
            return null;
        }

        /// Checks to see if the app needs to update.
        public static bool ShouldUpdate(VersionInfo version)
        {
            // If has already updated, do not update again
            if (HasTriedUpdate) return false;

            UpdaterLicenseInfo license = UpdaterLicenseInfo.GetLicenseInfo();
            if (license != null && !license.IsProClient && license.IsProActivated && license.OnlineAuthentication != UpdaterLicenseInfo.OnlineAuthenticationStatus.Invalid)
            {
                // current free client that should be a pro
                // always swap back to pro

                return version != null;
            }

            // If the version differs from the current version, it is out of date.
            bool isNewVersion = (version != null) && (version != VersionInfo.Current);
            return isNewVersion;
        }


        public static bool shouldAutoUpdate()
        {
            UpdaterLicenseInfo license = UpdaterLicenseInfo.GetLicenseInfo();
            bool isPendingLicenseConversion = license.IsProClient && !license.IsProActivated;
            // Check to see if user has turned on Auto Update in settings
            bool autoUpdateIsEnabled = (!Settings.HasLoadedSettings()) ? false : Settings.GetAutoUpdate();
            // Auto Update if enabled and no license conversion is pending
            return (autoUpdateIsEnabled && !isPendingLicenseConversion);
        }


        public static string GetUpdateVersionURL()
        {
            UpdaterLicenseInfo licenseInfo = UpdaterLicenseInfo.GetLicenseInfo();

            var builder = new UriBuilder(VersionInfo.Current.UpdateServerURL);
            builder.Query = 
                VersionInfo.Current.UpdaterVersionQuery +
                "&beta=" + Settings.GetBetaUpdates() +
                "&pro=" + licenseInfo.IsProActivated +
                "&current_version=" + CurrentAppVersion +
                "&id=" + Uri.EscapeDataString(UpdaterUserSettings.Instance.GetDataCollectionID());

            return builder.ToString();
        }

        public static string GetUpdateDownloadURL(bool? getPro = null, bool? getBeta = null)
        {
            UpdaterLicenseInfo licenseInfo = UpdaterLicenseInfo.GetLicenseInfo();

            bool queryBeta = getBeta ?? Settings.GetBetaUpdates();
            bool queryPro = getPro ?? licenseInfo.IsProActivated;

            var builder = new UriBuilder(VersionInfo.Current.UpdateServerURL);
            builder.Query = 
                VersionInfo.Current.UpdaterUpdateQuery + 
                "&beta=" + queryBeta + 
                "&pro=" + queryPro + 
                "&current_version=" + CurrentAppVersion  +
                "&id=" + Uri.EscapeDataString(UpdaterUserSettings.Instance.GetDataCollectionID());

            return builder.ToString();
        }

        /// Tries to update the app using built in updater and replace main exe with updated version.
        /// Returns true if an update is attempted.
        public static bool TryUpdate()
        {
            Task.Factory.StartNew(() =>
            {
                CleanExtractionFiles();
                try
                {
                    HasTriedUpdate = true;
                    UpdateIsDownloading = true;
                    Console.WriteLine("downloading update...");
                    ChangeUpdateStatus(UpdateStatus.UpdateDownloading);

                    UpdaterLicenseInfo licenseInfo = UpdaterLicenseInfo.GetLicenseInfo();
                    // If we need to update to Pro, pass in the license key
                    if (licenseInfo != null && licenseInfo.IsProActivated && licenseInfo.OnlineAuthentication != UpdaterLicenseInfo.OnlineAuthenticationStatus.Invalid)
                    {
                        DownloadProVersion(licenseInfo);
                    }
                    else
                    {
                        DownloadFreeVersion();
                    }
                    Console.WriteLine("download complete.");
                    Console.WriteLine("Extracting files...");
                    ExtractUpdate();
                    Console.WriteLine("extraction complete.");
                    ChangeUpdateStatus(UpdateStatus.UpdateDownloaded);
                    UpdateIsDownloading = false;
                }
                catch (Exception exp)
                {
                    Console.WriteLine(exp);
                    UpdateIsDownloading = false;
                    ChangeUpdateStatus(UpdateStatus.UpdateDownloadFailed);
                    return false;
                }

                if (!File.Exists(UpdateFileName))
                {
                    Console.WriteLine("update failed to download.");
                    ChangeUpdateStatus(UpdateStatus.UpdateDownloadFailed);

                    CleanExtractionFiles();
                    CleanUpdateFile();
                    return false;
                }
                return true;
            });
            return false;
        }
        
        /// Downloads and installs the free version to the target folder, waiting for completion.
        public static void DownloadFreeVersion()
        {
            var updateURL = GetUpdateDownloadURL(getPro: false).ToString();
            Client.DownloadFileTaskAsync(updateURL, ZippedFileName).Wait();
        }

        /// Downloads and installs the pro version to target folder path, with the given license key, waiting for completion.
        public static void DownloadProVersion(UpdaterLicenseInfo license)
        {
            // Build JSON
            JObject json = new JObject();
            json.Add("License", JToken.FromObject(license.LicenseKey));
            json.Add("HardwareID", JToken.FromObject(license.HardwareID));
            json.Add("LicenseFile", JToken.FromObject(HttpUtility.JavaScriptStringEncode(license.LicenseFile)));
            // Make post request
            var updateURL = GetUpdateDownloadURL().ToString();
            string tempURL = Client.UploadString(updateURL, json.ToString());

            // Download result
            Client.DownloadFileTaskAsync(tempURL, ZippedFileName).Wait();
        }

        /// Extracts the downloaded CyviTra.exe, replacing existing file.
        public static void ExtractUpdate()
        {
            ZipFile.ExtractToDirectory(ZippedFileName, ExtractFolder);
            var directory = new DirectoryInfo(ExtractFolder);
            directory.GetFiles()[0].MoveTo(UpdateFileName);
            CleanExtractionFiles();
        }

        /// Removes files left from extraction process.
        public static void CleanExtractionFiles()
        {
            try
            {
                if (File.Exists(ZippedFileName)) File.Delete(ZippedFileName);
                if (Directory.Exists(ExtractFolder)) Directory.Delete(ExtractFolder, true);
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp);
            }
        }

        /// Removes updater files.
        public static void CleanUpdateFile()
        {
            try
            {
                if (File.Exists(UpdateFileName)) File.Delete(UpdateFileName);
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp);
            }
        }

        public static void CleanBackupFile()
        {
            try
            {
                if (File.Exists(BackupFileName)) File.Delete(BackupFileName);
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp);
            }
        }

        /// Swaps the old exe with the new one.
        public static void InstallFiles()
        {
            if (!File.Exists(UpdateFileName)) return;
            CleanBackupFile();
            Task installTask = Task.Factory.StartNew(() =>
            {
                try
                {
                    File.Move(MainFileName, BackupFileName);
                    File.Move(UpdateFileName, MainFileName);
                }
                catch (Exception exp)
                {
                    Console.WriteLine(exp);
                }
            });
            Thread.Sleep(1000);
            while (File.Exists(UpdateFileName) && !installTask.IsCompleted) Thread.Sleep(100);
        }
    }
}
