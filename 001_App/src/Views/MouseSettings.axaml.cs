/*
 * A user control for editing the mouse-click settings held in a Translation's Settings: button,
 * click action, location and double-click. RefreshView copies the settings into the controls and
 * installs a fresh HoldExecutionEditor preview. While it does so, isLoading is set so the change
 * handlers return early. Each handler writes one setting back and then calls CompleteProfile,
 * which asks the InputHandler to preview the effect and re-evaluates which options are shown.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Avalonia.Controls;
using Avalonia.Interactivity;
using CyviTra;
using App.Model;
using App.Views;

namespace Views
{
    public partial class MouseClickView : UserControl
    {
        Translation translation;
        bool isLoading = false;

        public HoldExecutionEditor? Preview;

        public MouseClickView()
        {
            translation = new Translation();
            InitializeComponent();

            // Outside design mode this constructor throws, so at run time the control must be
            // built through the constructor taking a Translation.
            if (!Design.IsDesignMode)
            {
                throw new InvalidOperationException("MouseSettings is not designed to be created in design mode.");
            }
        }
        public MouseClickView(Translation translation)
        {
            this.translation = translation;
            InitializeComponent();
            RefreshView();
        }

        public void RefreshView()
        {
            // Setting the controls below raises their change events, and isLoading makes those
            // handlers return instead of writing back and previewing.
            isLoading = true;
            
            ClickTypeBox.SelectedItem = ControlExtensions2.FindComboBoxItem(ClickTypeBox, translation.Settings.ClickType.ToString(), true);
            ClickActionBox.SelectedItem = ControlExtensions2.FindComboBoxItem(ClickActionBox, translation.Settings.ClickAction.ToString(), true);
            LocationBox.Text = MouseInput.DescribeCoordinates(translation.Settings.ClickLocation);
            DoubleClickBox.IsChecked = translation.Settings.DoubleClick;

            // Each refresh builds a new preview and clears the panel first, so the panel holds
            // only the latest editor.
            Preview = new HoldExecutionEditor(translation);
            PreviewPanel.Children.Clear();
            PreviewPanel.Children.Add(Preview);

            UpdateVisibility();

            isLoading = false;
        }

        private void ComboClickType_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            if (isLoading) { return; }
            
            // The selected item's Tag is parsed case-insensitively as a MouseButton name, and a
            // Tag matching no member makes Enum.Parse throw.
            translation.Settings.ClickType = (MouseButton)Enum.Parse(typeof(MouseButton), ((ComboBoxItem)ClickTypeBox.SelectedItem!).Tag!.ToString()!, true);

            CompleteProfile();
        }

        private void ComboClickAction_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            if (isLoading) { return; }

            translation.Settings.ClickAction = (ClickAction)Enum.Parse(typeof(ClickAction), ((ComboBoxItem)ClickActionBox.SelectedItem!).Tag!.ToString()!, true);

            CompleteProfile();
        }

        private void TextPosition_TextChanged(object? sender, TextChangedEventArgs e)
        {
            if (isLoading) { return; }

            // Filter the string that are beeing allow for input
            string text = LocationBox.Text!;
            int caretIndex = LocationBox.SelectionStart;
            // Keeps only 'x', digits, comma, period and minus, so "12a x 3" becomes "12x3".
            text = Regex.Replace(text, @"[^x0-9,.-]", "");

            // Only submit complete and valid inputs. If its valid, keep the filter and save the profile. If not, remove the character and trigger function again.
            if (text.EndsWith('.') || text.EndsWith('x') || text.EndsWith(',') || !text.Contains('x') && !String.IsNullOrWhiteSpace(text))
            {
                // Incomplete input such as "12x", "12," or "5" (no 'x') is written back filtered,
                // with the caret restored, and nothing is saved. Empty text falls through to
                // parsing.
                LocationBox.Text = text;
                LocationBox.SelectionStart = caretIndex;
                return;
            }

            // Check if there can be any output (A.K.A. is there a 'x' char on the input)
            MouseCoordinates position = MouseInput.ParseCoordinates((text.Split(',').ToList<string>()));
            // For empty text the box stays empty, yet the parsed position is still stored below.
            if (!String.IsNullOrWhiteSpace(text))
            {
                // Non-empty text is replaced by the description of the parsed coordinates, so the
                // box shows the parser's form of the input.
                LocationBox.Text = MouseInput.DescribeCoordinates(position);
                LocationBox.SelectionStart = caretIndex;
            }

            translation.Settings.ClickLocation = position;

            CompleteProfile();
        }

        private void CheckDoubleClick_Click(object? sender, RoutedEventArgs e)
        {
            if (isLoading) { return; }

            // IsChecked is nullable, and the cast relies on the box never being indeterminate.
            translation.Settings.DoubleClick = (bool)DoubleClickBox.IsChecked!;

            CompleteProfile();
        }

        /// <summary>
        /// Apply the change and make some visual tweaks
        /// </summary>
        private void CompleteProfile()
        {
            SaveProfile();
            UpdateVisibility();
        }

        private void SaveProfile()
        {
            // This guard makes saving a no-op during RefreshView, even if it is reached through
            // CompleteProfile.
            if (isLoading) { return; }
            translation.InputHandler.PreviewEffect();
        }
        /// <summary>
        /// Show the options only when the click action is not a hold
        /// </summary>
        public void UpdateVisibility()
        {
            // The options grid is shown for every click action except HOLD, and the preview then
            // updates its own visibility.
            OptionsGrid.IsVisible = false;
            if (translation.Settings.ClickAction != ClickAction.HOLD)
            {
                OptionsGrid.IsVisible = true;
            }
            Preview?.UpdateVisibility();
        }
    }
}
