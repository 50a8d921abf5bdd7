/*
 * Shows the license choice as four check boxes, of which exactly one is checked, and runs the
 * chosen action when OK is pressed: activate with the key, open an offline activation window, send
 * a trial deactivation request, or call MainApp.Notify. The constructor subscribes to license,
 * update-status and shutdown events. Each handler switches to the UI thread to rewrite StatusText,
 * and some also force the Offline choice. A license Failure and an Updating status both wait one
 * second, then call Activate and MainApp.Notify.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using App.Views;
using App.Views2;
using CyviTra.Common.APIHandling;
using CyviTra.Common.Services;
using A.j;
using CyviTra.Language;
using LicenseManager = App.Views.LicenseManager;

namespace Views;

public partial class LicenseActivationView : UserControl
{
    /// <summary>
    /// Static, so CloseActivationWindow on any instance closes the window that was last shown. It
    /// is null whenever no window is open.
    /// </summary>
    public static FloatingWindow? ActivationWindow;

    /// <summary>
    /// Kept exactly as passed in, even if blank. The Activate path always sends this value, not the
    /// read-only text box content.
    /// </summary>
    public readonly string InitialLicenseKey;
    /// <summary>
    /// True only when the constructor gets a key with non-whitespace text. It decides whether the
    /// Activate choice may stay checked.
    /// </summary>
    private readonly bool _hasLicenseKey;
    public LicenseActivationView(string licenseKey)
    {
        LicenseManager.ActivationCompleted += LicenseManager_ActivationCompleted;
        MainWindow.Instance.ServerClient.UpdateStatusChanged += ServerClient_UpdateStatusChanged;
        MainWindow.ShuttingDown += MainWindow_ShuttingDown;

        InitializeComponent();

        InitialLicenseKey = licenseKey;
        // A key of only spaces counts as absent, so the Activate row is hidden and Offline is
        // preselected.
        if (!string.IsNullOrWhiteSpace(licenseKey))
        {
            LicenseKeyBox.Text = licenseKey;
            ActivateOption.IsChecked = true;
            _hasLicenseKey = true;
        }
        else
        {
            StatusPanel.IsVisible = false;
            OfflineOption.IsChecked = true;
        }
    }

    /// <summary>
    /// Closes any earlier window first, so the static field never loses track of an open window.
    /// Then it shows this view centered, topmost and hidden from the taskbar.
    /// </summary>
    public void ShowActivationWindow()
    {
        CloseActivationWindow();
        MainWindow.Instance.SetContentVisible(true);
        ActivationWindow = new FloatingWindow(this, Assets.AppIconSource, false, false)
        {
            Topmost = true,
            ShowInTaskbar = false
        };
        ActivationWindow.Display();
        ActivationWindow.PositionWindow(FloatingWindow.WindowPosition.AbsoluteCenter);
    }

    /// <summary>
    /// Also hides the main window content that ShowActivationWindow made visible. With no window
    /// open, only the content is hidden and the field stays null.
    /// </summary>
    public void CloseActivationWindow()
    {
        MainWindow.Instance.SetContentVisible(false);
        ActivationWindow?.Close();
        ActivationWindow = null;
    }

    #region Option Selector
    /// <summary>
    /// Without a key, the click is undone and Offline is selected instead, so Activate can never
    /// stay checked for an empty key.
    /// </summary>
    private void ActivateOption_OnClick(object? sender, RoutedEventArgs e)
    {
        if (!_hasLicenseKey)
        {
            ActivateOption.IsChecked = false;
            OfflineOption.IsChecked = true;
            TrialOption.IsChecked = false;
            UpdateOption.IsChecked = false;
            return;
        }
        
        ActivateOption.IsChecked = true;
        OfflineOption.IsChecked = false;
        TrialOption.IsChecked = false;
        UpdateOption.IsChecked = false;
    }
    
    /// <summary>
    /// Each option handler sets all four boxes itself. A click that just unchecked a box is set
    /// back to checked, so one option is always selected.
    /// </summary>
    private void OfflineOption_OnClick(object? sender, RoutedEventArgs e)
    {
        ActivateOption.IsChecked = false;
        OfflineOption.IsChecked = true;
        TrialOption.IsChecked = false;
        UpdateOption.IsChecked = false;
    }

    private void TrialOption_OnClick(object? sender, RoutedEventArgs e)
    {
        ActivateOption.IsChecked = false;
        OfflineOption.IsChecked = false;
        TrialOption.IsChecked = true;
        UpdateOption.IsChecked = false;
    }

    private void UpdateOption_OnClick(object? sender, RoutedEventArgs e)
    {
        ActivateOption.IsChecked = false;
        OfflineOption.IsChecked = false;
        TrialOption.IsChecked = false;
        UpdateOption.IsChecked = true;
    }
    
    /// <summary>
    /// Only the first checked option in this order runs. Offline is the only branch that closes
    /// this window; the other branches leave it open.
    /// </summary>
    private void StartButton_OnClick(object? sender, RoutedEventArgs e)
    {
        // 入力ライセンス
        if (ActivateOption.IsChecked == true)
        {
            LicenseManager.ActivateLicense(InitialLicenseKey);
        }
        else if (OfflineOption.IsChecked == true)
        {
            var activationWindow = new LicenseActivationWindow();
            activationWindow.ShowWindow(null);
            CloseActivationWindow();
        }
        else if (TrialOption.IsChecked == true)
        {
            // Deactivate(null) runs on a thread-pool task so the click handler returns at once.
            // The task is not awaited, so its exceptions are not observed here.
            Task.Factory.StartNew(() => MainWindow.Instance.ServerClient.Deactivate(null));
        }
        else if (UpdateOption.IsChecked == true)
        {
            MainApp.Notify(true);
        }
    }
    #endregion

    #region Update
    private void MainWindow_ShuttingDown(object? sender, EventArgs e)
    {
        CloseActivationWindow();
    }

    /// <summary>
    /// The one-second wait happens on a background task, so the UI thread stays free to show the
    /// new StatusText. Activate(true) and Notify(true) then run on the UI thread.
    /// </summary>
    private void NotifyAfterDelay()
    {
        Task.Factory.StartNew(() =>
        {
            Thread.Sleep(1000);
            Dispatcher.UIThread.Invoke(() =>
            {
                MainWindow.Instance.ServerClient.Activate(true);
                MainApp.Notify(true);
            });
        });
    }

    #region License
    private void LicenseManager_ActivationCompleted(object? sender, EventArgs e)
    {
        // The response code arrives as the event sender, not in the event args. The cast throws if
        // the sender is null or of another type.
        var value = (LicenseActivationResponseCode)sender!;
        // Invoke blocks the thread that raised the event until the UI update is done. StatusText
        // and the check boxes may only be changed on the UI thread.
        Dispatcher.UIThread.Invoke(() =>
        {
            switch (value)
            {
                case LicenseActivationResponseCode.Active:
                    StatusText.Text = LanguageManager.SplashScreen.NowLicenseUsage1;
                    break;
                // A missing license hides the Activate row and switches to Offline, so pressing OK
                // again opens the offline window instead of repeating the activation.
                case LicenseActivationResponseCode.NotExist:
                    StatusText.Text = LanguageManager.SplashScreen.NowLicenseUsage4;
                    StatusPanel.IsVisible = false;
                    OfflineOption.IsChecked = true;
                    ActivateOption.IsChecked = false;
                    break;
                case LicenseActivationResponseCode.Inactive:
                    StatusText.Text = LanguageManager.SplashScreen.NowLicenseUsage3;
                    break;
                case LicenseActivationResponseCode.Expire:
                    StatusText.Text = LanguageManager.SplashScreen.NowLicenseUsage5;
                    StatusPanel.IsVisible = false;
                    OfflineOption.IsChecked = true;
                    break;
                case LicenseActivationResponseCode.Generating:
                    StatusText.Text = LanguageManager.SplashScreen.NowLicenseUsage0;
                    break;
                // After a failure, the delayed Activate and Notify calls still run.
                case LicenseActivationResponseCode.Failure:
                    StatusText.Text = LanguageManager.SplashScreen.NowLicenseUsage6;
                    NotifyAfterDelay();
                    break;
                // Activating, like any code not listed, leaves StatusText unchanged.
                case LicenseActivationResponseCode.Activating:
                    break;
            }
        });
    }
    #endregion

    #region UpdateStatus
    private void ServerClient_UpdateStatusChanged(object? sender, EventArgs e)
    {
        // The status comes in as the sender, the same way as in the license handler.
        var status = (UpdateStatus)sender!;
        Dispatcher.UIThread.Invoke(() =>
        {
            switch (status)
            {
                case UpdateStatus.CouldNotDetect:
                    StatusText.Text = LanguageManager.SplashScreen.NowUpdateStatusMessage5;
                    break;
                case UpdateStatus.NoProblem:
                    StatusText.Text = LanguageManager.SplashScreen.NowUpdateStatusMessage1;
                    break;
                // ExecutingDetect and Undetected leave the previous message in place.
                case UpdateStatus.ExecutingDetect:
                    break;
                case UpdateStatus.Undetected:
                    break;
                case UpdateStatus.UpdatedDownloadIsReady:
                    StatusText.Text = LanguageManager.SplashScreen.NowUpdateStatusMessage4;
                    break;
                // Updating shows its message, then after one second runs the same
                // activate-and-notify step as a license failure.
                case UpdateStatus.Updating:
                    StatusText.Text = LanguageManager.SplashScreen.NowUpdateStatusMessage2;
                    NotifyAfterDelay();
                    break;
            }
        });
    }
    #endregion
    #endregion
}
