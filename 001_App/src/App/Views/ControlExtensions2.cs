/*
 * Helpers for Avalonia controls and the main window: finding combo box items by tag, tooltips,
 * window-relative positions, building context menus, loading assets and theme resources, and
 * running delayed work on the UI thread. The window-position helpers read MainWindow.Instance, so
 * the main window must exist before they are called.
 */
using System;
using System.Threading.Tasks;
using A;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using wa;

namespace App.Views
{
    internal static class ControlExtensions2
    {
        /// <summary>
        /// Returns the first item whose Tag equals tag, or null when no item matches. With
        /// normalize on, both tags pass through NameNormalizer.A before the comparison. Every item
        /// must be a ComboBoxItem with a string Tag, or the casts throw.
        /// </summary>
        public static ComboBoxItem FindComboBoxItem(this ComboBox comboBox, string tag, bool normalize = true)
        {
            if (normalize)
            {
                tag = NameNormalizer.A(tag);
            }

            foreach (var item in comboBox.Items)
            {
                var comboItem = (ComboBoxItem)item;
                var itemTag = (string)comboItem.Tag;
                if (normalize)
                {
                    itemTag = NameNormalizer.A(itemTag);
                }

                if (tag == itemTag)
                {
                    return comboItem;
                }
            }

            return null;
        }

        public static void SetTooltipText(this Control control, string text)
        {
            ToolTip.SetTip(control, text);
        }

        public static string GetTooltipText(this Control control)
        {
            return ToolTip.GetTip(control).ToString();
        }

        /// <summary>
        /// Converts the control's top-left corner from screen to window coordinates. For a normal
        /// window at (100, 50) and a control at screen (500, 300), the result is (400, 250). A
        /// maximized window uses the origin of the screen's working area instead of its own
        /// position.
        /// </summary>
        public static Point GetControlWindowPoint(this Control control)
        {
            var location = control.PointToScreen(new Point(0, 0)).ToPoint(1);
            double startX, startY;
            if (MainWindow.Instance.WindowState == Avalonia.Controls.WindowState.Maximized)
            {
                var screen = MainWindow.Instance.Screens.ScreenFromWindow(MainWindow.Instance);
                startX = screen.WorkingArea.X;
                startY = screen.WorkingArea.Y;
            }
            else
            {
                startX = GetWindowLeft();
                startY = GetWindowTop();
            }
            return new Point(location.X - startX, location.Y - startY);
        }

        /// <summary>
        /// The item is attached only when control is a ContextMenu or a MenuItem; for any other
        /// control it is returned unattached. The click handler ignores a null onClick.
        /// </summary>
        public static MenuItem AddMenuItem(this Control control, string header, System.Action onClick = null)
        {
            var item = new MenuItem();
            if (control is ContextMenu contextMenu)
            {
                contextMenu.Items.Add(item);
            }
            else if (control is MenuItem parentItem)
            {
                parentItem.Items.Add(item);
            }

            item.Header = header;
            item.Click += (_, _) => { onClick?.Invoke(); };
            return item;
        }

        public static double GetWindowLeft() => MainWindow.Instance.WindowState == Avalonia.Controls.WindowState.Maximized ? 0 : MainWindow.Instance.Position.X;

        public static double GetWindowTop() => MainWindow.Instance.WindowState == Avalonia.Controls.WindowState.Maximized ? 0 : MainWindow.Instance.Position.Y;

        public static ImageBrush LoadImageBrush(string path)
        {
            return new ImageBrush(new Avalonia.Media.Imaging.Bitmap(Avalonia.Platform.AssetLoader.Open(new Uri(ResourceKeys.fh() + path))));
        }

        public static SolidColorBrush GetBrushResource(string key) => (SolidColorBrush)Application.Current.Resources[key];

        public static Color GetColorResource(string key) => (Color)Application.Current.Resources[key];

        /// <summary>
        /// Merged dictionaries are searched in order for the current ActualThemeVariant, and the
        /// first hit wins; the result is null when no dictionary holds key.
        /// </summary>
        public static string FindThemeResourceString(string key)
        {
            foreach (var prov in Application.Current.Resources.MergedDictionaries)
            {
                if (prov.TryGetResource(key, Application.Current.ActualThemeVariant, out var res))
                {
                    return res.ToString();
                }
            }

            return null;
        }

        /// <summary>
        /// Only the measured size is checked, so a control with nonzero bounds counts as visible
        /// whatever its IsVisible flag says.
        /// </summary>
        public static bool IsControlVisible(this Control control) => !control.Bounds.Width.Equals(0) && !control.Bounds.Height.Equals(0);

        /// <summary>
        /// Returns at once. The delay runs on a background task, and action then runs on the UI
        /// thread unless MainWindow.IsShuttingDown has been set by then.
        /// </summary>
        public static void RunAfterDelay(int delayMilliseconds, System.Action action)
        {
            Task.Factory.StartNew(async () =>
            {
                await Task.Delay(delayMilliseconds);
                Avalonia.Threading.Dispatcher.UIThread.Invoke(() =>
                {
                    if (!MainWindow.IsShuttingDown)
                    {
                        action();
                    }
                });
            });
        }
    }
}
