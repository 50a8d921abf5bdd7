/*
 * Builds the tabbed main view from its markup, drops tabs by build type and publishes itself
 * through a static field so other code can later call InitializeBindings to refresh every embedded
 * view. It also hands on the program window's members that code of this namespace uses.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media;
using Avalonia.Collections;
using Avalonia.Controls.Converters;

namespace Views {
    public partial class MainWindow : UserControl
    {

        public static MainWindow Instance;
        public MainWindow()
        {
            Instance = this;
            // Must run before the removals below, since it fills in mainTabs and the tab fields.
            InitializeComponent();
            if (AppInfo.BuildInfo.BuildType != "R" && AppInfo.BuildInfo.BuildType != "F" && AppInfo.BuildInfo.BuildType != "N")
            {
                mainTabs.Items.Remove(supportTab);
            }
            // The view inside remains referenced, so InitializeBindings still loads its settings.
            mainTabs.Items.Remove(scriptSettingsTab);

        }


        /// <summary>
        /// The settings view on the first tab; its update request runs when the update button in
        /// a title bar is clicked.
        /// </summary>
        public SettingsView JR => settingsView;

        // Code in this namespace reaches the program's window (App.Views.MainWindow) through
        // these, since here the name MainWindow means this view.
        public static event EventHandler ShuttingDown
        {
            add => global::App.Views.MainWindow.ShuttingDown += value;
            remove => global::App.Views.MainWindow.ShuttingDown -= value;
        }
        public static System.IO.DirectoryInfo AppDataDirectory => global::App.Views.MainWindow.AppDataDirectory;
        public static string ScriptsDirectoryPath => global::App.Views.MainWindow.ScriptsDirectoryPath;
        public static global::App.Views.TelemetryClient DiagnosticsCollector => global::App.Views.MainWindow.DiagnosticsCollector;
        public static global::App.Views.MainWindow Current2 => global::App.Views.MainWindow.Current2;
        public global::A.j.ServerClient ServerClient => global::App.Views.MainWindow.Instance.ServerClient;
        public Avalonia.Input.Platform.IClipboard Clipboard => global::App.Views.MainWindow.Instance.Clipboard;
        public TabControl MainTabs => global::App.Views.MainWindow.Instance.MainTabs;
        public WindowState WindowState
        {
            get => global::App.Views.MainWindow.Instance.WindowState;
            set => global::App.Views.MainWindow.Instance.WindowState = value;
        }
        public void SetContentVisible(bool visible) => global::App.Views.MainWindow.Instance.SetContentVisible(visible);
        public void ShowAndActivate() => global::App.Views.MainWindow.Instance.ShowAndActivate();
        public void AddUserControl(Control control, bool replace) => global::App.Views.MainWindow.Instance.AddUserControl(control, replace);
        public void ResetWindowSize() => global::App.Views.MainWindow.Instance.ResetWindowSize();
        public void ShowMarketingPopup(CyviTra.Servers.Common.MarketingData data) => global::App.Views.MainWindow.Instance.ShowMarketingPopup(data);

        public void InitializeBindings()
        {
            settingsView.RefreshToggleStates();
            midiSettingsView.RefreshSettings();
            oscSettingsView.RefreshSettings();
            midiRecordingView.RefreshSettings();
            scriptSettingsView.LoadSettings();
            supportView.Refresh();
        }
    }
}
