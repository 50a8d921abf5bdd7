/*
 * Shows a scrollable list of SuggestionItem rows in a PopupMenu and tracks one selected row by
 * index. MoveSelection and clicks change the selection, rehighlight the rows and reopen a tip
 * beside the popup. Clicking the already selected row, or calling ChooseSelected, passes its
 * insertText to onSelect and hides both popup and tip. ShowAt opens the popup, and 500 ms later it
 * opens a tip only if the popup is still open and none is showing.
 */
using System;
using System.Linq;
using App.Model;
using App.Views;
using App.Views2;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives.PopupPositioning;
using Avalonia.Media;
using CyviTra.Scripting.Highlighting;

namespace Views;

public partial class SuggestionPopup : UserControl
{
    public PopupMenu positioner;
    public readonly SuggestionItem[] items;
    private int selectedIndex = 0;
    private Action<string> onSelect;

    public HoverPopupView? activeTip;
    public HighlightContext? context = null;

    /// <summary>
    /// Refresh must run after InitializeComponent, which supplies itemsPanel, and before the last
    /// line, because Refresh is what creates positioner.
    /// </summary>
    public SuggestionPopup(HighlightContext context, SuggestionItem[] items, HighlightTheme theme, Action<string> onSelect)
    {
        this.items = items;
        this.context = context;
        InitializeComponent();
        Refresh();
        Background = (IBrush)theme.GetBrush(HighlightProperty.Tooltip_Background);
        this.onSelect = onSelect;
        positioner.ContextPopup.PlacementConstraintAdjustment = PopupPositionerConstraintAdjustment.None;
    }

    private void Refresh()
    {
        foreach(SuggestionItem item in items) {
            // A release on the highlighted row commits it. On any other row it only moves the
            // selection there, so choosing a new row by mouse takes two clicks.
            item.PointerReleased += (_, _) =>
            {
                if (this.items[selectedIndex] == item)
                {
                    onSelect(item.insertText);
                    Hide();
                }
                else
                {
                    selectedIndex = Array.FindIndex(this.items, e => e == item);
                    SelectEntry();
                    OpenSelectionSubContext();
                }
            };
            itemsPanel.Children.Add(item);
        }
        positioner = new PopupMenu(this, false, false);
    }

    public void ShowAt(Point position)
    {
        positioner.Show(null);
        positioner.PositionAt(position);
        SelectEntry();
        ControlExtensions2.RunAfterDelay(500, OpenTipIfClosed);
    }
    
    public void Hide()
    {
        activeTip?.Hide();
        positioner.Hide();
    }
    
    public bool IsOpen()
    {
        return positioner.IsOpen();
    }
    
    public bool IsHoverActive
    {
        get
        {
            if (base.IsPointerOver == true) return true;
            return activeTip?.Host?.IsPointerInside() ?? false;
        }
    }
    
    private void SelectEntry()
    {
        int index = 0;
        foreach (SuggestionItem item in itemsPanel.Children.Cast<SuggestionItem>())
        {
            if (index == selectedIndex)
            {
                // Scrolls so the selected row sits at the top: with 20-unit rows, index 7 gives
                // offset 140.
                scrollViewer.Offset = new Vector(0, index * item.Height);
                item.SetHighlighted(true);
            }
            else
            {
                item.SetHighlighted(false);
            }
            index++;
        }
    }
    
    private void OpenTipIfClosed()
    {
        if (IsOpen())
        {
            bool tipClosed = activeTip == null || !(activeTip.Host?.IsOpen() ?? false);
            if (tipClosed)
            {
                OpenSelectionSubContext();
            }
        }
    }
    
    public void MoveSelection(int amount)
    {
        // Steps past either end wrap to the other end rather than by modulo: with 5 items, 0 - 1
        // gives 4, and 4 + 1 gives 0.
        selectedIndex += amount;
        if (selectedIndex < 0)
        {
            selectedIndex = items.Count() - 1;
        }
        else if (selectedIndex >= items.Count())
        {
            selectedIndex = 0;
        }
        SelectEntry();
        OpenSelectionSubContext();
    }
    
    public void ChooseSelected()
    {
        onSelect(items[selectedIndex].insertText);
        Hide();
    }
    
    private void OpenSelectionSubContext()
    {
        activeTip?.Hide();
        SuggestionItem item = (itemsPanel.Children[selectedIndex] as SuggestionItem)!;
        // The tip is anchored at the popup's right edge, level with its top. CreateTip may return
        // null, which the null checks on activeTip allow.
        activeTip = item.CreateTip(new Point(positioner.ContextPopup.HorizontalOffset + positioner.GetPopupWidth(), positioner.ContextPopup.VerticalOffset));
    }
}
