/*
 * Settings panel that mirrors the persisted options into checkboxes, writes each click back to
 * SettingsManager.CurrentSettings, and drives the update workflow. A click on the update button
 * goes through HandleUpdateRequest, which installs, starts a download or schedules a delayed check
 * on a worker thread. The ServerClient answers through UpdateStatusChanged and
 * DownloadProgressChanged, and the handlers marshal onto the UI thread to set the button label,
 * progress bar and Windows toasts. The static LastUpdateCheck and progressStartTime are shared by
 * these handlers to throttle toasts and time downloads. Other buttons open the license, about,
 * log, announcement and inspector views.
 */
using A;
using A.j;
using App.Model;
using App.Views;
using App.Views2;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharpHook.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using CyviTra.Servers.Common;
using CyviTra.UI.Generic;
using SharpHook;
using wa;

namespace Views
{
    public partial class SettingsView : UserControl
    {
        /// <summary>
        /// Assigned by each constructor run, so it always refers to the most recently built panel.
        /// </summary>
        public static SettingsView Instance;

        /// <summary>
        /// Exposes this panel's shortcut recorder statically once the constructor has run; it stays
        /// null until then.
        /// </summary>
        public static InputRecorderControl SharedKeyHook = null;

        /// <summary>
        /// Time of the last update-available toast, not of the last server check. UnixEpoch means
        /// no toast has been shown yet, so the next availability event passes the interval test.
        /// </summary>
        public static DateTime LastUpdateCheck = DateTime.UnixEpoch;

        /// <summary>
        /// Minimum gap between two update-available toasts. For example, a toast at 09:00
        /// suppresses another at 20:00 (11 h) but allows one at 17:00 the next day (32 h).
        /// </summary>
        public static TimeSpan UpdateCheckInterval = TimeSpan.FromHours(32);

        /// <summary>
        /// Set when a download starts and consumed when it finishes to record the duration metric.
        /// It is cleared on failure so a later success doesn't count the failed attempt's time.
        /// </summary>
        public static DateTime? progressStartTime = null;

        /// <summary>
        /// Set on the UI thread before the delayed check is queued and cleared on the worker thread
        /// afterwards, so only one manual check runs at a time.
        /// </summary>
        public bool updateCheckInProgress;

        /// <summary>
        /// Starts at construction time, so clicks within 2 seconds of the panel being built are
        /// also ignored by the throttle in HandleUpdateRequest.
        /// </summary>
        public DateTime lastUpdateRequest = DateTime.Now;

        /// <summary>
        /// Volatile so reads see the latest toggle value even if another thread touches it.
        /// </summary>
        private volatile bool inspectorActive;

        private InfoPanel inspectorPanel = null;

        /// <summary>
        /// Requires MainWindow.Instance and its ServerClient to exist already, since it subscribes
        /// to their events and starts an update check immediately.
        /// </summary>
        public SettingsView()
        {
            InitializeComponent();
            Instance = this;
            SharedKeyHook = keyHook;
            MainWindow.Instance.ServerClient.DownloadProgressChanged += OnDownloadProgressChanged;
            MainWindow.Instance.ServerClient.UpdateStatusChanged += OnUpdateStatusChanged;
            LicenseManager.LicenseStatusChanged += OnLicenseStatusChanged;
            
            // The toast callbacks are registered only on Windows. The first one starts a download,
            // and the second installs and exits on the UI thread because a toast activation may
            // arrive on another thread.
            if (OperatingSystem.IsWindows())
            {
                MacDockPanel.IsVisible = false;
                PermissionsPanel.IsVisible = false;
                AudioControl.ToastNotifier.SubscribeActivated(() =>
                {
                    MainWindow.Instance.ServerClient.StartUpdate(null);
                }, () =>
                {
                    Dispatcher.UIThread.Invoke(() =>
                    {
                        MainWindow.Instance.ServerClient.ApplyUpdate(true);
                        MainApp.Exit(true);
                    });
                });
            }

            // With the device monitor enabled, update and option panels are hidden and only the
            // fallback button remains. Otherwise the fallback button is the one that is hidden.
            if (DeviceMonitor.IsEnabled())
            {
                UpdateButton.IsVisible = false;
                AppearanceOptionsPanel.IsVisible = false;
                OptionsSeparator.IsVisible = false;
                SyncOptionsPanel.IsVisible = false;
                ExtraOptionsPanel.IsVisible = false;
                UpdateOptionsPanel.IsVisible = false;
            }
            else
            {
                FallbackButton.IsVisible = false;
            }

            keyHook.LoadSettings(SettingsManager.CurrentSettings.ToggleInspector, SettingsManager.CurrentSettings.AppVersionBuild, new List<KeyCode>() { KeyCode.VcRightShift, KeyCode.VcLeftShift, KeyCode.VcI }, null);
            // Must follow InitializeComponent, because it writes into the named checkboxes and
            // text blocks.
            RefreshToggleStates();
            // The result comes back asynchronously through OnUpdateStatusChanged, not as a return
            // value.
            MainWindow.Instance.ServerClient.CheckForUpdates();
        }

