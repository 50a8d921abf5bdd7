/*
 * Wraps a single text box in a resizable floating window and reports its closing through two
 * delegate fields. Enter, Return and Escape close the window from the key handler, and every close
 * goes through Session_Closed, which raises Accepted. The button's click handler closes the window
 * and then raises Dismissed. Callers assign the handlers, call ShowAndFocus, and read the text
 * with GetInputText.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;

using System;

namespace App.Views2;

/// <summary>
/// Provides a user interface for editing a single line of text within a dialog window.
/// </summary>
/// <remarks>The InputBoxWindow class encapsulates a text input control and a dialog window, allowing users to
/// view and modify a single line of text. It is typically used to prompt users for simple text input, such as a name or
/// identifier. The dialog can be closed by pressing Enter, Escape, or Return keys, and
/// the edited text can be retrieved programmatically.</remarks>
public partial class InputBoxWindow : UserControl
{
    public FloatingWindow Window;
    /// <summary>
    /// These are plain delegate fields rather than events, so any holder can assign or invoke them.
    /// A null value means no listener.
    /// </summary>
    public EventHandler? Accepted = null;
    public EventHandler? Dismissed = null;

    /// <summary>
    /// Initializes a new instance of the InputBoxWindow class with the specified title and initial text content.
    /// </summary>
    /// <remarks>The dialog closes automatically when the user presses Enter,
    /// Escape, or Return.</remarks>
    /// <param name="title">The title to display at the top of the edit dialog.</param>
    /// <param name="content">The initial text content to display in the editable field.</param>
    public InputBoxWindow(string title, string content)
    {
        InitializeComponent();

        Window = new FloatingWindow(this, title, true, true);
        InputBox.Text = content;
        Window.Closed += Session_Closed;
        Window.KeyDown += Window_KeyDown;
    }

    /// <summary>
    /// Returns this so that construction and showing can be chained in one expression.
    /// </summary>
    public InputBoxWindow ShowAndFocus()
    {
        Window.Display();
        Window.PositionWindow(FloatingWindow.WindowPosition.Center);
        InputBox.Focus();
        // This places the caret after the last character, and a null Text counts as empty. For
        // example, "abc" gives index 3, and null gives 0.
        InputBox.CaretIndex = InputBox.Text == null ? 0 : InputBox.Text.Length;

        return this;
    }

    public string GetInputText() => InputBox.Text;

    private void ButtonConfirm_Click(object? sender, RoutedEventArgs e)
    {
        Window.Close();
        Dismissed?.Invoke(this, e);
    }

    private void OnConfirmed()
    {
        Accepted?.Invoke(this, EventArgs.Empty);
    }

    private void Window_KeyDown(object? sender, KeyEventArgs e)
    {
        // Escape is handled exactly like Enter: the window closes, Session_Closed runs and
        // Accepted is raised, and the text is left as typed.
        if (e.Key == Key.Escape || e.Key == (Key.Return) || e.Key == (Key.Enter))
            Window.Close();
    }

    private void Session_Closed(object? sender, EventArgs e) => OnConfirmed();
}
