/*
 * Shows this control inside a topmost floating window centred on screen, and closes it again. Only
 * one window is tracked, in the static Window field: Show calls Hide first, so a previous window
 * is closed before a new one opens. Application shutdown closes the window through the event
 * subscribed in the constructor.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using App.Views;
using App.Views2;
using CyviTra.Common.Language;
using static CyviTra.Common.Language.Language;
using static CyviTra.Common.Config;

namespace Views;

public partial class DialogView : UserControl
{
    public static FloatingWindow? Window;

    public DialogView()
    {
        LicenseManager.LicenseStatusChanged += this.OnWindowDisableChange;
        MainWindow.ShuttingDown += this.OnCompletionChange;

        InitializeComponent();
    }

    public void Show()
    {
        this.Hide();

        // Content is set visible only while the window is open; Hide sets it back to false.
        MainWindow.Instance.SetContentVisible(true);

        Window = new(this, Title, false, false)
        {
            Topmost = true,
            ShowInTaskbar = false
        };

        Window.Display();
        Window.PositionWindow(FloatingWindow.WindowPosition.AbsoluteCenter);
    }

    public void Hide()
    {
        MainWindow.Instance.SetContentVisible(false);

        Window?.Close();
        // Cleared so that a later Hide or Show does not close an already closed window.
        Window = null;
    }

    private void OnClickShutdown(object? sender, RoutedEventArgs e)
    {
        MainApp.Shutdown(true);
    }

    private void OnWindowDisableChange(object? sender, EventArgs args)
    {
    }

    private void OnCompletionChange(object? sender, EventArgs args)
    {
        this.Hide();
    }
}