        /// <summary>
        /// Pushes every stored option into its checkbox and then refreshes the status line, tooltip
        /// style and license button. Safe to call again after settings change elsewhere.
        /// </summary>
        public void RefreshToggleStates()
        {
            LaunchOnStartupCheckBox.IsChecked = SettingsManager.CurrentSettings.LaunchOnStartup;
            HideToTrayCheckBox.IsChecked = SettingsManager.CurrentSettings.HideToTrayWhenMinimized;
            LaunchMinimizedCheckBox.IsChecked = SettingsManager.CurrentSettings.LaunchMinimized;
            ShowInDockCheckBox.IsChecked = SettingsManager.CurrentSettings.ShowInDock;
            ShareAppDataCheckBox.IsChecked = SettingsManager.CurrentSettings.ShareAppData;
            BetaUpdatesCheckBox.IsChecked = SettingsManager.CurrentSettings.BetaUpdates;
            AutoUpdateCheckBox.IsChecked = SettingsManager.CurrentSettings.AutoUpdate;
            NotifyOnUpdateCheckBox.IsChecked = SettingsManager.CurrentSettings.NotifyOnUpdate;
            ResolveInputLayoutCheckBox.IsChecked = SettingsManager.CurrentSettings.ResolveInputLayout;
            ShowTooltipsCheckBox.IsChecked = SettingsManager.CurrentSettings.ShowTooltips;
            ShowMissingPermissionsCheckBox.IsChecked = SettingsManager.CurrentSettings.ShowMissingPermissions;
            SyncWithDiscordCheckBox.IsChecked = SettingsManager.CurrentSettings.SyncWithDiscord;

            // Internal beta builds get a distinct brush on the build label and a tooltip on the
            // update options panel.
            if (AppInfo.BuildInfo.GetBuildType() == ClientBuildType.InternalBeta)
            {
                BuildTypeText.Foreground = (IBrush)ControlExtensions2.GetBrushResource(ResourceKeys.aN());
                ControlExtensions2.SetTooltipText(UpdateOptionsPanel, ResourceKeys.Mm());
            }

            RefreshStatusText();
            ApplyTooltipVisibility();
            RefreshLicenseButton();
        }

        private void RefreshLicenseButton()
        {
            // Invoke runs synchronously and executes directly when already on the UI thread, so
            // the license event can call this from any thread.
            Dispatcher.UIThread.Invoke(() =>
            {
                UpdateLicenseButton();
            });
        }

        public void RefreshStatusText()
        {
            Dispatcher.UIThread.Invoke(() =>
            {
                UpdateStatusText();
            });
        }

