/*
 * Shows recordings as cards in a wrapping panel, with the newest card at index 0 drawn wide and
 * the rest at a narrower slot width. RebuildItems and RemoveItems edit the panel's children. Both
 * then schedule ArrangeFirstItem, which pads the wide first card to fit the column count, and
 * UpdateItemVisibility, which draws notes only for cards inside the scroll viewport. Each card's
 * events feed the shared selectedItems list and anchorItem. That selection is what the delete,
 * archive, drag-out and playback handlers act on.
 */
using App.Model;
using App.Views;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Platform.Storage;
using CyviTra.UI.Generic;
using SharpHook.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using wa;
using Thickness = Avalonia.Thickness;

namespace App.Views2
{
public partial class FileGalleryView : Avalonia.Controls.UserControl {
    /// <summary>
    /// Width of the first card; ItemSize is the height of every card.
    /// </summary>
    public const int ExpandedItemSize = 590;
    public const int ItemSize = 90;
    public static Avalonia.Thickness ItemMargin = new Thickness(10, 10, 10, 10);
    /// <summary>
    /// Start point for Shift range selection. It is set by the first card selected while it is
    /// null, and reset by ClearSelection.
    /// </summary>
    public SongTimelineControl? anchorItem;
    public System.Collections.Generic.List<SongTimelineControl> selectedItems = new();

    public FileGalleryView()
    {
        InitializeComponent();

        // MainWindow.Instance must already exist when this view is built, since its events are
        // subscribed here.
        MainWindow.Instance.SizeChanged += OnWindowSizeChanged;
        MainWindow.TabChanging += OnTabChanging;

        ScheduleLayout();
        ScheduleVisibilityCheck();
    }

    #region 添加与移除 MIDI 文件
    /// <summary>
    /// For AddList [A,B,C], NewList becomes [C,B,A] and each card is inserted at 0 in turn, so the
    /// panel ends as [A,B,C,...]. AddList keeps its order and only A, the last one built, is wide.
    /// </summary>
    public void RebuildItems(System.Collections.Generic.List<Recording> AddList)
    {
        System.Collections.Generic.List<Recording> NewList = new System.Collections.Generic.List<Recording>(AddList);
        NewList.Reverse();


        System.Collections.Generic.List<SongTimelineControl> NewThumbList = new();

        // 590/2 - (10+10)/2 = 285, half the wide width minus one margin, so two narrow slots plus
        // margins span one wide card plus margins.
        int SubThumbWidth = (int)Math.Round(GetHorizontalCenterOffset(ExpandedItemSize, ItemMargin));

        for (int i = 0; i < NewList.Count; i++)
        {
            int Width = (i == NewList.Count - 1 ? ExpandedItemSize : SubThumbWidth);
            int Height = ItemSize;

            SongTimelineControl NewThumb = CreateMidiCard(NewList[i], Width, Height);
            NewThumb.Margin = ItemMargin;
            NewThumbList.Add(NewThumb);
        }

        // The previous wide first card is replaced by a clone at the narrow width, because only
        // one card may be wide.
        if (itemsPanel.Children.Count > 0)
        {
            SongTimelineControl OldRight = itemsPanel.Children[0] as SongTimelineControl;

            SongTimelineControl OldRightClone = CreateMidiCard(OldRight.Song, SubThumbWidth, ItemSize);
            OldRightClone.Margin = ItemMargin;
            CarrySelection(OldRight, OldRightClone);

            itemsPanel.Children.RemoveAt(0);

            itemsPanel.Children.Insert(0, OldRightClone);
        }
        foreach (SongTimelineControl Card in NewThumbList)
        {
            itemsPanel.Children.Insert(0, Card);
        }

        ScheduleLayout();
        ScheduleVisibilityCheck();
    }

