/*
 * Wraps an alpha-free ColorView in a floating window and reports its activity as three bubbling
 * routed events: ColorChanged on every picker change, Accepted from OK and Cancelled from Cancel.
 * OK and Cancel raise their event before closing the window, so listeners can still read GetColor
 * while it is open. Reset writes InitialColor back into the picker.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Converters;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia;

namespace App.Views2;

public partial class ColorPickerDialog2 : UserControl
{
    public static readonly RoutedEvent<RoutedEventArgs> ColorChangedEvent =
        RoutedEvent.Register<ColorPickerDialog2, RoutedEventArgs>(ResourceKeys.pt(), RoutingStrategies.Bubble);

    public static readonly RoutedEvent<RoutedEventArgs> AcceptedEvent =
        RoutedEvent.Register<ColorPickerDialog2, RoutedEventArgs>(ResourceKeys.pU(), RoutingStrategies.Bubble);

    public static readonly RoutedEvent<RoutedEventArgs> CancelledEvent =
        RoutedEvent.Register<ColorPickerDialog2, RoutedEventArgs>(ResourceKeys.pu(), RoutingStrategies.Bubble);

    public FloatingWindow Dialog;
    /// <summary>
    /// Reset returns to this value, which is kept apart from the constructor's color: a dialog
    /// opened on red with initialColor blue resets to blue, not red.
    /// </summary>
    public Color InitialColor;
    public bool IsShown;

    /// <summary>
    /// Because the events bubble, ancestors of this control can also handle them without using
    /// these methods.
    /// </summary>
    public void AddColorChanged(EventHandler<RoutedEventArgs> d) => AddHandler(ColorChangedEvent, d);

    public void RemoveColorChanged(EventHandler<RoutedEventArgs> d) => RemoveHandler(ColorChangedEvent, d);

    public void AddAccepted(EventHandler<RoutedEventArgs> d) => AddHandler(AcceptedEvent, d);

    public void RemoveAccepted(EventHandler<RoutedEventArgs> d) => RemoveHandler(AcceptedEvent, d);

    public void AddCancelled(EventHandler<RoutedEventArgs> d) => AddHandler(CancelledEvent, d);

    public void RemoveCancelled(EventHandler<RoutedEventArgs> d) => RemoveHandler(CancelledEvent, d);

    public ColorPickerDialog2(string title, Color color, Color initialColor)
    {
        InitializeComponent();
        OkButton.Content = ResourceKeys.pT();
        ToolTip.SetTip(OkButton, Application.Current?.FindResource(ResourceKeys.pv()));
        ResetButton.Content = ResourceKeys.ce();
        ToolTip.SetTip(ResetButton, Application.Current?.FindResource(ResourceKeys.pW()));
        CancelButton.Content = ResourceKeys.eO();
        ToolTip.SetTip(CancelButton, Application.Current?.FindResource(ResourceKeys.pw()));
        InitialColor = initialColor;
        Dialog = new FloatingWindow(this, title, true, true);
        ColorPicker.Color = color;
        // Forwards each picker change as a ColorChanged event from this control, including a
        // change made by Reset when it alters the color.
        ColorPicker.ColorChanged += (s, d) => RaiseEvent(new(ColorChangedEvent, this));
        // Raises Cancelled whenever the window closes, whichever button or path closed it, in
        // addition to any event the button handler already raised.
        Dialog.Closed += (s, d) => RaiseEvent(new(CancelledEvent, this));
    }

    public void ShowWindow()
    {
        Dialog.Display();
    }

    public Color GetColor()
    {
        return ColorPicker.Color;
    }

    public void SetColor(Color d)
    {
    }

    private void OnResetClick(object d, RoutedEventArgs e)
    {
        ColorPicker.Color = InitialColor;
    }

    private void OnOkClick(object d, RoutedEventArgs e)
    {
        RaiseEvent(new(AcceptedEvent, this));
        Dialog.Close();
    }

    private void OnCancelClick(object d, RoutedEventArgs e)
    {
        RaiseEvent(new(CancelledEvent, this));
        Dialog.Close();
    }
}