        /// <summary>
        /// Non-beta builds with both Shift keys held get a context menu offering the build switch.
        /// Every other click goes straight to HandleUpdateRequest.
        /// </summary>
        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            bool flag = AppInfo.BuildInfo.GetBuildType() == ClientBuildType.Beta ||
                        (!PressedKeyTracker.IsPressed(KeyCode.VcRightShift) || !PressedKeyTracker.IsPressed(KeyCode.VcLeftShift));
            if (flag)
            {
                HandleUpdateRequest();
                return;
            }
            ContextMenu ct = new ContextMenu();
            ControlExtensions2.AddMenuItem(ct, ResourceKeys.MN(), ConfirmBuildSwitch);
            UpdateButton.ContextMenu = ct;
            ct.Open();
        }

        /// <summary>
        /// Acts on the current update status in priority order: install when ready, download when
        /// available, forced download when right Shift is held, and otherwise a throttled manual
        /// check.
        /// </summary>
        public void HandleUpdateRequest()
        {
            if (MainWindow.Instance.ServerClient.CurrentUpdateStatus == UpdateStatus.ReadyToInstall)
            {
                UpdateButton.Content = ResourceKeys.Mn();
                // Install and exit are deferred by 50 via RunAfterDelay rather than run inline
                // after the label change.
                ControlExtensions2.RunAfterDelay(50, () =>
                {
                    MainWindow.Instance.ServerClient.ApplyUpdate(true);
                    MainApp.Exit(true);
                });
                return;
            }

            if (MainWindow.Instance.ServerClient.CurrentUpdateStatus == UpdateStatus.UpdateAvailable)
            {
                MainWindow.Instance.ServerClient.StartUpdate(null);
                return;
            }

            // Right Shift lets the user start a download even when the server reported UpToDate or
            // None, for example to reinstall.
            bool isShiftDown = PressedKeyTracker.IsPressed(KeyCode.VcRightShift);
            
            if (isShiftDown)
            {
                if (MainWindow.Instance.ServerClient.CurrentUpdateStatus == UpdateStatus.UpToDate ||
                    MainWindow.Instance.ServerClient.CurrentUpdateStatus == UpdateStatus.None)
                {
                    MainWindow.Instance.ServerClient.StartUpdate(null);
                    return;
                }
            }

            if (updateCheckInProgress)
            {
                return;
            }

            // Throttles manual checks: a click at 10.0 s after one at 8.5 s (1.5 s gap) is
            // dropped, while one at 11.0 s proceeds.
            if (!(DateTime.Now.Subtract(lastUpdateRequest).TotalSeconds > 2.0))
            {
                return;
            }

            updateCheckInProgress = true;
            lastUpdateRequest = DateTime.Now;
            UpdateButton.Content = ResourceKeys.MO();
            // Runs on a pool thread because CheckForUpdatesDelayed blocks with Thread.Sleep.
            Task.Factory.StartNew(new Action(CheckForUpdatesDelayed));
        }

        /// <summary>
        /// The sender carries the boxed UpdateStatus rather than the client object, so the switch
        /// matches on the constant values. Unlisted statuses only refresh the status text.
        /// </summary>
        private void OnUpdateStatusChanged(object s, EventArgs e)
        {
            switch (s)
            {
                case UpdateStatus.Failed:
                    OnUpdateFailed();
                    break;
                case UpdateStatus.None:
                    OnNoUpdate();
                    break;
                case UpdateStatus.Downloading:
                    OnDownloadStarted();
                    break;
                case UpdateStatus.ReadyToInstall:
                    OnUpdateDownloaded();
                    break;
                case UpdateStatus.UpdateAvailable:
                    OnUpdateAvailable();
                    break;
                case UpdateStatus.UpToDate:
                    OnUpToDate();
                    break;
            }
            this.RefreshStatusText();
        }

        private void OnUpdateAvailable()
        {
            // Invoke is needed because status events can be raised from the worker thread used by
            // CheckForUpdatesDelayed.
            Dispatcher.UIThread.Invoke(() =>
            {
                UpdateButton.Content = ResourceKeys.mN();
                // Toasts appear only when updates aren't installed automatically, the user asked
                // to be notified, and more than UpdateCheckInterval has passed since the last
                // toast.
                if (!SettingsManager.CurrentSettings.AutoUpdate && SettingsManager.CurrentSettings.NotifyOnUpdate)
                {
                    if (DateTime.UtcNow.Subtract(SettingsView.LastUpdateCheck) > SettingsView.UpdateCheckInterval)
                    {
                        SettingsView.LastUpdateCheck = DateTime.UtcNow;
                        if (OperatingSystem.IsWindows())
                        {
                            AudioControl.ToastNotifier.ShowToast(MainWindow.Instance.ServerClient.LastResponse.NewVersion.Build, SettingsManager.CurrentSettings.BetaUpdates);
                        }
                    }
                }
            });
        }

