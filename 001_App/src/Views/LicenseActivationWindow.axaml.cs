/*
 * Drives the license activation view. On construction it styles the named controls from
 * application resources, subscribes to license and campaign events, and renders the current
 * license state straight away. A typed or pasted key is length-checked and then passed to
 * LicenseManager.ActivateLicense. The outcome arrives later through ActivationCompleted, is kept
 * in the static LastActivationResult, and is shown on the UI thread. UsageStatsUpdated switches
 * the view between key entry and licensed mode, partly based on that stored result. ShowWindow
 * hosts the view in a FloatingWindow held in the static ActiveDialog, so opening it again closes
 * the earlier dialog first.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.Input.Platform;
using A.F;
using App.Views;
using App.Views2;
using wa;

namespace Views
{
    public partial class LicenseActivationWindow : UserControl
    {
        /// <summary>
        /// Static, so it is shared by every instance; it is set by ShowWindow and reset to null
        /// when the dialog's Closed event fires.
        /// </summary>
        public static FloatingWindow ActiveDialog;
        /// <summary>
        /// Null until the first ActivationCompleted event; it is kept across instances and read by
        /// UsageStatsUpdated.
        /// </summary>
        public static LicenseActivationResponseCode? LastActivationResult;
        internal ActivationForm ActivityIndicator;

        public LicenseActivationWindow()
        {
            // Must run first, because it assigns the named controls that ApplyLayoutResources
            // uses.
            InitializeComponent();
            // This also creates ActivityIndicator. The ActivationUpdated call at the end of the
            // constructor depends on it, so that call must stay after this one.
            ApplyLayoutResources();

            LicenseManager.ActivationCompleted += LicenseManager_ActivationCompleted;
            LicenseManager.LicenseStatusChanged += ActivationUpdated;

            if (MarketingCampaign.IsCampaignActive())
            {
                StatusPanel.SetMarketingData(MarketingCampaign.ActiveCampaign);
                StatusPanel.IsVisible = true;
            }

            MarketingCampaign.CampaignUpdated += MarketingCampaign_CampaignUpdated;
            MarketingCampaign.CampaignDisplayed += MarketingCampaign_CampaignDisplayed;

            // Renders the current license state once, without waiting for the first event.
            ActivationUpdated();
        }

        private static object FindAppResource(string key)
        {
            // Returns null when there is no current application, so each caller's "as" cast or
            // pattern match can get null or skip the assignment.
            return Application.Current?.FindResource(key);
        }

        private void ApplyLayoutResources()
        {
            StatusPanel.SetVisitButtonVisible(false);
            StatusPanel.SetDismissButtonVisible(false);
            StatusPanel.SetPrimaryMessageVisible(true);

            PrimaryButton.Content = ResourceKeys.lp();
            ToolTip.SetTip(PrimaryButton, FindAppResource(ResourceKeys.lQ()));
            PrimaryButton.Theme = FindAppResource(ResourceKeys.cQ()) as ControlTheme;

            ContentBorder.Background = FindAppResource(ResourceKeys.aC()) as IBrush;
            // The radius is applied only when the resource is a CornerRadius; otherwise both
            // borders keep their defaults.
            if (FindAppResource(ResourceKeys.o()) is CornerRadius radius)
            {
                ContentBorder.CornerRadius = radius;
                StatusBorder.CornerRadius = radius;
            }
            ContentText.Text = ResourceKeys.lq();

            ActivityIndicator = new ActivationForm();
            ActivityHost.Children.Add(ActivityIndicator);

            HeaderText.Text = ResourceKeys.lR();
            HeaderText.Foreground = FindAppResource(ResourceKeys.am()) as IBrush;

            ToolTip.SetTip(LicenseKeyBox, FindAppResource(ResourceKeys.lL()));

            PasteButton.Classes.Add(ResourceKeys.CW());
            ToolTip.SetTip(PasteButton, FindAppResource(ResourceKeys.lr()));
            PasteButton.OpacityMask = ControlExtensions2.LoadImageBrush(ResourceKeys.gz());

            ActivateButton.Content = ResourceKeys.lS();
            ToolTip.SetTip(ActivateButton, FindAppResource(ResourceKeys.lM()));
            ActivateButton.Theme = FindAppResource(ResourceKeys.cQ()) as ControlTheme;

            StatusMessage.Text = ResourceKeys.a();
            StatusMessage.Foreground = FindAppResource(ResourceKeys.am()) as IBrush;
        }

        public void ShowWindow(string prefillKey = null)
        {
            if (ActiveDialog != null)
            {
                ActiveDialog.Close();
            }
            // Any earlier dialog is closed above, so only the newest one is tracked here.
            ActiveDialog = new FloatingWindow(this, ResourceKeys.LM(), true, true);
            ActiveDialog.Closed += (s, d) => { ActiveDialog = null; };
            ActiveDialog.Display();
            ActiveDialog.BringIntoView();
            ActiveDialog.PositionWindow(FloatingWindow.WindowPosition.Center);
            // A prefill key that is blank or whitespace leaves the text box unchanged.
            if (!string.IsNullOrWhiteSpace(prefillKey))
            {
                LicenseKeyBox.Text = prefillKey;
            }
        }
        public void CloseWindow()
        {
            ActiveDialog.Close();
            ActiveDialog = null;
        }

        private void ActivationUpdated()
        {
            // Event handlers can be raised off the UI thread, so the control updates in
            // UsageStatsUpdated are run through the dispatcher.
            Dispatcher.UIThread.Invoke(UsageStatsUpdated);
        }
        private void PrimaryButton_Click(object sender, RoutedEventArgs e)
        {
            ProcessHelper.StartProcess(ResourceKeys.lg(), ResourceKeys.a());
        }
        private async void PasteButton_Click(object sender, RoutedEventArgs e)
        {
            string val = await MainWindow.Instance.Clipboard.TryGetTextAsync();
            // The clipboard text replaces the box contents as it is; the length check happens only
            // when Activate is clicked.
            LicenseKeyBox.Text = val;
        }
        private void ActivateButton_Click(object sender, RoutedEventArgs e)
        {
            if (LicenseManager.IsActivationValid())
            {
                StatusMessage.Text = ResourceKeys.lH();
            }
            string key = LicenseKeyBox.Text;

            // check if key is blank
            if (string.IsNullOrWhiteSpace(key) || key.Length != 35)
            {
                StatusMessage.Text = ResourceKeys.lh();
                StatusBorder.Background = new SolidColorBrush(ControlExtensions2.GetColorResource(ResourceKeys.ad()), 1f);
            }
            else
            {
                StatusMessage.Text = ResourceKeys.lI();
                // The result is not returned here; it comes back through
                // LicenseManager_ActivationCompleted.
                LicenseManager.ActivateLicense(key);
            }
        }



        private void LicenseManager_ActivationCompleted(object sender, EventArgs e)
        {
            // The response code arrives as the event sender and is unboxed with a cast, so any
            // other sender type throws here.
            LicenseActivationResponseCode res = (LicenseActivationResponseCode)sender;
            // Stored before the UI update so that UsageStatsUpdated, reached through the
            // KeyRefreshed branch, sees the new value.
            LastActivationResult = res;

            Dispatcher.UIThread.Invoke(() =>
            {
                switch (res)
                {
                    case LicenseActivationResponseCode.Cancelled:
                        StatusMessage.Text = ResourceKeys.tn();
                        StatusBorder.Background = new SolidColorBrush(ControlExtensions2.GetColorResource(ResourceKeys.ad()), 1f);
                        break;

                    case LicenseActivationResponseCode.NotFound:
                        StatusMessage.Text = ResourceKeys.tO();
                        StatusBorder.Background = new SolidColorBrush(ControlExtensions2.GetColorResource(ResourceKeys.ad()), 1f);
                        break;

                    case LicenseActivationResponseCode.MachineLimitReachedInvalid:
                        StatusMessage.Text = ResourceKeys.to();
                        StatusBorder.Background = new SolidColorBrush(ControlExtensions2.GetColorResource(ResourceKeys.ad()), 1f);
                        break;

                    case LicenseActivationResponseCode.MachineLimitReached:
                        StatusMessage.Text = ResourceKeys.tP();
                        StatusBorder.Background = new SolidColorBrush(ControlExtensions2.GetColorResource(ResourceKeys.ad()), 1f);
                        break;

                    case LicenseActivationResponseCode.Success:
                        StatusMessage.Text = ResourceKeys.tS();
                        StatusBorder.Background = new SolidColorBrush(ControlExtensions2.GetColorResource(ResourceKeys.ad()), 1f);
                        break;

                    case LicenseActivationResponseCode.KeyRefreshed:
                        // Unlike the other cases, this one leaves the status text to
                        // UsageStatsUpdated, which shows its licensed message because
                        // LastActivationResult is now KeyRefreshed.
                        ActivationUpdated();
                        MainWindow.Instance.ServerClient.B();
                        break;
                }
            });
        }

        private void UsageStatsUpdated()
        {
            bool isLicensed = LicenseManager.IsActivationValid();

            var statusColors = new SolidColorBrush(ControlExtensions2.GetColorResource(ResourceKeys.aC()), 1f);
            ControlExtensions2.GetBrushResource(ResourceKeys.aL());

            if (isLicensed)
            {
                // Once licensed, the marketing panel is hidden. It is not shown again when the
                // license becomes invalid.
                StatusPanel.IsVisible = false;
            }

            // The licensed content and the key entry controls are shown in opposite states.
            ContentGrid.IsVisible = isLicensed;
            ActivateButton.IsVisible = !isLicensed;
            LicenseKeyBox.IsVisible = !isLicensed;
            PasteButton.IsVisible = !isLicensed;
            PrimaryButton.IsVisible = !isLicensed;
            ActivityIndicator.A(isLicensed);
            HeaderText.Text = ResourceKeys.a();

            if (isLicensed)
            {
                // The licensed message is shown only after a key refresh or when the license is
                // not enforced. For example, when EnforceLicense is false the text is ln() + Dp()
                // + lo().
                if (LastActivationResult == LicenseActivationResponseCode.KeyRefreshed || !LicenseManager.EnforceLicense)
                {
                    StatusMessage.Text = ResourceKeys.ln() + (LicenseManager.EnforceLicense ? ResourceKeys.lO() : ResourceKeys.Dp()) + ResourceKeys.lo();
                    StatusBorder.Background = statusColors;
                }
                else
                {
                    // Only the background is cleared here, so any text already set, such as the
                    // Success message, stays in place.
                    StatusBorder.Background = null;
                }
            }
            else
            {
                StatusBorder.Background = null;
            }
        }
        private void ActivationUpdated(object s, EventArgs d)
        {
            ActivationUpdated();
        }
        private void MarketingCampaign_CampaignUpdated(object s, EventArgs d)
        {
            // This refreshes the banner data only and does not change the banner's visibility.
            StatusPanel.SetMarketingData(MarketingCampaign.ActiveCampaign);
        }
        private void MarketingCampaign_CampaignDisplayed(object s, EventArgs d)
        {
            StatusPanel.IsVisible = false;
        }
    }
}
