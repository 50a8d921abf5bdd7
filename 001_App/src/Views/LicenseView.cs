/*
 * Shows the licence state inside a control and hosts that control in a floating window. The
 * constructor applies theme resources, subscribes to LicenseManager.LicenseStatusChanged and then
 * syncs the display once. Every status update is passed to the UI thread before the activate
 * button, the activated notice and the trial notice are switched on or off. Show and Hide share
 * one static window reference, which the window's Closed handler clears.
 */
using A.F;
using App.Model;
using App.Views;
using App.Views2;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using System;
using wa;

namespace Views;

public partial class LicenseView : UserControl
{
    #region Statics
    /// <summary>
    /// The one window open across all instances, or null when none is open.
    /// </summary>
    public static FloatingWindow? LicenseWindowInstance;
    public static LicenseActivationResponseCode? ActivationResult;
    #endregion

    #region Constructor


    public LicenseView()
    {
        InitializeComponent();
        ApplyLayoutResources();
        LicenseManager.LicenseStatusChanged += SetLicenseBannerVisibilityHandled;
        // The first sync makes the view match the current status without waiting for a change
        // event.
        SetLicenseBannerVisibilityHandled();
    }
    #endregion

    #region Layout

    private void ApplyLayoutResources()
    {
        Banner.SetVisitButtonVisible(false);
        Banner.SetDismissButtonVisible(false);
        Banner.SetPrimaryMessageVisible(true);

        ActivateButton.Content = ResourceKeys.lp();
        ToolTip.SetTip(ActivateButton, FindLayoutResource(ResourceKeys.lt()));
        ActivateButton.Theme = FindLayoutResource(ResourceKeys.cQ()) as ControlTheme;

        ContentBackground.Background = ToBrush(FindLayoutResource(ResourceKeys.aC()));
        ResultBackground.Background = ToBrush(FindLayoutResource(ResourceKeys.ab()));
        // The radius is set only when the resource is a CornerRadius; otherwise both borders keep
        // their defaults.
        if (FindLayoutResource(ResourceKeys.o()) is CornerRadius radius)
        {
            ContentBackground.CornerRadius = radius;
            ResultBackground.CornerRadius = radius;
        }

        ContentText.Text = ResourceKeys.lU();
        ResultText.Text = ResourceKeys.lu();
    }

    /// <summary>
    /// Searches this control's resource scope first, then the application's resources.
    /// </summary>
    private object? FindLayoutResource(string key)
    {
        if (this.TryFindResource(key, out var value))
            return value;
        return Application.Current?.FindResource(key);
    }

    /// <summary>
    /// Theme entries may be either brushes or bare colours; any other value, including null, gives
    /// null.
    /// </summary>
    private static IBrush? ToBrush(object? value) => value switch
    {
        IBrush brush => brush,
        Color color => new SolidColorBrush(color),
        _ => null
    };

    #endregion

    #region Events

    private void Elt_License_BeginActivation(object? sender, RoutedEventArgs e)
    {
        DeviceMonitor.SetStateFlag();
    }

    #endregion

    #region License




    public void Show(string? message = null)
    {
        // Closing the old window fires its Closed handler, which nulls the field before the new
        // window is assigned.
        if (LicenseWindowInstance != null)
            LicenseWindowInstance.Close();
        LicenseWindowInstance = new FloatingWindow(this, ResourceKeys.LM(), true, true);

        LicenseWindowInstance.Closed += delegate (object? s, EventArgs d) { LicenseWindowInstance = null; };

        LicenseWindowInstance.Display();

        LicenseWindowInstance.BringIntoView();

        LicenseWindowInstance.PositionWindow(FloatingWindow.WindowPosition.Center);
    }


    public void Hide()
    {
        // Assumes a window opened by Show is still open.
        LicenseWindowInstance!.Close();
        LicenseWindowInstance = null;
    }

    private void SetLicenseBannerVisibilityHandled()
    {
        // Invoke runs synchronously, either directly on the UI thread or marshalled from the
        // thread that raised the event.
        Dispatcher.UIThread.Invoke(SetLicenseBannerVisibility);
    }


    private void SetLicenseBannerVisibilityHandled(object? s, EventArgs d)
    {
        SetLicenseBannerVisibilityHandled();
    }

    private void SetLicenseBannerVisibility()
    {
        var state = LicenseManager.IsActivationValid();
        var green = new SolidColorBrush(ControlExtensions2.GetColorResource(ResourceKeys.aC()), 1);
        var red = ControlExtensions2.GetBrushResource(ResourceKeys.aL());

        // The banner is only ever hidden here, never shown.
        if (state)
        {
            Banner.IsVisible = false;
        }
        ContentGrid.IsVisible = state;
        ActivateButton.IsVisible = !state;
        Form.SetCID(state);
        // With a valid activation and EnforceLicense false, the button is hidden and both notices
        // show; with an invalid one, only the button shows.
        ResultGrid.IsVisible = state && LicenseManager.EnforceLicense == false;
    }




    #endregion
}