        private void OnUpdateDownloaded()
        {
            Dispatcher.UIThread.Invoke(() =>
            {
                // The elapsed seconds from OnDownloadStarted are recorded once and then cleared,
                // so a repeated ReadyToInstall event records nothing.
                if (SettingsView.progressStartTime != null)
                {
                    MainWindow.DiagnosticsCollector.RecordMetric(new MetricEntry(ResourceKeys.mn(), DateTime.Now.Subtract(SettingsView.progressStartTime.Value).TotalSeconds, false, true, true));
                    SettingsView.progressStartTime = null;
                }
                // Restores the button hidden by OnDownloadStarted and replaces the progress
                // widgets with the install label.
                UpdateButton.Content = ResourceKeys.dA();
                UpdateButton.IsVisible = true;
                UpdateProgressBar.IsVisible = false;
                ProgressText.IsVisible = false;
                if (SettingsManager.CurrentSettings.NotifyOnUpdate && OperatingSystem.IsWindows())
                {
                    AudioControl.ToastNotifier.ShowWelcomeToast();
                }
            });
        }

        private void OnNoUpdate()
        {
            Dispatcher.UIThread.Invoke(() =>
            {
                UpdateButton.Content = ResourceKeys.mO();
            });
        }

        private void OnDownloadStarted()
        {
            Dispatcher.UIThread.Invoke(() =>
            {
                // Starts the timer measured in OnUpdateDownloaded and resets the bar to 0 so a
                // previous download's value isn't shown.
                progressStartTime = DateTime.Now;
                UpdateButton.IsVisible = false;
                UpdateProgressBar.Value = 0.0;
                UpdateProgressBar.IsVisible = true;
                ProgressText.Text = ResourceKeys.mo();
                ProgressText.IsVisible = true;
            });
        }

        private void OnDownloadProgressChanged(object s, System.EventArgs e)
        {
            // Progress events arriving when ServerClient has no current download are ignored
            // before any UI work is queued.
            if (MainWindow.Instance.ServerClient.CurrentDownload == null)
            {
                return;
            }
            Dispatcher.UIThread.Invoke(() =>
            {
                // Takes the value straight from the event's Progress, so the bar's range must
                // match the scale that DownloadProgressArgs reports.
                UpdateProgressBar.Value = (e as DownloadProgressArgs).Progress;
            });
        }

        private void OnUpdateFailed()
        {
            Dispatcher.UIThread.Invoke(() =>
            {
                // Clears the download timer so no duration metric is recorded for the failed
                // attempt. The bar and text stay in place, showing the failure text and a
                // different brush.
                progressStartTime = null;
                UpdateButton.Content = ResourceKeys.mP();
                UpdateButton.IsVisible = true;
                ProgressText.Text = ResourceKeys.mP();
                UpdateProgressBar.Foreground = (IBrush)ControlExtensions2.GetBrushResource(ResourceKeys.aK());
            });
        }

        private void OnUpToDate()
        {
            Dispatcher.UIThread.Invoke(() =>
            {
                UpdateButton.Content = ResourceKeys.mp();
            });
        }

        private void OnLicenseStatusChanged(object s, System.EventArgs e)
        {
            this.RefreshLicenseButton();
        }

        /// <summary>
        /// A valid activation clears the button's Theme so the default look applies. Otherwise only
        /// the content changes and any assigned Theme is kept.
        /// </summary>
        private void UpdateLicenseButton()
        {
            if (LicenseManager.IsActivationValid())
            {
                ThemeButton.Content = ResourceKeys.mi();
                ThemeButton.Theme = null;
                return;
            }
            ThemeButton.Content = ResourceKeys.mJ();
        }

