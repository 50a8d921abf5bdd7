/*
 * Builds a detail panel in code for one library script and fills it from the installed copy of the
 * script's data when one exists, otherwise from the data passed in. BuildLayout creates every
 * control and registers it by name in a name scope. InitializeComponent then looks each one up
 * into the internal fields, so the constructor can fill them only after that call. RefreshState
 * sets button and badge visibility and runs again whenever script parameters change. For installed
 * scripts a background task fetches the library's current data, then compares versions on the UI
 * thread and, if the fetched one is newer, shows the update badge and button. Install and update
 * both confirm, save and record a download of the newest known data.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Threading;

using App.Views;
using App.Views2;

using CyviTra.Servers.Common.ScriptHub;
using CyviTra.Scripting.ScriptParameters;
using CyviTra.UI.Generic;

namespace Views
{
    public class ScriptDetailsView : UserControl
    {
        /// <summary>
        /// Data the panel displays: the entry from ScriptHub2.ScriptsById when the script's ID is
        /// present there, otherwise the data the view was created with.
        /// </summary>
        private ScriptHubScriptData m_ExistingScriptData;
        /// <summary>
        /// Filled by the background check. It stays null until _UpdateCheck runs, and also when the
        /// fetch returns nothing; install and update then fall back to m_ExistingScriptData.
        /// </summary>
        private ScriptHubScriptData m_NewScriptData;

        /// <summary>
        /// Invoked by the select button. When null the select button stays hidden, because
        /// RefreshState ties its visibility to this being set.
        /// </summary>
        public Action<ScriptSource> SelectCallback;

        /// <summary>
        /// The control fields below are assigned by InitializeComponent through name lookups and
        /// are null before that call.
        /// </summary>
        internal TextBlock TitleBlock;
        internal StackPanel InstalledPanel;
        internal StackPanel UpdatePanel;
        internal TextBlock AuthorBlock;
        internal TextBlock DescriptionBlock;
        internal StackPanel VerifiedPanel;
        internal StackPanel FileAccessPanel;
        internal StackPanel WebAccessPanel;
        internal TextBlock VersionBlock;
        internal TextBlock BuildBlock;
        internal TextBlock AuthorText;
        internal TextBlock DateBlock;
        internal TextBlock UrlBlock;
        internal Button InstallButton;
        internal Button SelectButton;
        internal Button UpdateButton;
        internal Button ConfigureButton;
        internal Button RemoveButton;

        public ScriptDetailsView(ScriptSource script, Action<ScriptSource> selectCallback = null)
        {
            SelectCallback = selectCallback;

            // A script counts as installed when its ID is in ScriptHub2.ScriptsById. In that case
            // the stored entry replaces the passed data, so the panel shows the installed version
            // rather than the incoming one.
            bool installed = ScriptHub2.ScriptsById.ContainsKey(script.ScriptData.ID);

            m_ExistingScriptData = installed ? ScriptHub2.ScriptsById[script.ScriptData.ID] : script.ScriptData;

            // Must run before the assignments below, since the control fields are null until
            // InitializeComponent finds them.
            InitializeComponent();

            // Set fields ...
            TitleBlock.Text = m_ExistingScriptData.Title;
            AuthorBlock.Text = ResourceKeys.EZ() + m_ExistingScriptData.Author;
            DescriptionBlock.Text = m_ExistingScriptData.Description;
            VersionBlock.Text = m_ExistingScriptData.Version.ToString();
            BuildBlock.Text = m_ExistingScriptData.CyviTraBuild.ToString();
            AuthorText.Text = m_ExistingScriptData.Author;
            DateBlock.Text = m_ExistingScriptData.Date.ToString(ResourceKeys.EE());
            UrlBlock.Text = m_ExistingScriptData.URL;
            UrlBlock.PointerPressed += UrlBlock_PointerPressed;

            // The three badges use integer flags; only the value 1 shows a badge, and 0 or any
            // other value hides it.
            VerifiedPanel.IsVisible = m_ExistingScriptData.Verified == 1;
            FileAccessPanel.IsVisible = m_ExistingScriptData.FileAccess == 1;
            WebAccessPanel.IsVisible = m_ExistingScriptData.WebAccess == 1;

            // Subscribing here lets the configure button appear or hide as configuration
            // parameters for this script are registered or removed.
            MainWindow.Current2.ScriptParameterService.AddScanCompleted(ScriptParameters_Changed);

            // Runs before the update check is started, so the check's result is applied on top of
            // the reset state this call sets.
            RefreshState();

            if (installed)
            {
                // Only installed scripts are checked for a newer version; for other scripts the
                // install button already offers the passed data.
                UpdateCheck();
            }
        }

        /// <summary>
        /// Reinitialize state of UI ...
        /// </summary>
        public void RefreshState()
        {
            // Reads ScriptHub2.ScriptsById again rather than reusing the constructor's result, so
            // a later call reflects installs or removals made since construction.
            bool installed = ScriptHub2.ScriptsById.ContainsKey(m_ExistingScriptData.ID);

            bool allowSelect = SelectCallback != null;

            InstallButton.IsVisible                      = !installed;
            InstalledPanel.IsVisible                     = installed;
            // The update panel and button always start hidden here and only _UpdateCheck turns
            // them on, so any later call, such as one from a parameter change, hides them again.
            UpdatePanel.IsVisible                        = false;
            SelectButton.IsVisible                       = installed && allowSelect;
            UpdateButton.IsVisible                       = false;
            // Configure shows only for installed scripts with at least one parameter under the
            // Configuration condition, keyed by the script's file path. For example, a script with
            // two such parameters shows it and one with none does not.
            ConfigureButton.IsVisible                    = installed && MainWindow.Current2.ScriptParameterService.Runner.GetParameters(ScriptHub2.GetScriptFilePath(m_ExistingScriptData), ScriptParameterCondition.Configuration).Count > 0;
            RemoveButton.IsVisible                       = installed;
        }

        /// <summary>
        /// Check for update?
        /// </summary>
        private void UpdateCheck()
        {
            // Runs the fetch off the UI thread and is not awaited, so the constructor returns
            // before any result arrives.
            Task.Factory.StartNew(() => _UpdateCheck());
        }

        private async void InstallButton_Click(object s, RoutedEventArgs d)
        {
            // Prefers the fetched data, so installing after a check gets the newest version;
            // without a fetched result it installs the data shown.
            var data = m_NewScriptData ?? m_ExistingScriptData;

            // Nothing is saved or recorded unless ConfirmScriptUse resolves to true.
            var success = await ScriptHub2.ConfirmScriptUse(data);

            if (success)
            {
                ScriptHub2.SaveScript(data);
                ScriptHub2.RecordScriptDownload(data);

                // Brings the library's host window back to the front; the null-conditionals make
                // this do nothing when no library view or host window exists.
                ScriptHubView.GetInstance()?.HostWindow?.Activate();
            }
        }

        private void SelectButton_Click(object s, RoutedEventArgs d)
        {
            // Wraps the displayed data, not the fetched data, so selection uses the installed
            // version.
            SelectCallback?.Invoke(new ScriptSource(m_ExistingScriptData));
        }

        private async void UpdateButton_Click(object s, RoutedEventArgs d)
        {
            // Follows the same sequence as install: the newest known data is confirmed, saved and
            // recorded as a download.
            var data = m_NewScriptData ?? m_ExistingScriptData;

            var success = await ScriptHub2.ConfirmScriptUse(data);

            if (success)
            {
                ScriptHub2.SaveScript(data);
                ScriptHub2.RecordScriptDownload(data);

                ScriptHubView.GetInstance()?.HostWindow?.Activate();
            }
        }

        private void RemoveButton_Click(object s, RoutedEventArgs d)
        {
            ScriptHub2.DeleteScript(m_ExistingScriptData);
        }

        private void ConfigureButton_Click(object s, RoutedEventArgs d)
        {
            // The file path serves as the script's key in the parameter registry, matching the
            // lookup RefreshState uses for the button's visibility.
            var scriptID = ScriptHub2.GetScriptFilePath(m_ExistingScriptData);

            var parameters = MainWindow.Current2.ScriptParameterService.Runner.GetParameters(scriptID, ScriptParameterCondition.Configuration);
            // If the parameters are gone by the time the button is clicked, a message box is shown
            // instead of an empty dialog.
            if (parameters.Count == 0)
            {
                MessageBoxWindow.Create(ResourceKeys.Ei(), ResourceKeys.EJ(), [MessageBoxResult.Ok], null);
            }
            else
            {
                // The dialog title is a resource prefix followed by the script title.
                new ScriptParameterDialog(ResourceKeys.Ej() + m_ExistingScriptData.Title, scriptID).ShowWindow();
            }
        }

        private void UrlBlock_PointerPressed(object? s, PointerPressedEventArgs d)
        {
            ProcessHelper.StartProcess(m_ExistingScriptData.URL, ResourceKeys.a());
        }

        private void ScriptParameters_Changed(object s, EventArgs d)
        {
            // Rebuilds all button and badge visibility, including hiding the update indicators
            // again.
            RefreshState();
        }

        private void _UpdateCheck()
        {
            // Runs on the task's thread. It looks the script up by its ID as a string and may
            // yield null.
            m_NewScriptData = ScriptHubView.GetScriptData(m_ExistingScriptData.ID.ToString());

            // Invoke blocks this background thread until Entry has run on the UI thread, where the
            // controls may be touched.
            Dispatcher.UIThread.Invoke(Entry);

            void Entry()
            {
                // An empty lookup leaves the panel exactly as RefreshState set it.
                if (m_NewScriptData is null)
                {
                    return;
                }

                // Only a strictly greater version counts; an equal or lower fetched version keeps
                // the update button hidden.
                bool foundUpdate = m_NewScriptData.Version > m_ExistingScriptData.Version;

                if (foundUpdate)
                {
                    // Appends the version gap between two resource strings after the existing
                    // text. For example, an installed 2 and a fetched 5 append 3.
                    VersionBlock.Text         +=           ResourceKeys.BK()           + (m_NewScriptData.Version - m_ExistingScriptData.Version) + ResourceKeys.iE();

                    // Appends the fetched script's required build as it is, not a difference from
                    // the installed one.
                    BuildBlock.Text           += ResourceKeys.BK() + (m_NewScriptData.CyviTraBuild).ToString() + ResourceKeys.ie();

                    // Both badge panels sit in the same header cell at the right, so hiding one
                    // and showing the other swaps which badge is seen.
                    InstalledPanel.IsVisible             = false;
                    UpdatePanel.IsVisible                = true;
                }

                UpdateButton.IsVisible = foundUpdate;
            }
        }

        /// <summary>
        /// When loadXaml is true, builds the layout first. Each field is then found by name in this
        /// control's name scope, and FindControl yields null for any name not registered there.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                BuildLayout();
            }
            TitleBlock = this.FindControl<global::Avalonia.Controls.TextBlock>(ResourceKeys.EF());
            InstalledPanel = this.FindControl<global::Avalonia.Controls.StackPanel>(ResourceKeys.ea());
            UpdatePanel = this.FindControl<global::Avalonia.Controls.StackPanel>(ResourceKeys.eB());
            AuthorBlock = this.FindControl<global::Avalonia.Controls.TextBlock>(ResourceKeys.eb());
            DescriptionBlock = this.FindControl<global::Avalonia.Controls.TextBlock>(ResourceKeys.Ef());
            VerifiedPanel = this.FindControl<global::Avalonia.Controls.StackPanel>(ResourceKeys.eD());
            FileAccessPanel = this.FindControl<global::Avalonia.Controls.StackPanel>(ResourceKeys.ed());
            WebAccessPanel = this.FindControl<global::Avalonia.Controls.StackPanel>(ResourceKeys.eE());
            VersionBlock = this.FindControl<global::Avalonia.Controls.TextBlock>(ResourceKeys.iB());
            BuildBlock = this.FindControl<global::Avalonia.Controls.TextBlock>(ResourceKeys.ib());
            AuthorText = this.FindControl<global::Avalonia.Controls.TextBlock>(ResourceKeys.iC());
            DateBlock = this.FindControl<global::Avalonia.Controls.TextBlock>(ResourceKeys.ic());
            UrlBlock = this.FindControl<global::Avalonia.Controls.TextBlock>(ResourceKeys.C());
            InstallButton = this.FindControl<global::Avalonia.Controls.Button>(ResourceKeys.iD());
            SelectButton = this.FindControl<global::Avalonia.Controls.Button>(ResourceKeys.EL());
            UpdateButton = this.FindControl<global::Avalonia.Controls.Button>(ResourceKeys.id());
            ConfigureButton = this.FindControl<global::Avalonia.Controls.Button>(ResourceKeys.EM());
            RemoveButton = this.FindControl<global::Avalonia.Controls.Button>(ResourceKeys.Em());
        }

        /// <summary>
        /// Creates the whole visual tree in code, as a six-row grid with header, author, scrolling
        /// description, an empty panel, a details grid and a row of buttons. Every named control
        /// goes into one scope that is attached to this control at the end.
        /// </summary>
        private void BuildLayout()
        {
            var scope = new NameScope();

            var root = new Grid { Margin = new Thickness(0, 0, 10, 10) };
            root.RowDefinitions.Add(new RowDefinition(20, GridUnitType.Pixel));
            root.RowDefinitions.Add(new RowDefinition(20, GridUnitType.Pixel));
            // The star row gives the description all the height left over after the fixed and auto
            // rows.
            root.RowDefinitions.Add(new RowDefinition(1, GridUnitType.Star));
            root.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            root.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            root.RowDefinitions.Add(new RowDefinition(30, GridUnitType.Pixel));
            root.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
            Content = root;

            // Header
            var title = Register(scope, new TextBlock
            {
                Text = ResourceKeys.EH(),
                FontSize = 16,
                FontWeight = FontWeight.Bold
            }, ResourceKeys.EF());
            // The title and both badge panels share row 0; the badges align right so they sit on
            // the same line as the title.
            Grid.SetRow(title, 0);
            root.Children.Add(title);

            var installedPanel = Register(scope, new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                Orientation = Orientation.Horizontal,
                Spacing = 5
            }, ResourceKeys.ea());
            Grid.SetRow(installedPanel, 0);
            ToolTip.SetTip(installedPanel, FindAppResource(ResourceKeys.eF()));
            installedPanel.Children.Add(CreateColoredText(ResourceKeys.EW(), ResourceKeys.ab()));
            installedPanel.Children.Add(CreateIcon(ResourceKeys.ab(), ResourceKeys.dO()));
            root.Children.Add(installedPanel);

            var updatePanel = Register(scope, new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                Orientation = Orientation.Horizontal,
                Spacing = 5
            }, ResourceKeys.eB());
            Grid.SetRow(updatePanel, 0);
            ToolTip.SetTip(updatePanel, FindAppResource(ResourceKeys.ef()));
            updatePanel.Children.Add(CreateColoredText(ResourceKeys.@if(), ResourceKeys.ab()));
            updatePanel.Children.Add(CreateIcon(ResourceKeys.ab(), ResourceKeys.eG()));
            root.Children.Add(updatePanel);

            var author = Register(scope, new TextBlock { Text = ResourceKeys.iG() }, ResourceKeys.eb());
            Grid.SetRow(author, 1);
            root.Children.Add(author);

            // Description
            var scrollViewer = new ScrollViewer
            {
                Margin = new Thickness(0, 10, 0, 10),
                VerticalAlignment = VerticalAlignment.Stretch
            };
            Grid.SetRow(scrollViewer, 2);
            scrollViewer.Content = Register(scope, new TextBlock
            {
                Text = ResourceKeys.eH(),
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 0, 15, 0)
            }, ResourceKeys.Ef());
            root.Children.Add(scrollViewer);

            // An empty panel in auto row 3, so this row's height comes only from its 20-pixel top
            // and bottom margins.
            var spacerPanel = new StackPanel
            {
                Orientation = Orientation.Vertical,
                Spacing = 5,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 20, 0, 20)
            };
            Grid.SetRow(spacerPanel, 3);
            root.Children.Add(spacerPanel);

            // Details
            var details = new Grid
            {
                Margin = new Thickness(0, 20, 0, 20),
                HorizontalAlignment = HorizontalAlignment.Center
            };
            Grid.SetRow(details, 4);
            details.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            details.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            details.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            // A fixed 20-pixel gap between the badges in rows 0 to 2 and the field rows 4 to 8.
            details.RowDefinitions.Add(new RowDefinition(20, GridUnitType.Pixel));
            details.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            details.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            details.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            details.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            details.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            // Three columns: labels, a 10-pixel gutter, then values that take the rest of the
            // width.
            details.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            details.ColumnDefinitions.Add(new ColumnDefinition(10, GridUnitType.Pixel));
            details.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));

            var verifiedPanel = CreatePermissionPanel(scope, ResourceKeys.eD(), 0, ResourceKeys.ei());
            verifiedPanel.Children.Add(CreateIcon(ResourceKeys.aC(), ResourceKeys.dO()));
            // The verified badge's text uses the same key as its control name, while the other
            // badges use separate text keys.
            verifiedPanel.Children.Add(CreateColoredText(ResourceKeys.eD(), ResourceKeys.aC()));
            details.Children.Add(verifiedPanel);

            var fileAccessPanel = CreatePermissionPanel(scope, ResourceKeys.ed(), 1, ResourceKeys.eJ());
            fileAccessPanel.Children.Add(CreateIcon(ResourceKeys.ac(), ResourceKeys.Ct()));
            fileAccessPanel.Children.Add(CreateColoredText(ResourceKeys.ig(), ResourceKeys.ac()));
            details.Children.Add(fileAccessPanel);

            var webAccessPanel = CreatePermissionPanel(scope, ResourceKeys.eE(), 2, ResourceKeys.ej());
            webAccessPanel.Children.Add(CreateIcon(ResourceKeys.ac(), ResourceKeys.Ct()));
            webAccessPanel.Children.Add(CreateColoredText(ResourceKeys.iH(), ResourceKeys.ac()));
            details.Children.Add(webAccessPanel);

            details.Children.Add(CreateFieldLabel(ResourceKeys.ih(), 4, ResourceKeys.iI()));
            details.Children.Add(CreateFieldValue(scope, ResourceKeys.iB(), ResourceKeys.ii(), 4, ResourceKeys.iI()));

            details.Children.Add(CreateFieldLabel(ResourceKeys.iJ(), 5, ResourceKeys.ij()));
            details.Children.Add(CreateFieldValue(scope, ResourceKeys.ib(), ResourceKeys.iK(), 5, ResourceKeys.ij()));

            details.Children.Add(CreateFieldLabel(ResourceKeys.ik(), 6, ResourceKeys.iL()));
            details.Children.Add(CreateFieldValue(scope, ResourceKeys.iC(), ResourceKeys.il(), 6, ResourceKeys.iL()));

            details.Children.Add(CreateFieldLabel(ResourceKeys.iM(), 7, ResourceKeys.im()));
            details.Children.Add(CreateFieldValue(scope, ResourceKeys.ic(), ResourceKeys.iN(), 7, ResourceKeys.im()));

            // The URL label gets no tooltip, so null is passed and CreateFieldLabel skips the
            // tooltip.
            details.Children.Add(CreateFieldLabel(ResourceKeys.@in(), 8, null));
            // Built directly rather than with CreateFieldValue because it needs the link brush and
            // wrapping and has no tooltip.
            var url = Register(scope, new TextBlock
            {
                Foreground = FindAppResource(ResourceKeys.ab()) as IBrush,
                Text = ResourceKeys.iO(),
                TextWrapping = TextWrapping.Wrap
            }, ResourceKeys.C());
            Grid.SetRow(url, 8);
            Grid.SetColumn(url, 2);
            details.Children.Add(url);

            root.Children.Add(details);

            // Buttons
            var buttons = new StackPanel
            {
                Spacing = 10,
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 15, 0, 15)
            };
            Grid.SetRow(buttons, 5);
            buttons.Children.Add(CreateButton(scope, ResourceKeys.iD(), ResourceKeys.io(), ResourceKeys.iP(), InstallButton_Click));
            buttons.Children.Add(CreateButton(scope, ResourceKeys.EL(), ResourceKeys.Eo(), ResourceKeys.EP(), SelectButton_Click));
            buttons.Children.Add(CreateButton(scope, ResourceKeys.id(), ResourceKeys.ip(), ResourceKeys.ER(), UpdateButton_Click));
            buttons.Children.Add(CreateButton(scope, ResourceKeys.EM(), ResourceKeys.Eq(), ResourceKeys.ER(), ConfigureButton_Click));
            buttons.Children.Add(CreateButton(scope, ResourceKeys.Em(), ResourceKeys.Er(), ResourceKeys.ES(), RemoveButton_Click));
            root.Children.Add(buttons);

            // Must follow every Register call, since InitializeComponent's lookups search the
            // scope attached to this control.
            NameScope.SetNameScope(this, scope);
            scope.Complete();
        }

        /// <summary>
        /// Sets both the control's Name and its entry in the scope, so FindControl can resolve it.
        /// </summary>
        private static T Register<T>(INameScope scope, T control, string name) where T : Control
        {
            control.Name = name;
            scope.Register(name, control);
            return control;
        }

        /// <summary>
        /// Looks the key up for the application's current theme variant. It returns null when there
        /// is no application or the key is missing, and the callers' IBrush casts then give a null
        /// brush.
        /// </summary>
        private static object FindAppResource(string key)
        {
            var app = Application.Current;
            return app != null && app.TryGetResource(key, app.ActualThemeVariant, out var value) ? value : null;
        }

        /// <summary>
        /// Draws a 15-pixel square in the resource brush, shaped by the bitmap at maskPath used as
        /// an opacity mask. maskPath must be an absolute URI, because the single-argument Uri
        /// constructor rejects relative strings.
        /// </summary>
        private static Rectangle CreateIcon(string fillKey, string maskPath)
        {
            return new Rectangle
            {
                Width = 15,
                Height = 15,
                Fill = FindAppResource(fillKey) as IBrush,
                OpacityMask = new ImageBrush { Source = new Bitmap(AssetLoader.Open(new Uri(maskPath))) }
            };
        }

        private static TextBlock CreateColoredText(string text, string foregroundKey)
        {
            return new TextBlock
            {
                Text = text,
                Foreground = FindAppResource(foregroundKey) as IBrush
            };
        }

        /// <summary>
        /// Spans all three detail columns so the badge is not limited to the label column's width.
        /// </summary>
        private static StackPanel CreatePermissionPanel(INameScope scope, string name, int row, string tipKey)
        {
            var panel = Register(scope, new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 10,
                Margin = new Thickness(3),
                HorizontalAlignment = HorizontalAlignment.Left
            }, name);
            Grid.SetRow(panel, row);
            Grid.SetColumnSpan(panel, 3);
            ToolTip.SetTip(panel, FindAppResource(tipKey));
            return panel;
        }

        private static TextBlock CreateFieldLabel(string text, int row, string tipKey)
        {
            var label = new TextBlock
            {
                Text = text,
                FontWeight = FontWeight.Bold,
                Margin = new Thickness(3),
                VerticalAlignment = VerticalAlignment.Top
            };
            Grid.SetRow(label, row);
            Grid.SetColumn(label, 0);
            // A null key skips the tooltip entirely instead of setting a null tip.
            if (tipKey != null)
            {
                ToolTip.SetTip(label, FindAppResource(tipKey));
            }
            return label;
        }

        private static TextBlock CreateFieldValue(INameScope scope, string name, string text, int row, string tipKey)
        {
            var value = Register(scope, new TextBlock { Text = text }, name);
            Grid.SetRow(value, row);
            Grid.SetColumn(value, 2);
            // Unlike the label, the value always looks its tooltip up, so a missing key leaves a
            // null tip.
            ToolTip.SetTip(value, FindAppResource(tipKey));
            return value;
        }

        private static Button CreateButton(INameScope scope, string name, string content, string tipKey, EventHandler<RoutedEventArgs> click)
        {
            var button = Register(scope, new Button { Content = content }, name);
            button.Click += click;
            // A binding with only a Source and no path binds the height to that resource value
            // itself, while the width stays fixed at 80.
            button.Bind(Layoutable.HeightProperty, new Binding { Source = FindAppResource(ResourceKeys.N()) });
            button.Width = 80;
            ToolTip.SetTip(button, FindAppResource(tipKey));
            return button;
        }
    }
}
