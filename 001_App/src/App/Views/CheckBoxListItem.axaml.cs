/*
 * Makes a whole row act as a toggle. Releasing the pointer anywhere on it flips ToggleCheckBox,
 * and every IsChecked change recolours the row and raises the bubbling ToggleChangedEvent. Checked
 * rows share the hovered row's brush, so the pointer handlers and CheckBox_Click must choose
 * brushes the same way.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;

namespace App.Views;

public partial class ToggleRow : UserControl
{
    public static readonly RoutedEvent<RoutedEventArgs> ToggleChangedEvent =
        RoutedEvent.Register<ToggleRow, RoutedEventArgs>(ResourceKeys.Ck(), RoutingStrategies.Bubble);

    public void AddChangedHandler(EventHandler<RoutedEventArgs> handler)
    {
        AddHandler(ToggleChangedEvent, handler);
    }

    public void RemoveChangedHandler(EventHandler<RoutedEventArgs> handler)
    {
        RemoveHandler(ToggleChangedEvent, handler);
    }

    public ToggleRow()
    {
        InitializeComponent();
    }

    private void PointerEnter(object sender, PointerEventArgs e)
    {
        this.Background = ControlExtensions2.GetBrushResource(ResourceKeys.aP());
    }
    private void PointerExit(object sender, PointerEventArgs e)
    {
        // When the pointer leaves, a checked row keeps the hover brush and only an unchecked row
        // switches to the other brush.
        this.Background = ControlExtensions2.GetBrushResource( 
            (this.ToggleCheckBox.IsChecked == true )
            ? ResourceKeys.aP()
            : ResourceKeys.aQ() );
    }
    private void PointerRelease(object sender, PointerReleasedEventArgs e)
    {
        // A null IsChecked counts as unchecked and becomes true, and the resulting
        // IsCheckedChanged then runs CheckBox_Click.
        this.ToggleCheckBox.IsChecked = (this.ToggleCheckBox.IsChecked ==true) ? false : true;
    }

    private void CheckBox_Click(object sender, RoutedEventArgs e)
    {
        this.Background = (this.ToggleCheckBox.IsChecked==true) 
            ? ControlExtensions2.GetBrushResource(ResourceKeys.aP())
            : ControlExtensions2.GetBrushResource(ResourceKeys.aQ()); 
        // This is raised on every IsChecked change, including values set from code, not only on
        // user clicks.
        RoutedEventArgs args = new RoutedEventArgs(ToggleChangedEvent, this);
        RaiseEvent(args);
    }
}