        private void UpdateStatusText()
        {
            ClientBuildType buildType = AppInfo.BuildInfo.GetBuildType();
            bool monitorEnabled = DeviceMonitor.IsEnabled();
            // Builds one line from resource strings, the build number and the title-cased build
            // type. ToTitleCase lowercases after the first letter, so Beta stays Beta and
            // InternalBeta becomes Internalbeta. When the monitor is off, it appends the server's
            // last message or a fallback when there is no response or message.
            StatusText.Text = ResourceKeys.mj()
                + (LicenseManager.EnforceLicense ? ResourceKeys.BI() : ResourceKeys.Bh())
                + ResourceKeys.mK()
                + AppInfo.BuildInfo.Build.ToString()
                + ResourceKeys.BH()
                + Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(buildType.ToString())
                + (monitorEnabled ? ResourceKeys.mL() : ResourceKeys.Bb() + (MainWindow.Instance.ServerClient.LastResponse?.Message ?? ResourceKeys.mk()))
                + ResourceKeys.ml();
        }

        private void ConfirmBuildSwitch()
        {
            // The Yes answer is handled by OnBuildSwitchConfirmed, which also detaches the menu.
            MessageBoxWindow.Create(ResourceKeys.mM(), ResourceKeys.mm(), new MessageBoxResult[]
            {
                MessageBoxResult.Yes,
                MessageBoxResult.Cancel
            }, OnBuildSwitchConfirmed);
        }

        private void OnBuildSwitchConfirmed(MessageBoxResult result)
        {
            if (result == MessageBoxResult.Yes)
            {
                MainWindow.Instance.ServerClient.StartUpdate(ClientBuildType.InternalBeta);
            }
            // Detached on every answer, so a later plain click doesn't reopen the stale menu.
            UpdateButton.ContextMenu = null;
        }

        private void CheckForUpdatesDelayed()
        {
            // Blocks this pool thread for a second before checking, keeping the checking label
            // visible.
            Thread.Sleep(1000);
            // Resets the toast throttle so a manual check that finds an update can notify
            // immediately.
            LastUpdateCheck = DateTime.UnixEpoch;
            MainWindow.Instance.ServerClient.CheckForUpdates();
            // Cleared only after CheckForUpdates returns, which re-enables manual checks.
            updateCheckInProgress = false;
        }
        
        private void AnnouncementButton_Click(object sender, RoutedEventArgs e)
        {
            new AnnouncementView(AppInfo.BuildInfo, false).ShowCentered();
        }

