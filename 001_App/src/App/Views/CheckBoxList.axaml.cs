/*
 * Builds a titled, scrolling list of ToggleRow children inside ItemsPanel and keeps each row's
 * CheckBox in CheckBoxes under its label text. AddItem wires every row's change event to
 * ToggleRow_Changed. That method re-raises it as this panel's bubbling ToggledEvent, carrying the
 * row's label. The index-based setters assume ItemsPanel holds only ToggleRows, in the order they
 * were added.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using System.Collections.Generic;

namespace App.Views;

public partial class ToggleListPanel : UserControl
{
    public static readonly RoutedEvent<RoutedEventArgs> ToggledEvent =
        RoutedEvent.Register<ToggleListPanel, RoutedEventArgs>(ResourceKeys.Ck(), RoutingStrategies.Bubble);

    public void AddToggledHandler(EventHandler<RoutedEventArgs> handler)
    {
        AddHandler(ToggledEvent, handler);
    }

    public void RemoveToggledHandler(EventHandler<RoutedEventArgs> handler)
    {
        RemoveHandler(ToggledEvent, handler);
    }

    public string GetHeaderText()
    {
        return this.HeaderBlock.Text;
    }

    public void SetHeaderText(string newText)
    {
        this.HeaderBlock.Text = newText;
    }

    /// <summary>
    /// Keys are label texts, and each value is the same CheckBox instance that sits in that label's
    /// row in ItemsPanel.
    /// </summary>
    public Dictionary<string, CheckBox> CheckBoxes = new Dictionary<string, CheckBox>();

    public ToggleListPanel()
    {
        InitializeComponent(true);
        ClearItems();
    }

    public void ClearItems()
    {
        ItemsPanel.Children.Clear();
        // Both collections are cleared together so that label lookups and row indexes keep
        // matching.
        CheckBoxes.Clear();
    }

    public CheckBox AddItem(string text, bool isChecked)
    {
        ToggleRow toggleRow = new ToggleRow();
        toggleRow.LabelBlock.Text = text;
        // This is set before the handler is attached. An initial true still colours the row
        // through CheckBox_Click, but it is never announced as ToggledEvent.
        toggleRow.ToggleCheckBox.IsChecked = isChecked;
        toggleRow.ToggleCheckBox.Tag = text;
        ControlExtensions2.SetTooltipText(toggleRow, text);
        toggleRow.AddChangedHandler(ToggleRow_Changed);
        ItemsPanel.Children.Add(toggleRow);
        // Dictionary.Add throws ArgumentException on a duplicate label, so labels must be unique
        // within one panel.
        CheckBoxes.Add(text, toggleRow.ToggleCheckBox);
        return toggleRow.ToggleCheckBox;
    }

    /// <summary>
    /// inIndex counts rows in the order AddItem appended them, and an index outside 0..count-1
    /// throws.
    /// </summary>
    public void SetItemForeground(int inIndex, SolidColorBrush inColor)
    {
        ((ToggleRow)ItemsPanel.Children[inIndex]).LabelBlock.Foreground = inColor;
    }

    public void SetItemLabel(int inIndex, string inToolTipText)
    {
        ControlExtensions2.SetTooltipText((ToggleRow)ItemsPanel.Children[inIndex], inToolTipText);
    }

    // Relay the child row's change event upward.
    private void ToggleRow_Changed(object? sender, RoutedEventArgs e)
    {
        // sender is the row whose handler was attached in AddItem.
        ToggleRow toggleRow = sender as ToggleRow;
        // ToggledEvent is declared with plain RoutedEventArgs, so handlers must cast to
        // ToggleChangedEventArgs to read ItemLabel, and they see this panel as the source.
        ToggleChangedEventArgs args = new ToggleChangedEventArgs(ToggledEvent, this)
        {
            ItemLabel = (string)(toggleRow.LabelBlock.Text)
        };
        Console.WriteLine(((ToggleRow)sender).LabelBlock.Text);
        RaiseEvent(args);
    }

    public class ToggleChangedEventArgs : RoutedEventArgs
    {
        public string ItemLabel;

        public ToggleChangedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }
    }
}
