/*
 * Hosts the location warning in a floating window built once in the constructor, so callers
 * subscribe to Dismissed and then call ShowCentered. Both buttons close that window, but only OK
 * raises Dismissed, while the checkbox writes its state straight into the current settings.
 */
using System;
using Avalonia.Controls;
using App.Views;
using App.Views2;
using wa;

namespace Views {
    public partial class LocationWarningView : UserControl {
        
        #region Underscore Fields
        private FloatingWindow _window;
        #endregion


        #region Events
        public EventHandler Dismissed;
        #endregion



        public LocationWarningView() {
            InitializeComponent(true);
            _window = new FloatingWindow(this, ResourceKeys.a(), true, true) { Topmost = true };
        }

        public void ShowCentered() {
            // Brings the main window forward, if one exists, before the dialog is displayed. The
            // dialog is positioned only after Display.
            MainWindow.Instance?.ShowAndActivate();
            _window.Display();
            _window.PositionWindow(FloatingWindow.WindowPosition.AbsoluteCenter);
        }

        private void DontShowAgainCheckBox_Click(object d, global::Avalonia.Interactivity.RoutedEventArgs e) {
            // A checked box stores false. A null IsChecked counts as unchecked, which leaves the
            // warning enabled.
            SettingsManager.CurrentSettings.ShowIncorrectAppLocationWarning = !DontShowAgainCheckBox.IsChecked.GetValueOrDefault();
        }

        private void OkButton_Click(object d, global::Avalonia.Interactivity.RoutedEventArgs e) {
            _window.Close();
            Dismissed?.Invoke(this, e);
        }

        private void CancelButton_Click(object d, global::Avalonia.Interactivity.RoutedEventArgs e) {
            _window.Close();
        }
    }
}
