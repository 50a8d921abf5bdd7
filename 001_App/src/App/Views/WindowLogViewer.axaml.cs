/*
 * Hosts a live debug-log viewer inside a resizable floating window sized like the main window. The
 * constructor builds a checkable menu item per DebugCategory, then UpdateUI opens a log session
 * that filters by the category list. Each Updated event from the session queues Update on the UI
 * thread, which rebuilds the editor text from the session's lines and scrolls to the end. Menu
 * handlers reload, stop or copy the session, and set all or no categories, with UpdateFilter
 * syncing checkmarks to the session's category list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using AvaloniaEdit.Rendering;
using CyviTra;
using A;
using App.Model;
using App.Views2;

namespace App.Views
{
    public partial class DebugLogWindow : UserControl
    {
        /// <summary>
        /// Defaults to every DebugCategory value, so all categories are shown unless the
        /// constructor receives a list.
        /// </summary>
        private List<DebugCategory> _categories = Enum.GetValues(typeof(DebugCategory)).Cast<DebugCategory>().ToList();

        public FloatingWindow Window;
        private LogSession _logSession;

        public DebugLogWindow(string title = null, List<DebugCategory> categories = null)
        {
            InitializeComponent();

            Window = new FloatingWindow(this, title ?? Strings.TransparentOverlayDebugWindow, true, true)
            {
                CanResize = true,
                Width = MainWindow.Instance.Width,
                Height = MainWindow.Instance.Height
            };

            Window.MaximizeEnabled = true;
            Window.ShowHeader = true;
            logEditor.TextArea.TextView.LineTransformers.Add(new DebugLogColorizer());
            logEditor.TextArea.SelectionBrush = Brushes.DarkSlateBlue;

            // A caller-supplied list replaces the default and decides which checkboxes start
            // checked.
            if (categories != null)
                _categories = categories;

            foreach (var category in Enum.GetValues<DebugCategory>())
            {
                // The Tag holds the enum value so UpdateFilter can find this item later; any
                // "Debug" text is removed from the label.
                var categoryItem = new MenuItem() { Tag = category, Header = category.ToString().Replace("Debug", ""), ToggleType = MenuItemToggleType.CheckBox, IsChecked = _categories.Contains(category) };
                categoryItem.Click += (s, e) =>
                {
                    // Toggles membership, then redraws every checkmark from the session's
                    // categories.
                    if (_categories.Contains(category))
                        _categories.Remove(category);
                    else
                        _categories.Add(category);
                    UpdateFilter();
                };
                categoryMenu.Items.Add(categoryItem);
            }

            // This must follow the category setup, because the session takes _categories as its
            // filter.
            UpdateUI();

            Window.Closed += Window_Closed;
        }

        private void UpdateUI()
        {
            // A reload replaces the session, so the old one stops feeding this window.
            _logSession?.Stop();
            _logSession = Logger.DebugLog();
            // The session filters its lines by this list.
            _logSession.Categories = _categories;

            logEditor.Text = string.Empty;

            _logSession.Updated += LogSession_Updated;
        }

        public void Reload()
        {
            Window.Display();
        }

        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            UpdateUI();
        }

        private void MenuItem_Click_2(object sender, RoutedEventArgs e)
        {
            _logSession.Stop();
        }

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.Clipboard.SetTextAsync(string.Join(Environment.NewLine, _logSession.GetLines()));
        }

        private void MenuItem_Click_3(object sender, RoutedEventArgs e)
        {
            _logSession.Categories.Clear();
            _logSession.Categories.AddRange(Enum.GetValues<DebugCategory>().Cast<DebugCategory>().ToList());
            UpdateFilter();
        }

        private void MenuItem_Click_4(object sender, RoutedEventArgs e)
        {
            _logSession.Categories.Clear();
            UpdateFilter();
        }

        private void UpdateFilter()
        {
            // Items are matched by Tag, so All, None and the separator have no enum Tag and stay
            // unchanged.
            foreach (var category in Enum.GetValues<DebugCategory>().Cast<DebugCategory>().ToList())
                foreach (var menuItem in categoryMenu.Items.OfType<MenuItem>().Where(t => Equals(t.Tag, category)))
                    menuItem.IsChecked = _logSession.Categories.Contains(category);
        }

        private void Window_Closed(object s, EventArgs d)
        {
            _logSession.Stop();
        }

        private void LogSession_Updated(object s, EventArgs d)
        {
            // InvokeAsync queues Update on the UI thread, so the editor is touched only there.
            Dispatcher.UIThread.InvokeAsync(Update);
        }

        private void Update()
        {
            // Skips redrawing once the application is closing.
            if (MainWindow.IsShuttingDown)
                return;

            var lines = _logSession.GetLines();
            logEditor.Text = string.Join(Environment.NewLine, lines) + Environment.NewLine;
            logEditor.TextArea.Caret.Position = new global::AvaloniaEdit.TextViewPosition(lines.Count + 1, 1);
            logEditor.TextArea.Caret.BringCaretToView();
        }
    }
}
