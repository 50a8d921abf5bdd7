/*
 * Builds a topmost floating message dialog with one button per given result value, and reports the
 * chosen value through a callback or through a task. The constructor creates the window, sets the
 * message and adds the buttons. ShowCentered brings the main window forward, then displays and
 * centres the dialog. A click stores the result in mResult, closes the window and invokes the
 * callback; closing the window otherwise gives Close. ShowAsync passes no callback; instead it
 * polls mResult on a background task and completes its task once a value appears.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using App.Views;
using CyviTra.UI.Generic;

using System;
using System.Threading.Tasks;

namespace App.Views2;

#pragma warning disable CA1416

public partial class MessageBoxWindow : UserControl
{
    public FloatingWindow Window;
    /// <summary>
    /// This is null when built through ShowAsync, or through Create without a callback, which is
    /// why OnButtonClick uses a null-conditional invoke.
    /// </summary>
    private readonly Action<MessageBoxResult> mCallback;
    /// <summary>
    /// This stays null until a button is clicked. The polling loop in ShowAsync waits for it to
    /// become non-null.
    /// </summary>
    private MessageBoxResult? mResult = null;

    public MessageBoxWindow(string message, string title, MessageBoxResult[] results, Action<MessageBoxResult> callback)
    {
        InitializeComponent();
        mCallback = callback;

        Window = new FloatingWindow(this, title, true, false) { Topmost = true };
        messageText.Text = message;
        Window.Closed += Session_Closed;

        // Buttons follow the array order. Duplicate entries give duplicate buttons, and an empty
        // array gives a dialog with no buttons.
        foreach (var r in results)
        {
            Button?  btn = new Button { Content = r, Width = 80, Height = 30, Margin = new Avalonia.Thickness(5) };
            // A C# foreach variable is fresh on each iteration, so each lambda captures its own r
            // and each button reports its own result.
            btn.Click += (s, e) => OnButtonClick(r);
            buttonPanel.Children.Add(btn);
        }
    }

    public void ShowCentered()
    {
        // The main window's content is made visible and the window is activated before the dialog
        // appears; Session_Closed hides that content again.
        MainWindow.Instance.SetContentVisible(true);
        MainWindow.Instance.ShowAndActivate();
        Window.Display();
        Window.PositionWindow(FloatingWindow.WindowPosition.Center);
    }

    private void OnButtonClick(MessageBoxResult result)
    {
        // Stored before closing, so Session_Closed knows a button gave the result.
        mResult = result;
        Window.Close();

        mCallback?.Invoke(result);
    }

    /// <summary>
    /// Displays a message box with the specified message, title, buttons, and callback action.
    /// </summary>
    /// <remarks>The message box is modeless and will not block the calling thread. The callback action, if
    /// provided, is invoked when a button is clicked.</remarks>
    /// <param name="message">The text to display in the message box.</param>
    /// <param name="title">The title of the message box window.</param>
    /// <param name="results">An array of <see cref="MessageBoxResult"/> values representing the buttons to display in the message box.</param>
    /// <param name="callback">An optional action to invoke with the result of the user interaction. If <see langword="null"/>, no action is
    /// performed.</param>
    /// <returns>A <see cref="MessageBoxWindow"/> instance representing the displayed message box.</returns>
    public static MessageBoxWindow Create(string message, string title, MessageBoxResult[] results, Action<MessageBoxResult>? callback = null)
    {
        var messageBox = new MessageBoxWindow(message, title, results, callback);
        messageBox.ShowCentered();
        return messageBox;
    }

    /// <summary>
    /// Displays a message box with the specified message, title, and buttons, and returns the user's selected result.
    /// </summary>
    /// <remarks>The message box is created and shown on the UI thread. The asynchronous task completes only
    /// when a button of the message box has been clicked.</remarks>
    /// <param name="message">The message text to display in the message box.</param>
    /// <param name="title">The text to display as the title of the message box window.</param>
    /// <param name="results">An array of <see cref="MessageBoxResult"/> values specifying the buttons to display in the message box. Each value
    /// represents a possible result returned by the dialog.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the <see cref="MessageBoxResult"/>
    /// indicating which button was clicked by the user.</returns>
    public static Task<MessageBoxResult?> ShowAsync(string message, string title, MessageBoxResult[] results)
    {
        var tcs = new TaskCompletionSource<MessageBoxResult?>();

        // Invoke runs the lambda synchronously on the UI thread and returns its value. The caller
        // gets tcs.Task back once the dialog has been built and shown.
        return Dispatcher.UIThread.Invoke(() =>
        {
            var messageBox = new MessageBoxWindow(message, title, results, null);
            // This checks mResult every 10 ms off the UI thread and completes the task with the
            // first non-null value. StartNew with an async lambda yields a nested task, which is
            // discarded.
            _ = Task.Factory.StartNew(async () => { while (messageBox.mResult == null) await Task.Delay(10); tcs.SetResult(messageBox.mResult); /* Prevent blocking the calling thread until the message box is closed. */ });
            messageBox.ShowCentered();
            return tcs.Task;
        });
    }

    private void Session_Closed(object? sender, EventArgs e)
    {
        // This runs on every close of the window, whether it came from a button click or from the
        // window itself; a close without a button gives Close.
        MainWindow.Instance.SetContentVisible(false);
        if (mResult == null)
            OnButtonClick(MessageBoxResult.Close);

        return;
    }
}
