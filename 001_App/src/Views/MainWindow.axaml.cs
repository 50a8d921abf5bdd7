/*
 * Builds the tabbed main view from its markup, drops tabs by build type and publishes itself
 * through a static field so other code can later call InitializeBindings to refresh every embedded
 * view.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Data;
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
