/*
 * Acts as a drop zone between browser list entries. The constructor stores the wrapped entry,
 * fixes a drop index from ModifierRegistry and registers the drag handlers. Entering or leaving a
 * drag toggles the placeholder's opacity. On a drop, the dragged entry from DragContext leaves its
 * folder and takes the stored index, and then the whole browser list is rebuilt.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;

using App.Model;
using App.Views;
using Views;

namespace App.Views2;

/// <summary>
/// Represents a drop target placed between the entries of the script browser list.
/// </summary>
public partial class DragDropPanel : UserControl
{
    /// <summary>
    /// Holds the folder, modifier or null given to the constructor; Drop switches on its type.
    /// </summary>
    public object DataContextValue = null!;
    /// <summary>
    /// Set once at construction and never recomputed, so a drop uses the position the registry
    /// reported when the zone was built; it stays -1 only in the design-mode constructor.
    /// </summary>
    public int _dropIndex = -1;

    /// <summary>
    /// Avalonia design mode constructor.
    /// </summary>
    public DragDropPanel()
    {
        if (Design.IsDesignMode == false) // this should never happen
        {
            throw new InvalidOperationException(ResourceKeys.eu());
        }

        DataContextValue = new FolderRowView();

        InitializeComponent(true);
    }

    /// <summary>
    /// Constructor that takes a parameter.
    /// </summary>
    /// <param name="d">Folder, modifier or null.</param>
    public DragDropPanel(object d)
    {
        DataContextValue = d;

        if (d is null)  // null inserts right after the selected item
        {
            _dropIndex = ModifierRegistry.GetPanelIndex(ScriptBrowserView.SelectedItem) + 1;
        }
        else
        {
            _dropIndex = ModifierRegistry.GetPanelIndex(d);
        }

        DragDrop.SetAllowDrop(this, true);
        AddHandler(DragDrop.DropEvent, Drop);
        AddHandler(DragDrop.DragEnterEvent, DragEnter);
        AddHandler(DragDrop.DragLeaveEvent, DragLeave);

        InitializeComponent(true);
    }

    private void Drop(object? sender, DragEventArgs e)
    {
        // Clears the highlight as part of the drop.
        ShowDragTarget(false);

        var MovingEvent = DragContext.Gw;

        switch (DataContextValue)
        {
            case null:
            case ModifierFolder:
                {
                    ModifierRegistry.MoveToFolder(MovingEvent, null);
                    ModifierRegistry.SetPanelIndex(MovingEvent, _dropIndex);
                    break;
                }
            // A modifier that sits inside a folder matches no case, so nothing moves, yet the list
            // is still rebuilt below.
            case Modifier modifier when modifier.GetFolder() is null:
                {
                    ModifierRegistry.MoveToFolder(MovingEvent, null);
                    ModifierRegistry.SetPanelIndex(MovingEvent, _dropIndex);
                    break;
                }
        }

        ScriptBrowserView.Instance.RebuildItems();
    }

    private void DragEnter(object? sender, DragEventArgs e)
    {
        ShowDragTarget(true);
    }

    private void DragLeave(object? sender, DragEventArgs e)
    {
        ShowDragTarget(false);
    }

    private void ShowDragTarget(bool visible)
    {
        if (visible)
        {
            _placeholder.Opacity = 0.8;
        }
        else
        {
            _placeholder.Opacity = 0;
        }
    }
}
