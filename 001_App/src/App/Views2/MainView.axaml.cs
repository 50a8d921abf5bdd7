/*
 * Backs a 30-pixel title bar and turns its input into bubbling routed events. The constructor
 * shows either the mac-style panel or the windows-style panel, depending on the running OS. Both
 * panels hold parallel controls, so the setters write both copies while the getters read the
 * windows-side copy. Pointer input anywhere on the control becomes either a drag event carrying
 * the pointer's step or a double-click event. Owners subscribe through the Add/Remove handler
 * pairs.
 */
using System;
using App.Views;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;


namespace App.Views2;

public partial class MainView : UserControl
{
    /// <summary>
    /// The last pointer coordinates sampled during a drag; each move reports its difference from
    /// this value and then replaces it.
    /// </summary>
    private CyviTra.MouseCoordinates preMouseCoordinates;
    public MainView()
    {
        InitializeComponent();
        // Every OS other than macOS gets the windows panel and its buttons.
        if (OperatingSystem.IsMacOS())
        {
            this.macPanel.IsVisible=true;
            this.windowsPanel.IsVisible=false;
            this.macFirstButton.Click+=OnMacFirstButtonClick;
            this.macSecondButton.Click+=OnMacSecondButtonClick;
            this.macThirdButton.Click+=OnMacThirdButtonClick;
        }else
        {
            this.windowsPanel.IsVisible=true;
            this.macPanel.IsVisible=false;
            this.windowsFirstButton.Click+=OnWindowsFirstButtonClick;
            this.windowsSecondButton.Click+=OnWindowsSecondButtonClick;
            this.windowsThirdButton.Click+=OnWindowsThirdButtonClick;
        }

    }

    public string? GetStatusText()
    {
        return statusText.Text;
    }

    /// <summary>
    /// Writes both panels' labels so the text matches whichever panel is showing; GetStatusText
    /// reads only the windows-side label, which still holds the same value.
    /// </summary>
    public void SetStatusText(string title)
    {
        statusText.Text = title;
        macStatusLabel.Text = title;
    }

    public bool IsValuePanelVisible()
    {
        return this.valuePanel.IsVisible;
    }

    public void SetValuePanelVisible(bool state)
    {
        this.valuePanel.IsVisible = state;
        this.macValuePanel.IsVisible = state;
    }

    public bool IsWindowsSecondButtonVisible()
    {
        return this.windowsSecondButton.IsVisible;
    }

    /// <summary>
    /// Also toggles the mac button in the matching slot, keeping both panels alike.
    /// </summary>
    public void SetWindowsSecondButtonVisible(bool state)
    {
        this.windowsSecondButton.IsVisible = state;
        this.macSecondButton.IsVisible = state;
    }

    public bool IsWindowsThirdButtonVisible()
    {
        return this.windowsThirdButton.IsVisible;
    }

    public void SetWindowsThirdButtonVisible(bool state)
    {
        this.windowsThirdButton.IsVisible = state;
        this.macThirdButton.IsVisible = state;
    }
    public bool IsControlStackHidden()
    {
        return !this.controlStack.IsVisible;
    }

    /// <summary>
    /// Passing true hides the stack and false shows it, matching IsControlStackHidden, so passing
    /// that method's result back in keeps the current state.
    /// </summary>
    public void SetControlStackVisible(bool state)
    {
        this.controlStack.IsVisible = !state;
    }

    /// <summary>
    /// Checks the mac panel first, and throws PlatformNotSupportedException when neither panel is
    /// visible rather than returning null.
    /// </summary>
    public ColorSwatch? GetActiveIndicator()
    {
        if (this.macPanel.IsVisible)
        {
            return this.macIndicator;
        }
        if (this.windowsPanel.IsVisible)
        {
            return this.windowsIndicator;
        }
        throw new PlatformNotSupportedException();
    }

    /// <summary>
    /// The time of the last press that started a drag; starting at the Unix epoch means the first
    /// press can never count as a double-click.
    /// </summary>
    private DateTime _moveDateTime = DateTime.UnixEpoch;
    /// <summary>
    /// The registered names differ from the field names. This event is raised on drag with a
    /// PixelRoutedEventArgs, MacSecondClicked on a double-click, and the other three by the window
    /// buttons.
    /// </summary>
    public static readonly RoutedEvent<RoutedEventArgs> MacFirstClicked = RoutedEvent.Register<MainView, RoutedEventArgs>(nameof(MouseDown), RoutingStrategies.Bubble);
    public static readonly RoutedEvent<RoutedEventArgs> MacSecondClicked = RoutedEvent.Register<MainView, RoutedEventArgs>(nameof(DoubleTapped), RoutingStrategies.Bubble);
    public static readonly RoutedEvent<RoutedEventArgs> MacThirdClicked = RoutedEvent.Register<MainView, RoutedEventArgs>("Close", RoutingStrategies.Bubble);
    public static readonly RoutedEvent<RoutedEventArgs> WindowsFirstClicked = RoutedEvent.Register<MainView, RoutedEventArgs>("Maximize", RoutingStrategies.Bubble);
    public static readonly RoutedEvent<RoutedEventArgs> WindowsSecondClicked = RoutedEvent.Register<MainView, RoutedEventArgs>("Minimize", RoutingStrategies.Bubble);

