/*
 * Shows a file's full path in a topmost floating window that is built once in the constructor, and
 * keeps three checkboxes mutually exclusive. ShowCentered displays it. The close button raises
 * Dismissed, hides the main window's content and closes the floating window.
 */
using App.Views;
using App.Views2;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using System;
using System.IO;

namespace Views;
public partial class FileInfoWindow : UserControl
{
    private readonly FloatingWindow window;
    private readonly FileInfo fileInfo;
    public EventHandler Dismissed;

    /// <summary>
    /// This constructor exists only for the designer and throws at runtime, so callers must pass a
    /// FileInfo.
    /// </summary>
    public FileInfoWindow()
    {
        if (!Design.IsDesignMode)
        {
            throw new InvalidOperationException(Text.EditorMissingFileErrorText);
        }
    }
    public FileInfoWindow(FileInfo file)
    {
        InitializeComponent();
        this.fileInfo = file;
        PathText.Text = fileInfo.FullName;

        // The control becomes this window's content here, and ShowCentered only displays and
        // positions it.
        window = new FloatingWindow(this, Text.EditorFileNotFoundErrorText, false, false)
        {
            Topmost = true,
            ShowInTaskbar = false
        };
    }


    public void ShowCentered()
    {
        MainWindow.Instance?.ShowAndActivate();
        MainWindow.Instance.SetContentVisible(true);
        window.Display();
        window.PositionWindow(FloatingWindow.WindowPosition.AbsoluteCenter);
    }

    /// <summary>
    /// Each option handler clears the other two boxes. A click on the already ticked box unticks
    /// it, so none may end up ticked.
    /// </summary>
    private void OnOptionOneClick(object? s, RoutedEventArgs e)
    {
        OptionThree.IsChecked = false;
        OptionTwo.IsChecked = false;
    }


    private void OnOptionThreeClick(object? s, RoutedEventArgs e)
    {
        OptionOne.IsChecked = false;
        OptionTwo.IsChecked = false;
    }


    private void OnOptionTwoClick(object? s, RoutedEventArgs e)
    {
        OptionThree.IsChecked = false;
        OptionOne.IsChecked = false;
    }


    private void OnPathPointerPressed(object? s, PointerPressedEventArgs e)
    {
        // When the file is missing, its folder opens instead, and the second argument is true only
        // in that case.
        ProcessHelper.LaunchExternalTarget(fileInfo.Exists ? fileInfo.FullName : fileInfo.DirectoryName, !fileInfo.Exists);
    }


    private void OnCloseClick(object? s, RoutedEventArgs e)
    { 
        // Listeners run before the main content is hidden and the window closes, and they get null
        // for both sender and args.
        Dismissed?.Invoke(null, null);
        MainWindow.Instance.SetContentVisible(false);
        this.window.Close();
    }
}
