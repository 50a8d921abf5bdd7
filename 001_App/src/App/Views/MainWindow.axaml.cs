/*
 * The program's main window: the title bar, a strip for notices, and the tabs with the settings
 * (Views.MainWindow) and the pages (translations, modifiers, recordings, scripts). It holds the
 * program's folders and the services other parts reach through it, and announces the shutdown.
 * Its size, state and tab are taken from the user settings and written back on shutdown; a
 * minimised window hides to the tray when the user chose so.
 */
using System;
using System.IO;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Threading;
using App.Model;
using App.Views2;
using CyviTra.Servers.Common;
using wa;

namespace App.Views
{
    public partial class MainWindow : Window
    {
        public enum TabPage
        {
            settings,
            translations,
            modifiers,
            recordings,
            scripting
        }

        public static MainWindow Instance;

        /// <summary>
        /// The program's data folder, and the older one whose content is moved there once. The
        /// system folder holding the first is created if missing, so the move has a place to go.
        /// </summary>
        public static DirectoryInfo AppDataDirectory = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), ResourceKeys.M()));
        public static DirectoryInfo ParentDataDirectory = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), ResourceKeys.M()));
        public static FileInfo LogFile = new FileInfo(Path.Combine(AppDataDirectory.FullName, "log.txt"));
        public static string ScriptsDirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify), ResourceKeys.M(), "Scripts");

        public static TelemetryClient DiagnosticsCollector;

        /// <summary>
        /// The window as the holder of the script and audio services.
        /// </summary>
        public static MainWindow Current2 => Instance;
        public ScriptRegistry ProModule;
        public ScriptRegistry ScriptParameterService => ProModule;
        public AudioMixer AudioRegistry;
        public global::A.j.ServerClient ServerClient;

        public static bool IsShuttingDown;
        public static event EventHandler ShuttingDown;
        /// <summary>
        /// Raised with the new state, a boxed bool, as the sender when the content overlay turns on
        /// or off.
        /// </summary>
        public static event EventHandler VisibilityChanged;
        public static event EventHandler TabChanging;

        private PixelPoint savedPosition;
        private WindowState savedState;
        private IDisposable statusTimer;
        private IDisposable colorTimer;

        public MainWindow()
        {
            Instance = this;
            // The pages and title bars reach these services while they are built; the telemetry
            // client reads the loaded user settings.
            DiagnosticsCollector = new TelemetryClient();
            ServerClient = new global::A.j.ServerClient();
            ProModule = new ScriptRegistry();
            AudioRegistry = new AudioMixer();
            InitializeComponent();
            Title = ResourceKeys.M();
            TitleBar.SetStatusText(Title);
            TitleBar.AddWindowsSecondClickHandler((s, e) => Close());
            TitleBar.AddMacThirdClickHandler((s, e) => WindowState = WindowState.Minimized);
            TitleBar.AddWindowsFirstClickHandler(ToggleMaximized);
            TitleBar.AddMacSecondClickHandler(ToggleMaximized);
            TitleBar.AddMacFirstClickHandler((s, e) => Position += ((PixelRoutedEventArgs)e).Position);

            Width = SettingsManager.CurrentSettings.AppWindowWidth;
            Height = SettingsManager.CurrentSettings.AppWindowHeight;
            if (Enum.TryParse(SettingsManager.CurrentSettings.AppWindowState, out WindowState state) && state != WindowState.Minimized)
            {
                WindowState = state;
            }
            MainTabs.SelectedIndex = SettingsManager.CurrentSettings.SelectedTab;
            MainTabs.SelectionChanged += (s, e) =>
            {
                if (e.Source == MainTabs)
                {
                    TabChanging?.Invoke(this, EventArgs.Empty);
                }
            };
            PropertyChanged += (s, e) =>
            {
                if (e.Property == WindowStateProperty && WindowState == WindowState.Minimized && SettingsManager.CurrentSettings.HideToTrayWhenMinimized)
                {
                    Hide();
                }
            };
            Closed += (s, e) => MainApp.Shutdown(true);
            StartServices();
            // The settings tabs show the devices and state the services have just set up.
            SettingsTabs.InitializeBindings();
            if (OperatingSystem.IsWindows())
            {
                IpcMessenger.Listen(this);
            }
        }

        /// <summary>
        /// Starts what runs in the background, once the pages exist: the key table and frame
        /// clock first, then the inputs (MIDI, OSC), the modifier chain, the translations, the
        /// recorder and mouse hook, then licence, campaign and account checks, the tray icon and
        /// (Windows, macOS) the install location check, and last the link given at start.
        /// Stopped again in Shutdown.
        /// </summary>
        private static void StartServices()
        {
            KeySimulator.ResetKeyMap();
            FrameScheduler.Start();
            MidiDeviceManager.Initialize();
            OscBridge.Start();
            ModifierRegistry.Start();
            PanelManager.Initialize();
            TranslationProfile.EnsureDefaultProfile();
            Recorder.Initialize();
            MouseHookMonitor.SubscribeMouse();
            LicenseManager.Initialize();
            MarketingCampaign.CampaignUpdated += (s, e) => Instance.ShowMarketingPopup((MarketingData)s);
            MarketingCampaign.StartMarketingRefresh();
            DiscordAuth.StartSyncLoop();
            global::Views.TrayIconManager.ApplyIconColor(null, true);
            if (OperatingSystem.IsWindows() || OperatingSystem.IsMacOS())
            {
                global::Views.InstallLocationManager.CheckInstallLocation();
            }
            global::Views.UriRouter.HandleStartupArgs();
        }

        public static TabPage GetCurrentTab() => (TabPage)Instance.MainTabs.SelectedIndex;

        /// <summary>
        /// Stores the window's size, state and tab in the user settings and tells every listener
        /// that the program ends. Runs once.
        /// </summary>
        public static void Shutdown()
        {
            if (IsShuttingDown)
            {
                return;
            }
            IsShuttingDown = true;
            if (Instance != null && SettingsManager.CurrentSettings != null)
            {
                SettingsManager.CurrentSettings.AppWindowState = Instance.WindowState.ToString();
                if (Instance.WindowState == WindowState.Normal)
                {
                    SettingsManager.CurrentSettings.AppWindowWidth = (int)Instance.Width;
                    SettingsManager.CurrentSettings.AppWindowHeight = (int)Instance.Height;
                }
                SettingsManager.CurrentSettings.SelectedTab = Instance.MainTabs.SelectedIndex;
            }
            ShuttingDown?.Invoke(null, EventArgs.Empty);
            Recorder.Shutdown();
            ModifierRegistry.Shutdown();
            MidiDeviceManager.Shutdown();
        }

        private void ToggleMaximized(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        /// <summary>
        /// Dims the window while a dialog is open over it and tells the floating windows.
        /// </summary>
        public void SetContentVisible(bool visible)
        {
            ContentOverlay.IsVisible = visible;
            VisibilityChanged?.Invoke(visible, EventArgs.Empty);
        }

        public void ShowAndActivate()
        {
            Show();
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
            Activate();
        }

        /// <summary>
        /// Shows a notice above the pages; when replace is set, notices of the same kind go first.
        /// </summary>
        public void AddUserControl(Control control, bool replace)
        {
            if (replace)
            {
                NoticePanel.Children.RemoveAll(NoticePanel.Children.Where(child => child.GetType() == control.GetType()).ToList());
            }
            NoticePanel.Children.Add(control);
        }

        /// <summary>
        /// Shows the text in the title bar for the given time; null brings back the title.
        /// </summary>
        public void SetTextStatus(string text, int milliseconds)
        {
            // The title bar exists only once the window's markup is loaded.
            TitleBar?.SetStatusText(text ?? Title);
            statusTimer?.Dispose();
            if (text != null)
            {
                statusTimer = DispatcherTimer.RunOnce(() => TitleBar.SetStatusText(Title), TimeSpan.FromMilliseconds(milliseconds));
            }
        }

        /// <summary>
        /// Colours the title bar's dot for the given time; null clears it.
        /// </summary>
        public void SetColorBrush(SolidColorBrush brush, int milliseconds)
        {
            TitleBar?.GetActiveIndicator()?.ApplyBrush(brush);
            colorTimer?.Dispose();
            if (brush != null)
            {
                colorTimer = DispatcherTimer.RunOnce(() => TitleBar.GetActiveIndicator()?.ApplyBrush(null), TimeSpan.FromMilliseconds(milliseconds));
            }
        }

        /// <summary>
        /// Hides the window and remembers where it was, for RestoreSavedWindow.
        /// </summary>
        public void SaveAndHideWindow()
        {
            savedPosition = Position;
            savedState = WindowState;
            Hide();
        }

        public void RestoreSavedWindow()
        {
            Show();
            WindowState = savedState;
            Position = savedPosition;
        }

        public void ResetWindowSize()
        {
            Width = SettingsManager.DefaultWindowWidth;
            Height = SettingsManager.DefaultWindowHeight;
            Screen screen = Screens.ScreenFromWindow(this) ?? Screens.Primary;
            if (screen != null)
            {
                Position = new PixelPoint(screen.WorkingArea.X + (screen.WorkingArea.Width - (int)Width) / 2, screen.WorkingArea.Y + (screen.WorkingArea.Height - (int)Height) / 2);
            }
        }

        /// <summary>
        /// Shows the campaign as a notice until the user dismisses it.
        /// </summary>
        public void ShowMarketingPopup(MarketingData data)
        {
            MarketingPanel panel = new MarketingPanel();
            panel.SetMarketingData(data);
            panel.AddDismissRequested((s, e) => { SettingsManager.CurrentSettings.DismissedMarketingMessageID = data.ID; NoticePanel.Children.Remove(panel); });
            AddUserControl(panel, true);
        }
    }
}
