/*
 * Shows one picker block as a tile with a title and description. It runs an action supplied by its
 * creator when the Add button is clicked or the pointer is released over the tile, and swaps its
 * background between two brush resources as the pointer enters and leaves.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Input;
using System;
using App.Views;
using wa;

namespace App.Views2;

public partial class ModifierTile : UserControl
{
    /// <summary>
    /// Set once by the creating browser and invoked by both the button click handler and the
    /// pointer release handler.
    /// </summary>
    private Action _onClickAction;

    public ModifierTile(string name, string description, Action onClickAction)
    {
        InitializeComponent();
        TitleText.Text = name;
        DescriptionText.Text = description;
        _onClickAction = onClickAction;
    }

    private void OnClick(object sender, RoutedEventArgs e)
    {
        _onClickAction();
    }

    private void MainBorder_PointerEntered(object? sender, PointerEventArgs e)
    {
        HoverBorder.Background = (IBrush)ControlExtensions2.GetBrushResource(ResourceKeys.ap());
    }

    private void MainBorder_PointerExited(object? sender, PointerEventArgs e)
    {
        HoverBorder.Background = (IBrush)ControlExtensions2.GetBrushResource(ResourceKeys.aQ());
    }

    private void MainBorder_PointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        _onClickAction();
    }
}
