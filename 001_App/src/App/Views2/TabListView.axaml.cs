/*
 * A horizontal strip of keyed entries, each a row holding a clickable label and a small action
 * button, built at run time by copying properties from prototype controls in the markup. The
 * constructor loads the markup and then clears the container, so the prototype row is taken off
 * screen but stays referenced and is only ever read. The entries dictionary and the container's
 * children always hold the same rows. Key lookups use the dictionary, and position lookups walk
 * the children. Clicks are reported through two handler fields with the entry's key passed as the
 * sender.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using App.Views;
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Views2
{
    public partial class EntryListControl : UserControl
    {
        /// <summary>
        /// Maps each key to its row panel, and every row here is also a child of entryContainer.
        /// The click handlers find a row's key by matching the panel's position in Values to the
        /// same position in Keys, which works because a Dictionary enumerates both in the same
        /// order.
        /// </summary>
        public Dictionary<string, StackPanel> entries = new Dictionary<string, StackPanel>();

        public EntryListControl()
        {
            InitializeComponent(true);
            // Removes the markup prototype row from view while leaving entryRowTemplate,
            // labelTemplate and buttonTemplate set for AddEntry to copy.
            ClearEntries();

            this.SizeChanged += OnSizeChanged;
        }

        public void ClearEntries()
        {
            entryContainer.Children.Clear();
            entries.Clear();
        }

        public StackPanel AddEntry(string key, string text, string tooltip = null)
        {
            // A duplicate key is refused with null, and nothing is added or scrolled.
            if (entries.ContainsKey(key))
            {
                return null;
            }

            TextBlock menuItemTextBlock = new TextBlock();
            menuItemTextBlock.Text = text;
            menuItemTextBlock.VerticalAlignment = labelTemplate.VerticalAlignment;
            menuItemTextBlock.HorizontalAlignment = labelTemplate.HorizontalAlignment;
            menuItemTextBlock.Margin = labelTemplate.Margin;
            menuItemTextBlock.Foreground = labelTemplate.Foreground;
            menuItemTextBlock.PointerPressed += OnItemClicked;

            Button saveMenuItem = new Button();
            saveMenuItem.Background = buttonTemplate.Background;
            saveMenuItem.OpacityMask = buttonTemplate.OpacityMask;
            saveMenuItem.Margin = buttonTemplate.Margin;
            saveMenuItem.VerticalAlignment = buttonTemplate.VerticalAlignment;
            saveMenuItem.HorizontalAlignment = buttonTemplate.HorizontalAlignment;
            saveMenuItem.Width = buttonTemplate.Width;
            saveMenuItem.Height = buttonTemplate.Height;
            saveMenuItem.Click += OnItemDeleteClicked;

            StackPanel menuItemPanel = new StackPanel();
            menuItemPanel.Orientation = entryRowTemplate.Orientation;
            menuItemPanel.Margin = entryRowTemplate.Margin;
            menuItemPanel.Height = entryRowTemplate.Height;
            // The label must be child 0 and the button child 1, because RemoveEntry casts them by
            // those positions.
            menuItemPanel.Children.Add(menuItemTextBlock);
            menuItemPanel.Children.Add(saveMenuItem);
            ControlExtensions2.SetTooltipText(menuItemPanel, tooltip);

            // Add it to the list
            this.entryContainer.Children.Add(menuItemPanel);

            // Add the object to the list
            entries.Add(key, menuItemPanel);

            // Scroll all the way to the right
            this.scroller.ScrollToEnd();

            return menuItemPanel;
        }

        public void RemoveEntry(string key)
        {
            if (!entries.ContainsKey(key))
            {
                return;
            }
            // The handlers are detached before the row is removed so the row no longer refers back
            // to this control.
            TextBlock menuItemTextBlock = (TextBlock)entries[key].Children[0];
            Button buttonSave = (Button)entries[key].Children[1];
            menuItemTextBlock.PointerPressed -= OnItemClicked;
            buttonSave.Click -= OnItemDeleteClicked;
            this.entryContainer.Children.Remove(entries[key]);
            entries.Remove(key);
        }

        public void HighlightEntry(string key)
        {
            if (!entries.ContainsKey(key))
            {
                return;
            }

            // Clearing every row first keeps at most one row highlighted; an unknown key returns
            // early and leaves the current highlight as it was.
            foreach (string item in entries.Keys)
            {
                entries[item].Background = Brushes.Transparent;
            }

            entries[key].Background = new SolidColorBrush(Color.FromRgb(70, 70, 80), 1);
        }

        public int IndexOfEntry(string key)
        {
            if (!entries.ContainsKey(key))
            {
                return -1;
            }

            int n = 0;
            // Every child is a StackPanel because only AddEntry adds children, so the result is
            // the on-screen position, which is insertion order among the entries that remain.
            foreach (StackPanel item in this.entryContainer.Children)
            {
                if(entries[key] == item)
                {
                    return n;
                }
                n++;
            }
            return -1;
        }

        public string GetEntryKey(int index)
        {
            // This only checks the upper bound: with 3 entries, index 3 gives 2 < 3 and returns
            // null.
            if((this.entryContainer.Children.Count - 1) < index)
            {
                return null;
            }

            return entries.Keys.ToList()[entries.Values.ToList().IndexOf((StackPanel)this.entryContainer.Children[index])];
        }

        private void FixOverflowPadding()
        {
            // When the entries are wider than the control, the scrollbar is shown and the bottom
            // margin drops from 5 to 0.
            if (this.entryContainer.Bounds.Width > this.Bounds.Width)
            {
                scroller.HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Visible;
                this.entryContainer.Margin = new(5, 0, 0, 0);
            }
            else
            {
                scroller.HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Hidden;
                this.entryContainer.Margin = new(5, 0, 0, 5);
            }
        }

        private void OnItemClicked(object sender, PointerPressedEventArgs e)
        {
            TextBlock tb = (TextBlock)sender;
            StackPanel panel = (StackPanel)tb.Parent;
            string name = this.entries.Keys.ToList()[this.entries.Values.ToList().IndexOf(panel)];
            // The key is passed as the sender with no event args, so subscribers recover it by
            // casting sender to string.
            EntryClicked?.Invoke(name, null);
        }

        private void OnItemDeleteClicked(object sender, EventArgs e)
        {
            Button b = (Button)sender;
            StackPanel panel = (StackPanel)b.Parent;
            string name = this.entries.Keys.ToList()[this.entries.Values.ToList().IndexOf(panel)];
            // This only reports the key, and removing the row is left to the subscriber, for
            // example by calling RemoveEntry.
            EntryActionRequested?.Invoke(name, null);
        }

        private void OnMouseWheel(object sender, PointerWheelEventArgs e)
        {
            // The viewer scrolls only horizontally, so a vertical wheel is mapped to it: up moves
            // left, and down or a zero delta moves right.
            if(e.Delta.Y > 0)
            {
                this.scroller.LineLeft();
            }
            else
            {
                this.scroller.LineRight();
            }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            FixOverflowPadding();
        }

        public EventHandler EntryClicked;
        public EventHandler EntryActionRequested;
    }
}
