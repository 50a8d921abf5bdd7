/*
 * Fills a floating window with one tile per registered block type and filters the tiles by search
 * text. Choosing a tile closes the window, then either refuses a second unlicensed keyboard block
 * or creates the block after the selected script entry.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using System.Linq;
using CyviTra.Modifiers;
using App.Model;
using App.Views;
using Views;
using wa;

namespace App.Views2;

public partial class ModifierBrowser : UserControl
{
    public FloatingWindow Window;

    public ModifierBrowser()
    {
        InitializeComponent();
        
        foreach (var modifierType in ModifierRegistry.ModifierTypes)
        {
            ModifierAttribute modAttr = ModifierRegistry.ModifierAttributes[modifierType];
            // Each tile's lambda captures its own loop type, so clicking it creates exactly that
            // block.
            ModifierTile modifierButton = new ModifierTile(modAttr.Name, modAttr.Description, () => CreateModifier(modifierType));
            TileList.Children.Add(modifierButton);
        }

        Window = new FloatingWindow(this, ResourceKeys.oA(), true, true);
    }

    public FloatingWindow ShowWindow()
    {
        Window.Display();
        Window.PositionWindow(FloatingWindow.WindowPosition.Center);
        
        return Window;
    }

    private void CreateModifier(Type modifierType)
    {
        Window.Close();

        // Without a licence only one keyboard block may exist; the window is already closed, so a
        // refusal only shows a message.
        if (!LicenseManager.IsLicensed() && modifierType == typeof(KeyboardViewModel) && Modifier.All.Where(obj2 => obj2 is KeyboardViewModel).Any())
        {
            new HostView().Show(ResourceKeys.oa());
        }
        else
        {
            Modifier modifier = Modifier.CreateModifier(modifierType);
            // If the selected entry has panel index 3, the new block gets 4, which places it right
            // after that entry.
            modifier.Settings().PanelIndex = ModifierRegistry.GetPanelIndex(ScriptBrowserView.SelectedItem) + 1;

            ScriptBrowserView.Instance.RebuildItems();
            ControlExtensions2.RunAfterDelay(15, ScriptBrowserView.Instance.ScrollArea!.ScrollToEnd);

            modifier.Schedule(0);
        }
    }

    private void SearchBoxButton_Click(object? sender, RoutedEventArgs e)
    {
        SearchTextBox(SearchBox.GetSearchText().ToLower());
    }

    private void SearchTextBox(string text)
    {
        foreach (Control control in TileList.Children)
        {
            if (control is ModifierTile modifierTile)
            {
                // Both sides are lowered to compare. An empty search matches every tile, since
                // Contains with an empty string is true.
                control.IsVisible = modifierTile.TitleText.Text.ToLower().Contains(text) || 
                                    modifierTile.DescriptionText.Text.ToLower().Contains(text);
            }
        }
    }

    private void TransparentBorder_Click(object? sender, RoutedEventArgs e)
    {
        Window.Close();
    }
}