        private void WebsiteButton_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute makes the operating system open the target with its associated
            // handler instead of launching it as an executable.
            new Process
            {
                StartInfo =
                {
                    UseShellExecute = true, FileName = ResourceKeys.Mo()
                }
            }.Start();
        }

        private void SyncWithDiscordCheckBox_Click(object sender, RoutedEventArgs e)
        {
            bool? val = SyncWithDiscordCheckBox.IsChecked;
            // A null IsChecked counts as false, and the same holds for every checkbox handler
            // below.
            SettingsManager.CurrentSettings.SyncWithDiscord = val.GetValueOrDefault();
            if (SettingsManager.CurrentSettings.SyncWithDiscord)
            {
                DiscordAuth.StartSession();
            }
            else
            {
                DiscordAuth.DestroyIdentity();
            }
        }

        private void LaunchOnStartupCheckBox_Click(object sender, RoutedEventArgs e)
        {
            bool? val = this.LaunchOnStartupCheckBox.IsChecked;
            SettingsManager.CurrentSettings.LaunchOnStartup = val.GetValueOrDefault();
            // Only IOException is handled: the error is logged and shown, and both the setting and
            // the checkbox revert to false. Other exceptions propagate to the caller.
            try
            {
                AutoStartManager.SetAutoStart(SettingsManager.CurrentSettings.LaunchOnStartup);
            }
            catch (IOException ex)
            {
                ErrorReporter.Log(ex, true);
                MessageBoxWindow.Create(ResourceKeys.MP(), ResourceKeys.Mp(), new MessageBoxResult[]
                {
                    MessageBoxResult.Ok
                }, null);
                SettingsManager.CurrentSettings.LaunchOnStartup = false;
                this.LaunchOnStartupCheckBox.IsChecked = false;
            }
        }

        private void ShareAppDataCheckBox_Click(object sender, RoutedEventArgs e)
        {
            bool? val = ShareAppDataCheckBox.IsChecked;
            // Turning sharing off waits for confirmation and changes nothing until the answer
            // arrives. Turning it on applies at once and re-enables the diagnostics collector.
            if (!val.GetValueOrDefault())
            {
                MessageBoxWindow.Create(ResourceKeys.MQ(), ResourceKeys.Mq(), new MessageBoxResult[]
                {
                    MessageBoxResult.Yes,
                    MessageBoxResult.No
                }, OnShareAppDataConfirmed);
                return;
            }

            SettingsManager.CurrentSettings.ShareAppData = true;
            MainWindow.DiagnosticsCollector.IsEnabled = true;
        }

        private void OnShareAppDataConfirmed(MessageBoxResult result)
        {
            // Yes confirms the opt-out. Any other answer re-checks the box, because the click has
            // already unchecked it.
            bool turnOff = result == MessageBoxResult.Yes;
            if (turnOff)
            {
                ShareAppDataCheckBox.IsChecked = false;
                SettingsManager.CurrentSettings.ShareAppData = false;
                MainWindow.DiagnosticsCollector.IsEnabled = false;
            }
            else
            {
                ShareAppDataCheckBox.IsChecked = true;
                SettingsManager.CurrentSettings.ShareAppData = true;
                MainWindow.DiagnosticsCollector.IsEnabled = true;
            }
        }

        private void BetaUpdatesCheckBox_Click(object sender, RoutedEventArgs e)
        {
            bool? val = this.BetaUpdatesCheckBox.IsChecked;
            SettingsManager.CurrentSettings.BetaUpdates = val.GetValueOrDefault();
            // Switching channels resets the toast throttle so an update newly visible on the other
            // channel can notify right away.
            SettingsView.LastUpdateCheck = DateTime.UnixEpoch;
            MainWindow.Instance.ServerClient.CheckForUpdates();
        }

        private void AutoUpdateCheckBox_Click(object sender, RoutedEventArgs e)
        {
            bool? val = AutoUpdateCheckBox.IsChecked;
            SettingsManager.CurrentSettings.AutoUpdate = val.GetValueOrDefault();
            // Rechecks without resetting LastUpdateCheck, so toast suppression continues from the
            // last toast.
            MainWindow.Instance.ServerClient.CheckForUpdates();
        }

        private void NotifyOnUpdateCheckBox_Click(object sender, RoutedEventArgs e)
        {
            bool? val = NotifyOnUpdateCheckBox.IsChecked;
            SettingsManager.CurrentSettings.NotifyOnUpdate = val.GetValueOrDefault();
            SettingsView.LastUpdateCheck = DateTime.UnixEpoch;
            MainWindow.Instance.ServerClient.CheckForUpdates();
        }

        private void ResolveInputLayoutCheckBox_Click(object sender, RoutedEventArgs e)
        {
            bool? val = ResolveInputLayoutCheckBox.IsChecked;
            SettingsManager.CurrentSettings.ResolveInputLayout = val.GetValueOrDefault();
        }

        private void ShowTooltipsCheckBox_Click(object sender, RoutedEventArgs e)
        {
            bool? val = ShowTooltipsCheckBox.IsChecked;
            SettingsManager.CurrentSettings.ShowTooltips = val.GetValueOrDefault();

            this.ApplyTooltipVisibility();
        }

        /// <summary>
        /// Hides tooltips app-wide by appending a style that makes every ToolTip invisible. Only
        /// the last entry in Application.Current.Styles is inspected, and it counts as the hiding
        /// style when its ToString matches a resource string.
        /// </summary>
        private void ApplyTooltipVisibility()
        {
            Style style = new Style(x => x.OfType<ToolTip>());
            style.Setters.Add(new Setter(IsVisibleProperty, false));
            Style newStyle = style;

            bool flag = false;
            IStyle lastStyle = Application.Current.Styles.Last();
            if (lastStyle.GetType() == typeof(Style))
            {
                if ((lastStyle as Style).ToString() == ResourceKeys.MR())
                {
                    flag = true;
                }
            }
            // Enabling removes the last style only when it was recognised above. Disabling adds
            // the style only when it isn't already last, so repeated calls don't stack copies.
            if (SettingsManager.CurrentSettings.ShowTooltips)
            {
                if (flag)
                {
                    int count = Application.Current.Styles.Count;
                    Application.Current.Styles.RemoveAt(count - 1);
                }
            }
            else
            {
                if (!flag)
                {
                    Application.Current.Styles.Add(newStyle);
                }
            }
        }
        
        private void ShowMissingPermissionsCheckBox_Click(object sender, RoutedEventArgs e)
        {
            bool? val = this.ShowMissingPermissionsCheckBox.IsChecked;
            SettingsManager.CurrentSettings.ShowMissingPermissions = val.GetValueOrDefault();
        }

        private void HideToTrayCheckBox_Click(object sender, RoutedEventArgs e)
        {
            bool? val = this.HideToTrayCheckBox.IsChecked;
            SettingsManager.CurrentSettings.HideToTrayWhenMinimized = val.GetValueOrDefault();
        }

        private void ShowInDockCheckBox_Click(object sender, RoutedEventArgs e)
        {
            bool? val = this.ShowInDockCheckBox.IsChecked;
            SettingsManager.CurrentSettings.ShowInDock = val.GetValueOrDefault();
            // The dock icon changes immediately only on macOS. On other systems the value is just
            // stored.
            if (OperatingSystem.IsMacOS())
            {
                MacDockHelper.SetDockIconVisible(val.GetValueOrDefault());
            }
        }

        private void LaunchMinimizedCheckBox_Click(object sender, RoutedEventArgs e)
        {
            bool? val = this.LaunchMinimizedCheckBox.IsChecked;
            SettingsManager.CurrentSettings.LaunchMinimized = val.GetValueOrDefault();
        }

        private void KeyHook_InputChanged(object sender, RoutedEventArgs e)
        {
            // Stores the recorder's serialized shortcut so the constructor can restore it with
            // LoadSettings on next start.
            SettingsManager.CurrentSettings.ToggleInspector = keyHook.SerializeSettings();
        }

        /// <summary>
        /// Toggles the inspector: the first click creates an InfoPanel and marks it active, and the
        /// next click stops its overlay and drops the reference.
        /// </summary>
        private void InspectorButton_Click(object sender, RoutedEventArgs e)
        {
            if (inspectorActive == false && inspectorPanel == null)
            {
                inspectorPanel = new InfoPanel();
                inspectorActive = true;
            } 
            else
            {
                inspectorActive = false;
                inspectorPanel.StopOverlay();
                inspectorPanel = null;
            }
        }

        private void OverrideButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceMonitor.SetOverrideFlag();
        }

        private void DebugLogButton_Click(object sender, RoutedEventArgs e)
        {
            new DebugLogWindow(null, null).Reload();
        }

        private void LicenseButton_Click(object sender, RoutedEventArgs e)
        {
            // The license view shown depends on the device monitor: LicenseView when it is
            // enabled, the activation window otherwise.
            if (DeviceMonitor.IsEnabled())
            {
                new LicenseView().Show(null);
                return;
            }
            new LicenseActivationWindow().ShowWindow(null);
        }

        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            new AboutWindow().PopulateInfo();
        }

        private void ExternalLinkButton_Click(object sender, RoutedEventArgs e)
        {
            ProcessHelper.StartProcess(ResourceKeys.Mr(), ResourceKeys.a());
        }
    }
}