    /// <summary>
    /// Compares cards by full file path, not by Recording identity. It walks the snapshot backwards
    /// so removing index i never shifts the earlier indices still to be checked.
    /// </summary>
    public void RemoveItems(System.Collections.Generic.List<Recording> DeleteList)
    {
        bool ContainRight = false;

        System.Collections.Generic.List<SongTimelineControl> Cards = itemsPanel.Children.Cast<SongTimelineControl>().ToList();
        for (int i = Cards.Count - 1; i >= 0; i--)
        {
            SongTimelineControl Item = Cards[i];
            foreach (Recording item in DeleteList)
            {
                if (Item.Song.File.FullName == item.File.FullName)
                {
                    itemsPanel.Children.RemoveAt(i);

                    if (i == 0)
                    {
                        ContainRight = true;
                    }
                }
            }
        }


        // If the wide card was removed, the new first card is rebuilt at the wide width.
        // ArrangeFirstItem later sets its margin through the scheduled layout.
        if (ContainRight && itemsPanel.Children.Count > 0)
        {
            SongTimelineControl NewRight = itemsPanel.Children[0] as SongTimelineControl;

            SongTimelineControl NewRightClone = CreateMidiCard(NewRight.Song, ExpandedItemSize, ItemSize);
            CarrySelection(NewRight, NewRightClone);

            itemsPanel.Children.RemoveAt(0);
            itemsPanel.Children.Insert(0, NewRightClone);
        }

        ScheduleLayout();
        ScheduleVisibilityCheck();
    }

    /// <summary>
    /// A clone that replaces a card takes over its place in the selection and as the anchor.
    /// </summary>
    private void CarrySelection(SongTimelineControl card, SongTimelineControl clone)
    {
        int index = selectedItems.IndexOf(card);
        if (index != -1)
        {
            clone.SetChecked(true, true);
            selectedItems[index] = clone;
        }
        if (anchorItem == card)
        {
            anchorItem = clone;
        }
    }
    #endregion

    #region 修改刷新 UI
    /// <summary>
    /// Every card, including clones, must come through here so its events reach this view's
    /// selection and playback handlers.
    /// </summary>
    private SongTimelineControl CreateMidiCard(Recording file, int width, int height)
    {
        SongTimelineControl NewCard = new SongTimelineControl(file, width, height, false);
        NewCard.SelectionChanged += OnCardSelectionChanged;
        NewCard.DeleteRequested += OnCardDeleteRequested;
        NewCard.ToggleRequested += OnCardToggleRequested;
        NewCard.PlaybackStarted += OnCardPlaybackStarted;
        NewCard.ClickRequested += OnCardClickRequested;
        return NewCard;
    }

    private void OnScrollChanged(object? sender, Avalonia.Controls.ScrollChangedEventArgs e)
    {
        UpdateItemVisibility();
    }

    /// <summary>
    /// The delay lets layout settle so card Bounds are current before they are measured.
    /// </summary>
    public void ScheduleVisibilityCheck()
    {
        ControlExtensions2.RunAfterDelay(25, UpdateItemVisibility);
    }

    /// <summary>
    /// Cards are checked in panel order: visible cards without notes get them drawn, and off-screen
    /// cards with notes have them cleared. After at least one card has been newly drawn, the first
    /// off-screen card that has no notes ends the pass.
    /// </summary>
    public void UpdateItemVisibility()
    {
        if (itemsPanel == null || !itemsPanel.IsVisible)
        {
            return;
        }
        bool foundVisible = false;
        foreach (SongTimelineControl card in itemsPanel.Children.Cast<SongTimelineControl>().ToList())
        {
            if (IsInViewport(card))
            {
                if (!card.NotesDrawn)
                {
                    card.RebuildNotes();
                    foundVisible = true;
                }
            }
            else if (card.NotesDrawn)
            {
                card.ClearNotes();
            }
            else if (foundVisible)
            {
                return;
            }
        }
    }
    #endregion

    /// <summary>
    /// A card counts when its top or bottom edge lies strictly inside the band from the scroll
    /// offset to the offset plus the viewer's desired height.
    /// </summary>
    private bool IsInViewport(SongTimelineControl card)
    {
        if (!card.IsVisible)
        {
            return false;
        }
        double top = scrollViewer.Offset.Y;
        double bottom = top + scrollViewer.DesiredSize.Height;
        Rect bounds = card.Bounds;
        return bounds.Top > top && bounds.Top < bottom || bounds.Bottom > top && bounds.Bottom < bottom;
    }

    public static double GetHorizontalCenterOffset(double width, Avalonia.Thickness margin)
    {
        return width / 2d - (margin.Left + margin.Right) / 2d;
    }

    public void ScheduleLayout()
    {
        ControlExtensions2.RunAfterDelay(1, ArrangeFirstItem);
    }