    public void AddMacFirstClickHandler(EventHandler<RoutedEventArgs> handler)
    {
        AddHandler(MacFirstClicked, handler, RoutingStrategies.Direct | RoutingStrategies.Bubble);
    }

    public void RemoveMacFirstClickHandler(EventHandler<RoutedEventArgs> handler)
    {
        RemoveHandler(MacFirstClicked, handler);
    }

    public void AddMacSecondClickHandler(EventHandler<RoutedEventArgs> handler)
    {
        AddHandler(MacSecondClicked, handler, RoutingStrategies.Direct | RoutingStrategies.Bubble);
    }

    public void RemoveMacSecondClickHandler(EventHandler<RoutedEventArgs> handler)
    {
        RemoveHandler(MacSecondClicked, handler);
    }

    public void AddMacThirdClickHandler(EventHandler<RoutedEventArgs> handler)
    {
        AddHandler(MacThirdClicked, handler, RoutingStrategies.Direct | RoutingStrategies.Bubble);
    }

    public void RemoveMacThirdClickHandler(EventHandler<RoutedEventArgs> handler)
    {
        RemoveHandler(MacThirdClicked, handler);
    }

    public void AddWindowsFirstClickHandler(EventHandler<RoutedEventArgs> handler)
    {
        AddHandler(WindowsFirstClicked, handler, RoutingStrategies.Direct | RoutingStrategies.Bubble);
    }

    public void RemoveWindowsFirstClickHandler(EventHandler<RoutedEventArgs> handler)
    {
        RemoveHandler(WindowsFirstClicked, handler);
    }

    public void AddWindowsSecondClickHandler(EventHandler<RoutedEventArgs> handler)
    {
        AddHandler(WindowsSecondClicked, handler, RoutingStrategies.Direct | RoutingStrategies.Bubble);
    }

    public void RemoveWindowsSecondClickHandler(EventHandler<RoutedEventArgs> handler)
    {
        RemoveHandler(WindowsSecondClicked, handler);
    }

    bool isMouseDown = false;
    /// <summary>
    /// A press within 500 ms of the last drag-starting press raises the double-click event and
    /// returns without arming a drag or moving the timestamp. For example, presses at 0, 300 and
    /// 450 ms raise it twice, both measured from 0, and a press at 600 ms starts a new drag.
    /// </summary>
    private void MouseDown(object? sender, PointerPressedEventArgs e)
    {
        if (DateTime.Now - _moveDateTime < TimeSpan.FromMilliseconds(500))
        {
            RoutedEventArgs args = new RoutedEventArgs(MacSecondClicked, this);
            RaiseEvent(args);
            return;
        }

        // Arms dragging and takes the baseline that the first move is measured against.
        isMouseDown = true;
        preMouseCoordinates = MouseInput.PlatformScreenBounds();
        _moveDateTime=DateTime.Now;
    }
    private void MouseUp(object? sender, PointerReleasedEventArgs e)
    {
        // Releasing ends the drag, so later moves are ignored until the next press.
        isMouseDown = false;
    }
    private void MouseMoved(object? sender, PointerEventArgs e)
    {
        if (!isMouseDown)
        {
            return;
        }

        CyviTra.MouseCoordinates nowMouseCoordinates = MouseInput.PlatformScreenBounds();
        // Reports the step since the previous sample, not since the press. With a baseline of
        // (100,50), a move to (103,48) gives (3,-2), and a following move to (105,48) gives (2,0).
        RoutedEventArgs args = new PixelRoutedEventArgs(MacFirstClicked, this)
        {
            Position = new PixelPoint(
                nowMouseCoordinates.X-preMouseCoordinates.X,
                nowMouseCoordinates.Y-preMouseCoordinates.Y
                )
        };
        RaiseEvent(args);
        
        // Without this update, each event would repeat the whole distance from the press.
        preMouseCoordinates = nowMouseCoordinates;
    }
    
    #region 自定义窗口右上角按钮

    /// <summary>
    /// Buttons with the same ordinal raise the same event on both platforms: first buttons raise
    /// WindowsSecondClicked, second buttons raise MacThirdClicked, and third buttons raise
    /// WindowsFirstClicked.
    /// </summary>
    private void OnMacFirstButtonClick(object? s, RoutedEventArgs f)
    {
        RaiseEvent(new RoutedEventArgs(WindowsSecondClicked));
    }

    private void OnMacSecondButtonClick(object? s, RoutedEventArgs f)
    {
        RaiseEvent(new RoutedEventArgs(MacThirdClicked));
    }

    private void OnMacThirdButtonClick(object? s, RoutedEventArgs f)
    {
        RaiseEvent(new RoutedEventArgs(WindowsFirstClicked));
    }

    private void OnWindowsFirstButtonClick(object? s, RoutedEventArgs f)
    {
        RaiseEvent(new RoutedEventArgs(WindowsSecondClicked));
    }

    private void OnWindowsSecondButtonClick(object? s, RoutedEventArgs f)
    {
        RaiseEvent(new RoutedEventArgs(MacThirdClicked));
    }

    private void OnWindowsThirdButtonClick(object? s, RoutedEventArgs f)
    {
        RaiseEvent(new RoutedEventArgs(WindowsFirstClicked));
    }

    #endregion
}
