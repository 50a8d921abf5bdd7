/*
 * Shows a floating menu by adding this control to the main window's sidebar panel and opening its
 * inner popup, then sizing the popup to the children of its content grid. The position is held as
 * popup offsets plus a public anchor point; the anchor is also what the pointer-proximity test
 * measures from. The header can be dragged through a thumb, which moves only the offsets. Show
 * must open the popup before positioning, since PositionPopup throws on a closed popup. The
 * title bar's drag steps move the offsets the same way.
 */
namespace App.Views2;

using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using App.Views;
using CyviTra;

public partial class PopupMenu : UserControl
{
    private Thumb dragThumb;
    /// <summary>
    /// When set, UpdateSize reserves 32 extra pixels of height for the title bar.
    /// </summary>
    private readonly bool showTitleBar;
    private readonly bool isPinned;
    /// <summary>
    /// Stays null until SetAnchor runs, and IsPointerNear returns false while it is null.
    /// </summary>
    public Point? AnchorPoint;

    public enum PopupPosition
    {
        /// <summary>
        /// Center goes through PositionAt, which shifts by the window origin; AbsoluteCenter hands
        /// the same point straight to SetAnchor.
        /// </summary>
        Center,
        AbsoluteCenter,
        TopLeft,
        Pointer
    }

    /// <summary>
    /// Puts the content under the header; without a title bar the header is left out. The close
    /// button and the drag of the header's title bar move and close the popup.
    /// </summary>
    public PopupMenu(Control content, bool showTitleBar, bool isPinned)
    {
        InitializeComponent();
        this.showTitleBar = showTitleBar;
        this.isPinned = isPinned;
        ItemsPanel.IsVisible = showTitleBar;
        ItemList.SetValuePanelVisible(false);
        ItemList.SetWindowsThirdButtonVisible(false);
        ItemList.SetWindowsSecondButtonVisible(false);
        ItemList.SetControlStackVisible(true);
        ItemList.AddWindowsSecondClickHandler(OnCloseClick);
        ItemList.AddMacFirstClickHandler((s, e) => OnThumbDragDelta(s, new VectorEventArgs { Vector = new Vector(((PixelRoutedEventArgs)e).Position.X, ((PixelRoutedEventArgs)e).Position.Y) }));
        ContextPopup.Closed += OnPopupClosed;
        ContentGrid.Children.Add(content);
    }

    public void Show(PopupPosition? position = null)
    {
        MainWindow.Instance.SidebarPanel.Children.Add(this);
        ContextPopup.IsOpen = true;
        // Sizing runs before positioning because the centre cases read the popup's Width and
        // Height.
        UpdateSize();
        if (position != null)
        {
            PositionPopup(position.Value);
        }
    }
    public void Hide()
    {
        MainWindow.Instance.SidebarPanel.Children.Remove(this);
        ContextPopup.IsOpen = false;
    }
    public bool IsOpen()
    {
        return ContextPopup.IsOpen;
    }

    public void AddItem(string text)
    {
        ItemList.SetStatusText(text);
    }

    public void PositionPopup(PopupPosition position)
    {
        if (!ContextPopup.IsOpen)
        {
            throw new Exception("Popup is not open");
        }

        if (MainWindow.Instance == null)
        {
            return;
        }

        switch (position)
        {
            case PopupPosition.Center:
                PositionAt(new Point(MainWindow.Instance.Bounds.Width / 2 - ContextPopup.Width / 2, MainWindow.Instance.Bounds.Height / 2 - ContextPopup.Height / 2));
                break;
            case PopupPosition.AbsoluteCenter:
                SetAnchor(new Point(MainWindow.Instance.Bounds.Width / 2 - ContextPopup.Width / 2, MainWindow.Instance.Bounds.Height / 2 - ContextPopup.Height / 2));
                break;
            case PopupPosition.TopLeft:
                PositionAt(new Point(0, 0));
                break;
            case PopupPosition.Pointer:
                MouseCoordinates pointer = MouseInput.PlatformScreenBounds();
                SetAnchor(new Point(pointer.X, pointer.Y));
                break;
            default:
                break;
        }
    }
    public void PositionAt(Point point)
    {
        // SetAnchor subtracts the same window origin again, so the popup offset equals the given
        // point while AnchorPoint holds it shifted by the origin.
        SetAnchor(new Point(point.X + ControlExtensions2.GetWindowLeft(), point.Y + ControlExtensions2.GetWindowTop()));
    }
    public void SetAnchor(Point point)
    {
        AnchorPoint = point;
        ContextPopup.HorizontalOffset = point.X - ControlExtensions2.GetWindowLeft();
        ContextPopup.VerticalOffset = point.Y - ControlExtensions2.GetWindowTop();
    }
    public void UpdateSize()
    {
        double totalHeight = 0;
        double maxWidth = 0;
        foreach (Control child in ContentGrid.Children)
        {
            totalHeight += child.Height;
            if (child.Width > maxWidth)
            {
                maxWidth = child.Width;
            }
        }

        totalHeight += (showTitleBar ? 32 : 0);
        totalHeight = Math.Ceiling(totalHeight);
        // With one 1-pixel border on each side, children 100 wide give Math.Ceiling(102) = 102.
        SetPopupWidth(Math.Ceiling(maxWidth + ContentBorder.BorderThickness.Left + ContentBorder.BorderThickness.Right));
        // For example, children 20 and 30.5 high with the title bar give 50.5 + 32 = 82.5, rounded
        // up to 83, plus 2 for the borders is 85.
        SetPopupHeight(totalHeight + ContentBorder.BorderThickness.Top + ContentBorder.BorderThickness.Bottom);
    }

    public double GetPopupWidth()
    {
        return ContextPopup.Width;
    }

    public void SetPopupWidth(double width)
    {
        ContextPopup.Width = width;
    }

    public double GetPopupHeight()
    {
        return ContextPopup.Height;
    }

    public void SetPopupHeight(double height)
    {
        ContextPopup.Height = height;
    }
    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
        // Only the popup closes here; removing the control from the sidebar is left to Hide.
        ContextPopup.IsOpen = false;
    }
    private void OnPopupClosed(object sender, EventArgs e)
    {
        Hide();
    }

    public bool IsPointerInside()
    {
        return base.IsPointerOver || ContextPopup.IsPointerOver || ContentBorder.IsPointerOver;
    }

    public bool IsPointerNear(int margin)
    {
        if (AnchorPoint == null)
        {
            return false;
        }

        MouseCoordinates pointer = MouseInput.PlatformScreenBounds();
        if (pointer.X >= AnchorPoint.Value.X - margin && pointer.Y >= AnchorPoint.Value.Y - margin && pointer.X <= AnchorPoint.Value.X + ContentGrid.Bounds.Width + margin)
        {
            return pointer.Y <= AnchorPoint.Value.Y + ContentGrid.Bounds.Height + margin;
        }
        return false;
    }

    private void OnHideClick(object sender, RoutedEventArgs e)
    {
        Hide();
    }

    private void OnHeaderPointerPressed(object sender, PointerPressedEventArgs e)
    {
        // Forwarding the press makes the thumb start a drag, which then raises the DragDelta
        // events below.
        dragThumb.RaiseEvent(e);
    }

    private void OnThumbDragDelta(object sender, VectorEventArgs e)
    {
        // AnchorPoint is not updated, so after a drag IsPointerNear still measures from the last
        // anchor that was set.
        ContextPopup.HorizontalOffset += e.Vector.X;
        ContextPopup.VerticalOffset += e.Vector.Y;
    }
}
