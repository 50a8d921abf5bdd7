/*
 * Every text change, whether typed, set by code or cleared by the button, passes through
 * InputTextChanged, which toggles the hint and the clear button and raises a bubbling routed
 * event.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using Avalonia.LogicalTree;
using System.Diagnostics.CodeAnalysis;

namespace App.Views2;

public partial class SearchBox : UserControl
{
    /// <summary>
    /// Bubble routing lets ancestor containers subscribe without holding a reference to this
    /// control.
    /// </summary>
    public static readonly RoutedEvent<RoutedEventArgs> ClearRequestedEvent =
        RoutedEvent.Register<ColorPickerDialog2, RoutedEventArgs>(
            "TextChanged",
            RoutingStrategies.Bubble);

    public void AddClearRequestedHandler(EventHandler<RoutedEventArgs> value) => AddHandler(ClearRequestedEvent, value);

    public void RemoveClearRequestedHandler(EventHandler<RoutedEventArgs> value) => RemoveHandler(ClearRequestedEvent, value);

    public string GetSearchText() => this.SearchInput.Text;

    public void SetSearchText(string value) => this.SearchInput.Text = value;

    public SearchBox()
    {
        this.InitializeComponent(true);
    }

    private void InputTextChanged(object? sender, TextChangedEventArgs e)
    {
        // Text "a" gives length 1, so the button is shown and the hint is hidden.
        this.ClearButton.IsVisible = this.SearchInput.Text.Length > 0;
        this.Placeholder.IsVisible = this.SearchInput.Text.Length <= 0;
        this.RaiseEvent(new RoutedEventArgs(ClearRequestedEvent, this));
    }
    
    private void ClearClicked(object? sedner, RoutedEventArgs e)
    {
        // Setting Text fires InputTextChanged, which hides the button and raises the event.
        SearchInput.Text = string.Empty;
    }
}
