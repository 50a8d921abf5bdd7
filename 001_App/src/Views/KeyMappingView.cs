/*
 * Binds a Translation's key type and key list to a combo box and a keys editor. Each change is
 * written back into the settings, reloads the shared input handler and refreshes the hold-mode
 * panel. RefreshView fills the controls with the initializing flag set, which here only stops the
 * reload.
 */
using CyviTra;
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using App.Model;
using App.Views;
using App.Views2;

namespace Views
{
    public partial class KeyMappingView : UserControl
    {
        private HoldExecutionEditor view;

        private Translation formState; // Current state of this view

        private bool initializing = false;

        // Components
        public KeyMappingView()
        {
            formState = new Translation();
            InitializeComponent();
            // Designer-only constructor; outside design mode it throws.
            if (!Avalonia.Controls.Design.IsDesignMode)
                throw new InvalidOperationException(i18n.ResourceManager.GetString("DoNotUseDefaultConstructor")); // This view should never be created this way
        }

        public KeyMappingView(Translation form)
        {
            formState = form;
            InitializeComponent();
            RefreshView();
        }

        public void RefreshView()
        {
            initializing = true;
            keyTypeCombo.SelectedItem = ControlExtensions2.FindComboBoxItem(keyTypeCombo, formState.Settings.KeyType.ToString(), true);
            keysEditor.Keys = formState.Settings.Keys;
            view = new HoldExecutionEditor(formState);
            summaryPanel.Children.Clear();
            summaryPanel.Children.Add(view);
            RefreshSummary();
            initializing = false;
        }

        private void KeyTypeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // These handlers don't check initializing, so setting the combo in RefreshView can
            // write the same KeyType back; ReloadInput still skips the reload then.
            formState.Settings.KeyType = (KeyAction)Enum.Parse(typeof(KeyAction), ((ComboBoxItem)keyTypeCombo.SelectedItem).Tag.ToString(), true);
            ReloadInput();
            RefreshSummary();
        }

        private void KeysEditor_KeyChanged(object sender, RoutedEventArgs e)
        {
            // The editor's key collection is assigned back as it is, and the summary panel is then
            // refreshed to match.
            formState.Settings.Keys = keysEditor.Keys;
            ReloadInput();
            RefreshSummary();
        }

        private void ReloadInput()
        {
            if (initializing)
                return;
            formState.InputHandler.Reload();
        }

        /// <summary>
        /// Updates the view
        /// </summary>
        public void RefreshSummary()
        {
            // Only the hold editor's visibility depends on these settings; view is null when the
            // designer constructor was used.
            if (view != null)
            {
                view.UpdateVisibility();
            }
        }
    }
}
