/*
 * Builds a fixed-size about panel in code, hosts it in a FloatingWindow and fills its labels on
 * demand. The constructor lays out every control through InitializeComponent, which keeps
 * references to the labels that PopulateInfo later overwrites with build, license, operating
 * system, architecture and distributor values before centering and showing the popup. CopyAll
 * computes the same values again into one string for the clipboard rather than reading the labels,
 * so the two methods must be changed together. Each value in the entry table is opened through
 * OpenText when the pointer is released over it, and CloseWindow closes the shared popup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using A;
using App.Model;
using App.Views;
using App.Views2;
using CyviTra.Servers.Common;
using System;
using System.Runtime.InteropServices;
using wa;

namespace Views
{
    public class AboutWindow : UserControl
    {
        /// <summary>
        /// Created once per instance after the layout exists; PopulateInfo displays it and
        /// CloseWindow closes it.
        /// </summary>
        private FloatingWindow popup;

        internal Grid RootGrid;
        internal TextBlock VersionText;
        internal TextBlock BuildTypeText;
        internal TextBlock CopyNoticeText;
        internal TextBlock BuildNumberText;
        internal TextBlock BuildTypeDetailText;
        internal TextBlock ModeText;
        internal TextBlock ModeDetailText;
        internal TextBlock OsText;
        internal TextBlock ArchitectureText;
        internal TextBlock DistributorText;
        internal TextBlock FooterText;

        public AboutWindow()
        {
            // Must run before PopulateInfo, which writes to label fields that stay null until this
            // call creates them.
            InitializeComponent();
            popup = new FloatingWindow(this, ResourceKeys.Kp(), true, true);
        }

        /// <summary>
        /// Returns this so the call can be chained onto construction. The copy notice is hidden on
        /// every call, so no confirmation from an earlier copy stays visible.
        /// </summary>
        public AboutWindow PopulateInfo()
        {
            CopyNoticeText.IsVisible = false;
            VersionText.Text = ResourceKeys.KQ() + AppInfo.BuildInfo.Build.ToString();
            BuildTypeText.Text = AppInfo.BuildInfo.GetBuildType().ToString();
            BuildNumberText.Text = AppInfo.BuildInfo.Build.ToString();
            BuildTypeDetailText.Text = AppInfo.BuildInfo.GetBuildType().ToString();
            // Both mode labels use the same pair of strings, the first for true and the second for
            // false. This one follows whether licensing is enforced, the next one whether
            // activation is valid.
            ModeText.Text = LicenseManager.EnforceLicense ? ResourceKeys.BI() : ResourceKeys.Bh();
            ModeDetailText.Text = LicenseManager.IsActivationValid() ? ResourceKeys.BI() : ResourceKeys.Bh();
            OsText.Text = OperatingSystem.IsWindows() ? ResourceKeys.Bi() : ResourceKeys.BJ();
            ArchitectureText.Text = RuntimeInformation.ProcessArchitecture.ToString();
            DistributorText.Text = DeviceMonitor.IsEnabled() ? ClientDistributor.GitHub.ToString() : ClientDistributor.MicrosoftStore.ToString();
            // The year comes from the local clock at the moment of each call.
            FooterText.Text = ResourceKeys.Kq() + DateTime.Now.Year.ToString() + ResourceKeys.KR();

            popup.PositionWindow(FloatingWindow.WindowPosition.Center);
            popup.Display();

            return this;
        }

        private void OpenText(object? sender, PointerReleasedEventArgs e)
        {
            // The clicked label's own text is the target, so each entry opens whatever value it
            // displays. The cast relies on the handler being attached only to TextBlocks, as
            // AddEntryRow does.
            ProcessHelper.StartProcess((sender as TextBlock).Text, ResourceKeys.a());
        }

        private void CopyAll(object? sender, RoutedEventArgs e)
        {
            // The notice stays visible until the next PopulateInfo call hides it.
            CopyNoticeText.IsVisible = true;
            var info =
                ResourceKeys.Kr() +
                ResourceKeys.KS() + AppInfo.BuildInfo.Build + ResourceKeys.Bb() +
                ResourceKeys.Ks() + AppInfo.BuildInfo.GetBuildType() + ResourceKeys.Bb() +
                ResourceKeys.KT() +
                (LicenseManager.EnforceLicense ? ResourceKeys.BI() : ResourceKeys.Bh()) + ResourceKeys.Kt() +
                (LicenseManager.IsActivationValid() ? ResourceKeys.BI() : ResourceKeys.Bh()) + ResourceKeys.KU() +
                (OperatingSystem.IsWindows() ? ResourceKeys.Bi() : ResourceKeys.BJ()) + ResourceKeys.Bb() +
                ResourceKeys.Ku() + RuntimeInformation.ProcessArchitecture + ResourceKeys.Bb() +
                ResourceKeys.KV() + (DeviceMonitor.IsEnabled() ? ClientDistributor.GitHub : ClientDistributor.MicrosoftStore) + ResourceKeys.Bb();

            // The returned task is not awaited, so the handler returns before the clipboard write
            // completes.
            MainWindow.Instance.Clipboard.SetTextAsync(info);
        }

        private void CloseWindow(object? sender, RoutedEventArgs e)
        {
            popup.Close();
        }

        /// <summary>
        /// With loadXaml false nothing is built and every label field stays null. The nine root
        /// rows hold, in order: header, separator, copy line, detail grid, separator, section
        /// title, entry table, an empty spacer, and the footer row shared by the footer text and
        /// close button.
        /// </summary>
        public void InitializeComponent(bool loadXaml = true)
        {
            if (!loadXaml)
                return;

            Width = 500;
            Height = 700;

            RootGrid = new Grid
            {
                Name = ResourceKeys.dH(),
                Margin = new Thickness(30, 0, 30, 0),
                RowDefinitions = new RowDefinitions("150,10,40,130,30,40,*,20,60")
            };
            Content = RootGrid;

            // Header: logo, title, version and build type
            var header = new Grid
            {
                RowDefinitions = new RowDefinitions("30,2*,*,30"),
                ColumnDefinitions = new ColumnDefinitions("1.2*,*,*")
            };
            Grid.SetRow(header, 0);
            RootGrid.Children.Add(header);

            var logo = new Image
            {
                Source = LoadBitmap(ResourceKeys.dN()),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetRow(logo, 1);
            Grid.SetRowSpan(logo, 2);
            Grid.SetColumn(logo, 0);
            header.Children.Add(logo);

            var title = CreateLabel(ResourceKeys.M());
            title.FontSize = 25;
            title.FontWeight = FontWeight.SemiBold;
            Grid.SetRow(title, 1);
            Grid.SetColumn(title, 1);
            Grid.SetColumnSpan(title, 2);
            header.Children.Add(title);

            VersionText = CreateLabel(ResourceKeys.kB());
            VersionText.Name = ResourceKeys.dh();
            VersionText.FontSize = 13;
            VersionText.Margin = new Thickness(5, 0, 0, 0);
            Grid.SetRow(VersionText, 2);
            Grid.SetColumn(VersionText, 1);
            header.Children.Add(VersionText);

            BuildTypeText = new TextBlock
            {
                Name = ResourceKeys.Kv(),
                Text = ResourceKeys.kb(),
                FontSize = 13,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetRow(BuildTypeText, 2);
            Grid.SetColumn(BuildTypeText, 1);
            header.Children.Add(BuildTypeText);

            var topSeparator = new Separator();
            Grid.SetRow(topSeparator, 1);
            RootGrid.Children.Add(topSeparator);

            // Copy-to-clipboard line
            var copyPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetRow(copyPanel, 2);
            RootGrid.Children.Add(copyPanel);

            var copyLabel = CreateLabel(ResourceKeys.kC());
            copyLabel.FontSize = 15;
            SetForegroundResource(copyLabel, ResourceKeys.aJ());
            copyPanel.Children.Add(copyLabel);

            var copyButton = new Button
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                Width = 12,
                Height = 12,
                Margin = new Thickness(5, 0, 0, 0),
                OpacityMask = new ImageBrush { Source = LoadBitmap(ResourceKeys.gz()) }
            };
            Grid.SetRow(copyButton, 2);
            copyButton.Classes.Add(ResourceKeys.CW());
            copyButton.Click += CopyAll;
            copyPanel.Children.Add(copyButton);

            CopyNoticeText = CreateLabel(ResourceKeys.kc());
            CopyNoticeText.Name = ResourceKeys.KW();
            CopyNoticeText.Width = 100;
            CopyNoticeText.Margin = new Thickness(5, 0, 0, 0);
            SetForegroundResource(CopyNoticeText, ResourceKeys.aN());
            copyPanel.Children.Add(CopyNoticeText);

            // Build and system details
            var details = new UniformGrid { Columns = 4 };
            Grid.SetRow(details, 3);
            RootGrid.Children.Add(details);

            details.Children.Add(CreateLabel(ResourceKeys.kD()));
            BuildNumberText = CreateLabel(ResourceKeys.kd());
            BuildNumberText.Name = ResourceKeys.Kw();
            details.Children.Add(BuildNumberText);

            details.Children.Add(CreateLabel(ResourceKeys.kE()));
            BuildTypeDetailText = CreateLabel(ResourceKeys.kb());
            BuildTypeDetailText.Name = ResourceKeys.KX();
            details.Children.Add(BuildTypeDetailText);

            details.Children.Add(CreateLabel(ResourceKeys.ke()));
            ModeText = CreateLabel(ResourceKeys.BI());
            ModeText.Name = ResourceKeys.Kx();
            details.Children.Add(ModeText);

            details.Children.Add(CreateLabel(ResourceKeys.kF()));
            ModeDetailText = CreateLabel(ResourceKeys.BI());
            ModeDetailText.Name = ResourceKeys.KY();
            details.Children.Add(ModeDetailText);

            details.Children.Add(CreateLabel(ResourceKeys.kf()));
            OsText = CreateLabel(ResourceKeys.Bi());
            OsText.Name = ResourceKeys.Ky();
            details.Children.Add(OsText);

            details.Children.Add(CreateLabel(ResourceKeys.kG()));
            ArchitectureText = CreateLabel(ResourceKeys.kg());
            ArchitectureText.Name = ResourceKeys.KZ();
            details.Children.Add(ArchitectureText);

            details.Children.Add(CreateLabel(ResourceKeys.kH()));
            DistributorText = CreateLabel(ResourceKeys.Bs());
            DistributorText.Name = ResourceKeys.Kz();
            details.Children.Add(DistributorText);

            var middleSeparator = new Separator();
            Grid.SetRow(middleSeparator, 4);
            RootGrid.Children.Add(middleSeparator);

            var sectionTitle = CreateLabel(ResourceKeys.kh());
            sectionTitle.FontSize = 15;
            SetForegroundResource(sectionTitle, ResourceKeys.aJ());
            Grid.SetRow(sectionTitle, 5);
            RootGrid.Children.Add(sectionTitle);

            // Table of entries that can be opened
            var entries = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("1.3*,3*,0.5*"),
                RowDefinitions = new RowDefinitions("*,5,*,5,*,5,*,5,*,5,*,5")
            };
            Grid.SetRow(entries, 6);
            RootGrid.Children.Add(entries);

            AddHeaderCell(entries, ResourceKeys.kI(), 0);
            AddHeaderCell(entries, ResourceKeys.ki(), 1);
            AddHeaderCell(entries, ResourceKeys.kJ(), 2);
            AddSeparatorRow(entries, 1);

            AddEntryRow(entries, 2, ResourceKeys.kj(), ResourceKeys.kK());
            AddEntryRow(entries, 4, ResourceKeys.kL(), ResourceKeys.kl());
            AddEntryRow(entries, 6, ResourceKeys.kM(), ResourceKeys.km());
            AddEntryRow(entries, 8, ResourceKeys.kN(), ResourceKeys.kn());
            AddEntryRow(entries, 10, ResourceKeys.kO(), ResourceKeys.ko());

            // Footer and close button
            FooterText = CreateLabel(ResourceKeys.kP());
            FooterText.Name = ResourceKeys.kA();
            SetForegroundResource(FooterText, ResourceKeys.aN());
            Grid.SetRow(FooterText, 8);
            RootGrid.Children.Add(FooterText);

            var closeButton = new Button
            {
                Content = ResourceKeys.cq(),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                Height = 35,
                Width = 90
            };
            Grid.SetRow(closeButton, 8);
            closeButton.Click += CloseWindow;
            RootGrid.Children.Add(closeButton);
        }

        /// <summary>
        /// Callers pass the even rows 2 to 10, so each entry lands on a star-sized row and its
        /// separator on the 5-pixel row below. For example, row 10 places its separator in row 11,
        /// the last of the twelve rows.
        /// </summary>
        private void AddEntryRow(Grid grid, int row, string label, string value)
        {
            var labelText = CreateLabel(label);
            Grid.SetRow(labelText, row);
            Grid.SetColumn(labelText, 0);
            grid.Children.Add(labelText);

            var valueText = CreateLabel(value);
            SetForegroundResource(valueText, ResourceKeys.aJ());
            valueText.PointerReleased += OpenText;
            Grid.SetRow(valueText, row);
            Grid.SetColumn(valueText, 1);
            grid.Children.Add(valueText);

            var noteText = CreateLabel(ResourceKeys.kk());
            Grid.SetRow(noteText, row);
            Grid.SetColumn(noteText, 2);
            grid.Children.Add(noteText);

            AddSeparatorRow(grid, row + 1);
        }

        private static void AddHeaderCell(Grid grid, string text, int column)
        {
            var cell = CreateLabel(text);
            cell.FontWeight = FontWeight.SemiBold;
            Grid.SetRow(cell, 0);
            Grid.SetColumn(cell, column);
            grid.Children.Add(cell);
        }

        private static void AddSeparatorRow(Grid grid, int row)
        {
            var separator = new Separator();
            Grid.SetRow(separator, row);
            // Spans all three columns, so the line runs across label, value and note.
            Grid.SetColumnSpan(separator, 3);
            grid.Children.Add(separator);
        }

        private static TextBlock CreateLabel(string text)
        {
            return new TextBlock
            {
                Text = text,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            };
        }

        private static void SetForegroundResource(TextBlock textBlock, string key)
        {
            // If no application is running, or the key resolves to something other than a brush,
            // the inherited foreground is kept.
            if (Application.Current?.FindResource(key) is IBrush brush)
                textBlock.Foreground = brush;
        }

        private static Bitmap LoadBitmap(string path)
        {
            // AssetLoader resolves a relative URI against the base URI passed next. Paths starting
            // with a slash are forced to be relative, while other paths may be absolute.
            var uri = path.StartsWith("/")
                ? new Uri(path, UriKind.Relative)
                : new Uri(path, UriKind.RelativeOrAbsolute);
            return new Bitmap(AssetLoader.Open(uri, new Uri(ResourceKeys.ka())));
        }
    }
}
