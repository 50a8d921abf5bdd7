/*
 * Shows an error message in a new FloatingWindow that hosts this view, and calls
 * SetContentVisible(true) on MainWindow.Instance while it is open. Both buttons close the popup,
 * and the popup's Closed event calls Hide, which sets that content flag back to false.
 */
using System;
using Avalonia.Controls;
using App.Views2;
using Views;

namespace App.Views;

public partial class HostView : UserControl
{
    /// <summary>
    /// Assigned only in Show, so the button handlers need Show to have run first.
    /// </summary>
    public FloatingWindow Popup;
    
    public HostView()
    {
        InitializeComponent();
    }
    
    public void Show(string errorMessage)
    {
        // Each call creates a new popup and a new Closed subscription.
        Popup = new FloatingWindow(this, "Aborted", true, false);
        Popup.Closed += OnWindowClosed;
        MessageText.Text = errorMessage;
        MainWindow.Instance.SetContentVisible(true);
        MainWindow.Instance.ShowAndActivate();
        Popup.Display();
        Popup.PositionWindow(FloatingWindow.WindowPosition.Center);
    }
    
    public void Hide()
    {
        MainWindow.Instance.SetContentVisible(false);
    }
    
    private void OKButton_OnClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        Popup.Close();
        new LicenseActivationWindow().ShowWindow(null);
    }
    
    private void QuerySettingsButton_OnClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        Popup.Close();
    }
    
    private void OnWindowClosed(object? sender, EventArgs e)
    {
        // This method will be called when the FloatingWindow is closed
        Hide();
    }
}
