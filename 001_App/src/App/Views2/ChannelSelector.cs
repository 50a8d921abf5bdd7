/*
 * Wraps a ComboBox that lists channels 1 to 16, optionally after an "Any channel" entry, and
 * re-raises every selection change as the bubbling ChannelChanged event. Channels are exchanged as
 * zero-based numbers, with -1 meaning the any entry, by shifting the combo index by one when that
 * entry is shown.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace App.Views2
{
    public partial class ChannelSelector : UserControl
    {
        /// <summary>
        /// Bubbles, so ancestors can handle it without a reference to this control.
        /// </summary>
        public static readonly RoutedEvent<RoutedEventArgs> ChannelChangedEvent =
            RoutedEvent.Register<ChannelSelector, RoutedEventArgs>(nameof(ChannelChanged), RoutingStrategies.Bubble);
        
        public event EventHandler<RoutedEventArgs> ChannelChanged
        {
            add => AddHandler(ChannelChangedEvent, value);
            remove => RemoveHandler(ChannelChangedEvent, value);
        }
        bool showNoneItem = true;

        /// <summary>
        /// Changing it rebuilds the list, which resets the selection to the first item.
        /// </summary>
        public bool ShowNoneItem
        {
            get => showNoneItem;
            set
            {
                showNoneItem = value;
                setupItems();
            }
        }

        public ChannelSelector()
        {
            InitializeComponent();
            setupItems();
        }
        
        /// <summary>
        /// With the any entry shown, index 0 gives -1 and the item labelled 1 gives 0.
        /// </summary>
        public int GetSelectedChannel()
        {
            return ChannelComboBox.SelectedIndex - (showNoneItem ? 1 : 0);
        }

        /// <summary>
        /// Example: with the any entry shown, 3 selects index 4, the item labelled 4.
        /// </summary>
        public void SetSelectedChannel(int value)
        {
            ChannelComboBox.SelectedIndex = value + (showNoneItem ? 1 : 0);
        }

        void setupItems()
        {
            ChannelComboBox.Items.Clear();
            if (showNoneItem)
            {
                ComboBoxItem anyItem = new ComboBoxItem();
                anyItem.Content = "Any channel";
                ChannelComboBox.Items.Add(anyItem);
                ChannelComboBox.SelectedIndex = 0;
            }
            for (int i = 0; i < 16; ++i)
            {
                ComboBoxItem channelItem = new ComboBoxItem();
                channelItem.Content = (i + 1).ToString();
                ChannelComboBox.Items.Add(channelItem);

            }
            ChannelComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Also raised when the selection is changed in code, such as by SetSelectedChannel.
        /// </summary>
        void selectionChange(object sender, SelectionChangedEventArgs e)
        {
            RoutedEventArgs args = new RoutedEventArgs(ChannelChangedEvent, this);
            RaiseEvent(args);
        }
    }
}