    /// <summary>
    /// slotWidth is 285 + 20 = 305. At a width of 1000, columns = 3, so the left margin is 10 +
    /// 152.5 = 162.5 and the right is 142.5. The card then spans 895 of the 915 px row. At two
    /// columns or fewer both margins fall back to 10.
    /// </summary>
    public void ArrangeFirstItem()
    {
        if (itemsPanel.Children.Count == 0)
        {
            return;
        }
        SongTimelineControl first = GetFirstItem();
        double slotWidth = GetHorizontalCenterOffset(ExpandedItemSize, ItemMargin) + ItemMargin.Left + ItemMargin.Right;
        int columns = (int)Math.Floor(scrollViewer.Bounds.Width / slotWidth);
        first.Margin = new Thickness(
            Math.Max(ItemMargin.Left, ItemMargin.Left + slotWidth / 2d * (columns - 2)),
            ItemMargin.Top,
            Math.Max(ItemMargin.Right, ItemMargin.Right + slotWidth / 2d * (columns - 2) - 20d),
            ItemMargin.Bottom);
    }

    public SongTimelineControl? GetFirstItem()
    {
        if (itemsPanel.Children.Count != 0)
        {
            return itemsPanel.Children[0] as SongTimelineControl;
        }
        return null;
    }

    /// <summary>
    /// Shift is read from SharpHook's global key tracker, not from the pointer event. With Shift
    /// held, the whole range replaces the selection and the single-card bookkeeping below is
    /// skipped.
    /// </summary>
    private void OnCardSelectionChanged(object? sender, EventArgs e)
    {
        SongTimelineControl card = sender as SongTimelineControl;
        if (card.IsSelected && anchorItem == null)
        {
            anchorItem = card;
        }
        if (PressedKeyTracker.IsPressed(KeyCode.VcLeftShift) || PressedKeyTracker.IsPressed(KeyCode.VcRightShift))
        {
            SelectRange(card);
            return;
        }
        if (card.IsSelected)
        {
            if (!selectedItems.Contains(card))
            {
                selectedItems.Add(card);
            }
        }
        else if (selectedItems.Contains(card))
        {
            selectedItems.Remove(card);
        }
    }

    /// <summary>
    /// ClearSelection also nulls the anchor, so it is saved and restored around the call. With the
    /// anchor at index 5 and a click at 2, start is 2 and the count is 4, which selects cards 2
    /// through 5 inclusive.
    /// </summary>
    private void SelectRange(SongTimelineControl card)
    {
        List<SongTimelineControl> cards = itemsPanel.Children.Cast<SongTimelineControl>().ToList();
        int anchorIndex = cards.IndexOf(anchorItem);
        int cardIndex = cards.IndexOf(card);
        if (anchorIndex != -1 && cardIndex != -1)
        {
            SongTimelineControl anchor = anchorItem;
            ClearSelection();
            anchorItem = anchor;
            int start = Math.Min(anchorIndex, cardIndex);
            foreach (SongTimelineControl item in cards.GetRange(start, Math.Abs(cardIndex - anchorIndex) + 1))
            {
                item.SetChecked(true, true);
                selectedItems.Add(item);
            }
        }
    }

    /// <summary>
    /// The event is marked handled only when a selection exists; with none, the method returns and
    /// leaves it untouched. e must be a HandledEventArgs.
    /// </summary>
    private void OnCardDeleteRequested(object? sender, EventArgs e)
    {
        if (selectedItems.Count == 0)
        {
            return;
        }
        (e as HandledEventArgs).Handled = true;
        ConfirmRemoveSelected();
    }

    public void ConfirmRemoveSelected()
    {
        // The message puts the selection count between two resource strings, and a Yes answer goes
        // to OnRemoveConfirmed.
        MessageBoxWindow.Create(
            ResourceKeys.Ps() + selectedItems.Count.ToString() + ResourceKeys.PT(),
            ResourceKeys.en(),
            new MessageBoxResult[] { MessageBoxResult.Yes, MessageBoxResult.No },
            OnRemoveConfirmed);
    }

    private void OnCardToggleRequested(object? sender, EventArgs e)
    {
        if (selectedItems.Count == 0)
        {
            return;
        }
        (e as HandledEventArgs).Handled = true;
        ConfirmDeleteSelected();
    }

