/*
 * Builds a support panel that sets itself up only for three build types and then fills a text
 * block with OS and runtime details. Each button handler does one job on its own: it opens a view
 * or window, starts a process on a file or folder, deletes or toggles files, or shuts down or
 * restarts the app. The handlers share no state with each other except the static Instance and the
 * main window's singletons.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

using A;
using App.Model;
using App.Views;
using CyviTra.Servers.Common;

using wa;

namespace Views;

public partial class SupportWindow : UserControl
{
    /// <summary>
    /// Set only by a constructor whose build-type check passes, so the last such panel to be built
    /// wins.
    /// </summary>
    public static SupportWindow Instance;

    private string? crashProbe;

    public SupportWindow()
    {
        // For any other build type, InitializeComponent never runs, so no named controls are
        // created and Instance is left as it was.
        if (AppInfo.BuildInfo.BuildType == ResourceKeys.bc() || AppInfo.BuildInfo.BuildType == ResourceKeys.jz() || AppInfo.BuildInfo.BuildType == ResourceKeys.bC())
        {
            // This must run before ShowSystemInfo, because it creates VersionText.
            InitializeComponent();
            ShowSystemInfo();

            Instance = this;
        }
    }

    public void Refresh()
    {
    }

    private void ShowSystemInfo()
    {
        OperatingSystem? os = Environment.OSVersion;

        // Platform, major, minor, build and service pack are joined with the same separator, then
        // the runtime description is added. For example, Windows 10.0.19045 gives Win32NT, 10, 0
        // and 19045 in that order.
        VersionText.Text = ResourceKeys.lV() + os.Platform.ToString() + ResourceKeys.BH() + os.Version.Major.ToString() + ResourceKeys.BH() + os.Version.Minor.ToString() + ResourceKeys.BH() + os.Version.Build.ToString() + ResourceKeys.BH() + os.ServicePack + ResourceKeys.lv() + MainApp.RuntimeDescription + ResourceKeys.lW();
    }

    private void OnCrashTestClick(object? sender, RoutedEventArgs e)
    {
        // Reading Length while the field is null throws NullReferenceException. The ! only
        // silences the nullable warning and adds no check.
        _ = crashProbe!.Length;
    }

    private void OnShowProAnnouncementClick(object? sender, RoutedEventArgs e)
    {
        new AnnouncementView(AppInfo.BuildInfo, true).ShowCentered();
    }

    private void OnShowFreeAnnouncementClick(object? sender, RoutedEventArgs e)
    {
        new AnnouncementView(AppInfo.BuildInfo, false).ShowCentered();
    }

    private void OnStartOnboardingClick(object? sender, RoutedEventArgs e)
    {
        new OnboardingProgress().Reset();
        MainWindow.Instance.AddUserControl(new OnboardingView(), false);
    }
    
    private void OnActivationClick(object? sender, RoutedEventArgs e)
    {
        // When the monitor is enabled, a dialog is shown and the activation window is never
        // opened.
        if(DeviceMonitor.IsEnabled())
        {
            new DialogView().Show();
            return;
        }

        new LicenseActivationView(LicenseManager.CreateLicenseSettings().KeyProvider.Invoke()).ShowActivationWindow();
    }
    
    private void OnFileInfoClick(object? sender, RoutedEventArgs e)
    {
        new FileInfoWindow(SettingsManager.FallbackSettingsFile).ShowCentered();
    }

    private void OnNoOpClick(object? sender, RoutedEventArgs e)
    {

    }

    private void OnUpdateClick(object? sender, RoutedEventArgs e)
    {
        // On other platforms this click does nothing.
        if (OperatingSystem.IsWindows())
        {
            Updater.Install(MainWindow.Instance.ServerClient.UpdateInfo.NewVersion.Build, SettingsManager.CurrentSettings.BetaUpdates);
        }
    }

    private void OnOpenLicenseFilesClick(object? sender, RoutedEventArgs e)
    {
        foreach (string path in LicenseManager.LicenseFilePaths)
        {
            // Paths that don't exist are skipped, and each existing file gets its own process.
            if (new FileInfo(path).Exists)
            {
                Process.Start(ResourceKeys.fi(), ResourceKeys.lw() + path);
            }
        }
    }

    private void OnNoOpSecondClick(object? sender, RoutedEventArgs e)
    {

    }

    private void OnOpenBackupFolderClick(object? sender, RoutedEventArgs e)
    {
        Process.Start(ResourceKeys.fi(), ResourceKeys.lw() + SettingsManager.BackupDirectory);
    }

    private void OnDeleteBackupsClick(object? sender, RoutedEventArgs e)
    {
        // The existence check avoids the DirectoryNotFoundException that Directory.Delete throws.
        // The recursive flag removes the folder together with everything in it.
        if (Directory.Exists(SettingsManager.BackupDirectory.FullName))
        {
            Directory.Delete(SettingsManager.BackupDirectory.FullName, true);
        }
    }

    private void OnOpenAppDataClick(object? sender, RoutedEventArgs e)
    {
        Process.Start(ResourceKeys.fi(), MainWindow.AppDataDirectory.FullName);
    }

    private void OnTroubleshooterClick(object? sender, RoutedEventArgs e)
    {
        MainWindow.Instance.AddUserControl(new TroubleShooterNotice(), false);
    }

    private void OnShutdownClick(object? sender, RoutedEventArgs e)
    {
        // The server connection is closed before the app shuts down.
        MainWindow.Instance.ServerClient.Disconnect(true);
        MainApp.Shutdown(true);
    }

    private void OnRestartClick(object? sender, RoutedEventArgs e)
    {
        MainApp.Restart();
    }

    private void OnRunDiagnosticsClick(object? sender, RoutedEventArgs e)
    {
        DiagnosticsRunner.Run();
    }

    private void OnDebugLogClick(object? sender, RoutedEventArgs e)
    {
        new DebugLogWindow(null, null).Reload();
    }

    private void OnMarketingClick(object? sender, RoutedEventArgs e)
    {
        // The active campaign is shown when there is one. Otherwise a sample with an empty Guid ID
        // runs for ten minutes from now.
        MainWindow.Instance.ShowMarketingPopup(MarketingCampaign.ActiveCampaign ?? new MarketingData
        { LongMessage = ResourceKeys.lX(), ShortMessage = ResourceKeys.lx(), URL = ResourceKeys.lY(), ID = Guid.Empty.ToString(), StartTime = DateTime.Now,
            EndTime = DateTime.Now.AddMinutes(10)
        });
    }

    private void OnToggleMarkerFileClick(object? sender, RoutedEventArgs e)
    {
        string path = Path.Combine(AppContext.BaseDirectory, ResourceKeys.ly());

        // The click toggles the file: an existing file is deleted, and a missing one is created
        // with the number as its text.
        if (File.Exists(path))
        {
            File.Delete(path);
            return;
        }

        File.WriteAllText(path, 4547140.ToString());
    }
}
