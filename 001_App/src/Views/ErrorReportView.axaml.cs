/*
 * Shows the file and the error in a read-only, wrapping text box inside a scroll viewer, with a
 * small image on top whose pointer release copies that text to the main window's clipboard. The
 * layout is built in code, and InitializeComponent, called by the constructor, finds the text box
 * again by name.
 * ShowReportPopup opens a centred popup menu and keeps it, so HideReportPopup can close it later.
 */
using System;
using System.IO;
using App.Views;
using App.Views2;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Avalonia.Platform;

namespace Views
{
    /// <summary>
    /// For simple errors
    /// </summary>
    public class ErrorReportView : UserControl
    {
        /// <summary>
        /// A new one is made on every ShowReportPopup call. HideReportPopup closes only the latest
        /// and does nothing before the first show.
        /// </summary>
        PopupMenu reportPopup;

        internal TextBox detailsTextBox;
        
        
        public ErrorReportView(FileInfo file, Exception exception)
        {
            this.InitializeComponent(true);
            this.detailsTextBox.Text = file?.FullName + Environment.NewLine + exception;
        }

        public PopupMenu ShowReportPopup()
        {
            this.reportPopup = new(this, true, true);
            this.reportPopup.AddItem(ResourceKeys.Iu());
            this.reportPopup.Show(PopupMenu.PopupPosition.Center);
            return this.reportPopup;
        }

        public void HideReportPopup()
        {
            if (this.reportPopup is not null)
            {
                this.reportPopup.Hide();
            }
        }
        
        /// <summary>
        /// Copies whatever the text box holds at the moment of release.
        /// </summary>
        void OnCopyIconReleased(object? s, PointerReleasedEventArgs e)
        {
            MainWindow.Instance.Clipboard.SetTextAsync(this.detailsTextBox.Text);
        }
        
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                this.LoadLayout();
            }
            this.detailsTextBox = this.FindNameScope()?.Find<TextBox>(ResourceKeys.IV());
        }

        void LoadLayout()
        {
            var nameScope = new NameScope();
            var baseUri = new Uri($"avares://{typeof(ErrorReportView).Assembly.GetName().Name}/");

            this.Width = 500d;
            this.Height = 200d;

            var grid = new Grid();
            if (Application.Current?.FindResource(ResourceKeys.ae()) is IBrush gridBackground)
            {
                grid.Background = gridBackground;
            }

            // A left margin of 466 in the 500-wide view places the icon near the right edge, and
            // ZIndex 10 keeps it above the text box.
            var copyIcon = new Image
            {
                Source = new Bitmap(AssetLoader.Open(new Uri(ResourceKeys.gz(), UriKind.RelativeOrAbsolute), baseUri)),
                Height = 14d,
                Width = 14d,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(466d, 20d, 0d, 0d),
                ZIndex = 10,
            };
            copyIcon.AddHandler(PointerReleasedEvent, this.OnCopyIconReleased, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            ToolTip.SetTip(copyIcon, Application.Current?.FindResource(ResourceKeys.IW()));
            grid.Children.Add(copyIcon);

            // Both brushes have alpha zero, so they are fully transparent. The width matches the
            // view's, and the horizontal scroll bar is always shown.
            var textBox = new TextBox
            {
                Name = ResourceKeys.IV(),
                Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
                BorderBrush = new ImmutableSolidColorBrush(0x00FFFFFFu),
                IsReadOnly = true,
                Margin = new Thickness(5d, 5d, 5d, 5d),
                ZIndex = 0,
                BorderThickness = new Thickness(0d, 0d, 0d, 0d),
                TextWrapping = TextWrapping.Wrap,
                Width = 500d,
            };
            textBox.Classes.Add(ResourceKeys.Iw());
            nameScope.Register(ResourceKeys.IV(), textBox);

            var scrollViewer = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Visible,
                Content = textBox,
            };
            grid.Children.Add(scrollViewer);

            this.Content = grid;

            NameScope.SetNameScope(this, nameScope);
            nameScope.Complete();
        }
    }
}