    /// <summary>
    /// deleteFiles stays true only when every selected song is already archived. In that case
    /// confirming calls SetArchived(false) on all of them; otherwise it archives them all. Each
    /// case shows its own message.
    /// </summary>
    public void ConfirmDeleteSelected()
    {
        bool deleteFiles = true;
        foreach (SongTimelineControl card in selectedItems)
        {
            if (!card.Song.Archived)
            {
                deleteFiles = false;
                break;
            }
        }
        MessageBoxWindow.Create(
            deleteFiles
                ? ResourceKeys.Pu() + selectedItems.Count.ToString() + ResourceKeys.PV()
                : ResourceKeys.Pt() + selectedItems.Count.ToString() + ResourceKeys.PU(),
            ResourceKeys.en(),
            new MessageBoxResult[] { MessageBoxResult.Yes, MessageBoxResult.No },
            result =>
            {
                if (result != MessageBoxResult.Yes)
                {
                    return;
                }
                foreach (SongTimelineControl card in selectedItems)
                {
                    card.Song.SetArchived(!deleteFiles);
                }
            });
    }

    public void ClearSelection()
    {
        foreach (SongTimelineControl card in selectedItems)
        {
            card.SetChecked(false, true);
        }
        anchorItem = null;
        selectedItems.Clear();
    }

    private void OnCardPlaybackStarted(object? sender, EventArgs e)
    {
        RefreshItemStates();
    }

    /// <summary>
    /// Drags out the selected cards' files, or only the clicked card's file when nothing is
    /// selected. Files missing on disk are skipped. The storage lookup is awaited, as blocking the
    /// UI thread on it hangs the program. The drag is started as a copy and not awaited.
    /// Exceptions are passed to ErrorReporter.Log instead of being thrown.
    /// </summary>
    private async void OnCardClickRequested(object? sender, EventArgs e)
    {
        SongTimelineControl card = sender as SongTimelineControl;
        try
        {
            if (card == null)
            {
                return;
            }
            List<IStorageFile> files = new List<IStorageFile>();
            if (selectedItems.Count == 0)
            {
                if (File.Exists(card.Song.File.FullName))
                {
                    files.Add(await MainWindow.Instance.StorageProvider.TryGetFileFromPathAsync(card.Song.File.FullName));
                }
            }
            else
            {
                foreach (SongTimelineControl selected in selectedItems)
                {
                    if (File.Exists(selected.Song.File.FullName))
                    {
                        files.Add(await MainWindow.Instance.StorageProvider.TryGetFileFromPathAsync(selected.Song.File.FullName));
                    }
                }
            }
            if (files.Count == 0)
            {
                return;
            }
            DataTransfer data = new DataTransfer();
            foreach (IStorageFile file in files)
            {
                DataTransferItem item = new DataTransferItem();
                item.SetFile(file);
                data.Add(item);
            }
            DragDrop.DoDragDropAsync(e as PointerPressedEventArgs, data, DragDropEffects.Copy);
        }
        catch (Exception ex)
        {
            ErrorReporter.Log(ex, false);
        }
    }

    /// <summary>
    /// Runs when any card starts playback, and stops every card whose song reports playing at that
    /// moment.
    /// </summary>
    public void RefreshItemStates()
    {
        foreach (SongTimelineControl card in itemsPanel.Children.Cast<SongTimelineControl>().ToList())
        {
            if (card.Song.IsPlaying())
            {
                card.Stop();
            }
        }
    }

    /// <summary>
    /// The column count in ArrangeFirstItem depends on the viewer's width, so size and tab changes
    /// redo the first card's padding.
    /// </summary>
    private void OnWindowSizeChanged(object? sender, SizeChangedEventArgs e)
    {
        ScheduleLayout();
    }

    private void OnTabChanging(object? sender, EventArgs e)
    {
        ScheduleLayout();
    }

    /// <summary>
    /// Only a Yes answer passes the selected songs to Recorder.DeleteRecordings. Afterwards
    /// selectedItems is emptied and anchorItem is reset, but the cards are not unchecked.
    /// </summary>
    private void OnRemoveConfirmed(MessageBoxResult result)
    {
        if (result != MessageBoxResult.Yes)
        {
            return;
        }
        List<Recording> recordings = new List<Recording>();
        foreach (SongTimelineControl card in selectedItems)
        {
            recordings.Add(card.Song);
        }
        Recorder.DeleteRecordings(recordings);
        selectedItems.Clear();
        anchorItem = null;
    }
}
}
