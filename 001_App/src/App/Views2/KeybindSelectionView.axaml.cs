/*
 * Holds a shortcut as upper-cased key names joined by plus signs in one text box, which is the
 * control's only state. KeybindKeys parses that text into key codes on read and rebuilds it on
 * write. Every change goes through OnTextChanged, whether it comes from typing, the KeybindKeys
 * setter or a menu append. That handler normalises the text, refreshes the tooltip and raises
 * KeyChangedEvent. ButtonPositon chooses which side button is shown.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using System.Collections.Generic;
using System.Linq;
using SharpHook.Data;
using Avalonia.Controls.Notifications;
using System;
using MIDIrix_CrossPlatform.ui.util;
using CyviTra.Common;
using App.Model;
using App.Views;

namespace App.Views2
{
    public partial class KeyBindingEditor : UserControl
    {
        public enum ButtonPositions { LEFT, RIGHT };

        public List<KeyCode> KeybindKeys
        {
            // Splits the text on every plus, so "CTRL+A" becomes ["CTRL", "A"] before the names
            // are parsed.
            get => new List<KeyCode>(KeySimulator.ParseKeyNames(KeyTextBox.Text.Split('+').ToList()));
            set => KeyTextBox.Text = NameNormalizer.Convert(value.ConvertAll(keyCode => KeyCodeInfo.Get(keyCode).Name.ToUpper()).ToArray(), Constants.PLUS);
        }

        public List<KeyCode> Keys { get => KeybindKeys; set => KeybindKeys = value; }

        public List<KeyCode> A() => KeybindKeys;

        public void A(List<KeyCode> keys) => KeybindKeys = keys;

        public ButtonPositions ButtonPositon
        {
            // Reports RIGHT whenever the left panel is hidden, which matches the markup's starting
            // state.
            get => LeftPanel.IsVisible ? ButtonPositions.LEFT : ButtonPositions.RIGHT;
            set
            {
                if (value == ButtonPositions.LEFT)
                {
                    LeftPanel.IsVisible = true;
                    RightPanel.IsVisible = false;
                }
                else
                {
                    LeftPanel.IsVisible = false;
                    RightPanel.IsVisible = true;
                }
            }
        }

        public static readonly RoutedEvent<RoutedEventArgs> KeyChangedEvent = RoutedEvent.Register<NumericSpinner, RoutedEventArgs>("Changed", RoutingStrategies.Bubble);

        public void AddKeyChangedHandler(EventHandler<RoutedEventArgs> handler)
        {
            AddHandler(KeyChangedEvent, handler);
        }

        public void RemoveKeyChangedHandler(EventHandler<RoutedEventArgs> handler)
        {
            RemoveHandler(KeyChangedEvent, handler);
        }

        public KeyBindingEditor()
        {
            InitializeComponent();
            InitializeContextMenu();
        }

        private void InitializeContextMenu()
        {
            // Each button gets its own menu, but both menus append through the same handler.
            LeftButton.ContextMenu = KeyCodeMenu.BuildContextMenu(AddMouseButtonToEntry);
            RightButton.ContextMenu = KeyCodeMenu.BuildContextMenu(AddMouseButtonToEntry);
        }

        private void OnButtonClicked(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            button!.ContextMenu!.Open();
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            //Handle Cursor position bug
            int cursorPosition = KeyTextBox.SelectionStart;
            // A trailing space becomes a plus, so "CTRL " turns into "CTRL+". A lone space is
            // skipped here and then removed as empty by the next step.
            if ((KeyTextBox.Text?.EndsWith(Constants.SPACE) ?? false) && KeyTextBox.Text!.Length > 1)
            {
                KeyTextBox.Text = KeyTextBox.Text!.Substring(0, KeyTextBox.Text!.Length - 1) + Constants.PLUS;
            }

            //Handle lowercase letters & invalid letters
            KeyTextBox.Text = KeyTextBox.Text?.ToUpper().Replace(Constants.SPACE, Constants.EMPTY) ?? Constants.EMPTY;

            ControlExtensions2.SetTooltipText(KeyTextBox, KeyTextBox.Text + Constants.SPACE + ControlExtensions2.FindThemeResourceString(UIConstants.TOOLTIP_COPY_TO_CLIPBOARD));

            // Puts back the caret index read before the text was rewritten.
            KeyTextBox.SelectionStart = cursorPosition;

            // Raised on every change, including programmatic ones.
            RaiseEvent(new RoutedEventArgs(KeyChangedEvent, this));

        }

        private void AddMouseButtonToEntry(KeyCodeInfo contextMenuEntry)
        {
            string toAdd = contextMenuEntry.Name.ToUpper();
            // Adds a separator only when needed: "CTRL" gets "+NAME", while "CTRL+" and empty text
            // get "NAME".
            if(KeyTextBox.Text!.Length != 0 && !KeyTextBox.Text!.EndsWith(Constants.PLUS))
            {
                toAdd = Constants.PLUS + toAdd;
            }
            KeyTextBox.Text += toAdd;
        }
    }
}
