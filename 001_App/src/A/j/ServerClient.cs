/*
 * The update client behind MainWindow.Instance.ServerClient. CheckForUpdates posts the running
 * version (UpdateAvailableRequestData) to the update server and keeps the answer
 * (UpdateAvailableResponseData) in LastResponse. StartUpdate posts the same request to the update
 * query and saves the package it gets into the app-data folder, raising DownloadProgressChanged as
 * it goes; ApplyUpdate unpacks it and, when asked, starts its first file (the installer). Every
 * change of state is raised through UpdateStatusChanged with the UpdateStatus as sender. While
 * active (from construction until Deactivate or Disconnect) it checks every 30 minutes, and with
 * AutoUpdate on it downloads an available update at once.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;
using App.Views;
using CyviTra;
using CyviTra.Servers.Common;
using Newtonsoft.Json;

namespace A.j
{
    public enum UpdateStatus
    {
        /// <summary>
        /// No answer from the update server (yet).
        /// </summary>
        None,
        Checking,
        UpToDate,
        UpdateAvailable,
        Downloading,
        ReadyToInstall,
        Failed,
        /// <summary>
        /// The update is installed and takes effect on the next start.
        /// </summary>
        Completed,

        // The same states under the names the title-bar button and the licence view use.
        Available = UpdateAvailable,
        Downloaded = ReadyToInstall,
        UpdatedDownloadIsReady = ReadyToInstall,
        Updating = Downloading,
        ExecutingDetect = Checking,
        NoProblem = UpToDate,
        Undetected = None,
        CouldNotDetect = Failed
    }

    public class DownloadProgressArgs : EventArgs
    {
        /// <summary>
        /// Percent of the package received, 0 to 100.
        /// </summary>
        public double Progress;

        public double aP => Progress;
    }

    public partial class ServerClient
    {
        public EventHandler UpdateStatusChanged;

        public EventHandler DownloadProgressChanged;

        public event EventHandler af
        {
            add => UpdateStatusChanged += value;
            remove => UpdateStatusChanged -= value;
        }

        public event EventHandler aF
        {
            add => DownloadProgressChanged += value;
            remove => DownloadProgressChanged -= value;
        }

        public volatile UpdateStatus CurrentUpdateStatus = UpdateStatus.None;

        /// <summary>
        /// The server's answer to the last check, null before the first one arrives.
        /// </summary>
        public UpdateAvailableResponseData LastResponse;

        /// <summary>
        /// The last answer that offered an update.
        /// </summary>
        public UpdateAvailableResponseData UpdateInfo;

        /// <summary>
        /// The package file being downloaded, null when no download runs.
        /// </summary>
        public object CurrentDownload;

        public static TimeSpan CheckInterval = TimeSpan.FromMinutes(30);

        private HttpClient httpClient = new HttpClient();

        private volatile bool active;

        private static string PackageFile => Path.Combine(MainWindow.AppDataDirectory.FullName, "CyviTra-update.zip");

        private static string ExtractFolder => Path.Combine(MainWindow.AppDataDirectory.FullName, "update");

        public ServerClient()
        {
            Activate(false);
        }

        /// <summary>
        /// Starts the periodic check (checking at once when checkNow); a running one carries on.
        /// </summary>
        public void Activate(bool checkNow)
        {
            if (checkNow)
            {
                CheckForUpdates();
            }
            if (active)
            {
                return;
            }
            active = true;
            Task.Factory.StartNew(async delegate
            {
                while (active)
                {
                    await Task.Delay(CheckInterval);
                    if (active)
                    {
                        CheckForUpdates();
                    }
                }
            });
        }

        /// <summary>
        /// Stops the periodic check. The argument is unused, so it also serves as a timer callback.
        /// </summary>
        public void Deactivate(object state)
        {
            active = false;
        }

        /// <summary>
        /// Stops checking and, when cancelPending, drops the requests still running.
        /// </summary>
        public void Disconnect(bool cancelPending)
        {
            Deactivate(null);
            if (cancelPending)
            {
                httpClient.CancelPendingRequests();
            }
        }

        /// <summary>
        /// Checks again, e.g. after the licence changed what the server offers.
        /// </summary>
        public void B()
        {
            CheckForUpdates();
        }

        public void CheckForUpdates()
        {
            Task.Factory.StartNew(delegate
            {
                // A running download or a finished one keeps its state until it is applied.
                if (CurrentDownload != null || CurrentUpdateStatus == UpdateStatus.ReadyToInstall)
                {
                    return;
                }
                SetStatus(UpdateStatus.Checking);
                try
                {
                    string answer = Post(AppInfo.BuildInfo.UpdaterUpdateAvailableQuery, null).ReadAsStringAsync().Result;
                    UpdateAvailableResponseData response = JsonConvert.DeserializeObject<UpdateAvailableResponseData>(answer);
                    LastResponse = response;
                    if (!response.HasUpdateAvailable)
                    {
                        SetStatus(UpdateStatus.UpToDate);
                        return;
                    }
                    UpdateInfo = response;
                    SetStatus(UpdateStatus.UpdateAvailable);
                    if (SettingsManager.CurrentSettings.AutoUpdate)
                    {
                        StartUpdate(null);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(DebugCategory.Unmarked, nameof(CheckForUpdates), ex);
                    SetStatus(UpdateStatus.None);
                }
            });
        }

        /// <summary>
        /// Downloads the update package; buildType asks for another channel than the user's.
        /// </summary>
        public void StartUpdate(ClientBuildType? buildType)
        {
            if (CurrentDownload != null)
            {
                return;
            }
            CurrentDownload = PackageFile;
            Task.Factory.StartNew(delegate
            {
                SetStatus(UpdateStatus.Downloading);
                try
                {
                    HttpContent content = Post(AppInfo.BuildInfo.UpdaterUpdateQuery, buildType);
                    long total = content.Headers.ContentLength ?? 0;
                    using (Stream source = content.ReadAsStream())
                    using (FileStream target = File.Create(PackageFile))
                    {
                        byte[] buffer = new byte[81920];
                        long received = 0;
                        int read;
                        while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            target.Write(buffer, 0, read);
                            received += read;
                            DownloadProgressChanged?.Invoke(this, new DownloadProgressArgs { Progress = total > 0 ? received * 100.0 / total : 0 });
                        }
                    }
                    CurrentDownload = null;
                    SetStatus(UpdateStatus.ReadyToInstall);
                }
                catch (Exception ex)
                {
                    Logger.Log(DebugCategory.Unmarked, nameof(StartUpdate), ex);
                    CurrentDownload = null;
                    SetStatus(UpdateStatus.Failed);
                }
            });
        }

        /// <summary>
        /// Unpacks the downloaded package next to it and, when launchInstaller, starts its first
        /// file. Does nothing before a download has finished.
        /// </summary>
        public void ApplyUpdate(bool launchInstaller)
        {
            if (CurrentUpdateStatus != UpdateStatus.ReadyToInstall || !File.Exists(PackageFile))
            {
                return;
            }
            try
            {
                if (Directory.Exists(ExtractFolder))
                {
                    Directory.Delete(ExtractFolder, true);
                }
                ZipFile.ExtractToDirectory(PackageFile, ExtractFolder);
                File.Delete(PackageFile);
                SetStatus(UpdateStatus.Completed);
                if (launchInstaller)
                {
                    ProcessHelper.StartProcess(Directory.GetFiles(ExtractFolder)[0]);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(DebugCategory.Unmarked, nameof(ApplyUpdate), ex);
                SetStatus(UpdateStatus.Failed);
            }
        }

        /// <summary>
        /// Posts this build's version and identity to the update server under the given query.
        /// </summary>
        private HttpContent Post(string query, ClientBuildType? buildType)
        {
            UpdateAvailableRequestData request = new UpdateAvailableRequestData
            {
                ClientID = TelemetryClient.GetDeviceId(),
                CurrentVersion = AppInfo.BuildInfo,
                RequestedBuildType = buildType ?? (SettingsManager.CurrentSettings.BetaUpdates ? ClientBuildType.Beta : AppInfo.BuildInfo.GetBuildType()),
                Platform = OperatingSystem.IsWindows() ? ClientPlatform.Windows : (OperatingSystem.IsMacOS() ? ClientPlatform.MacOS : ClientPlatform.Unknown),
                Distributor = DeviceMonitor.IsEnabled() ? ClientDistributor.GitHub : ClientDistributor.Native,
                ProClient = LicenseManager.IsLicensed(),
            };
            string address = ServerAddress.Resolve(AppInfo.BuildInfo.UpdateServerURL + query);
            HttpResponseMessage response = httpClient.PostAsync(address, new StringContent(JsonConvert.SerializeObject(request))).Result;
            response.EnsureSuccessStatusCode();
            return response.Content;
        }

        private void SetStatus(UpdateStatus status)
        {
            CurrentUpdateStatus = status;
            UpdateStatusChanged?.Invoke(status, null);
        }
    }
}
