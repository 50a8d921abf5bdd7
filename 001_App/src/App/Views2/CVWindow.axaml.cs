/*
 * A pop-up window that fills its named parts from XAML, stacks the supplied controls in a content
 * grid and sizes itself from their Width and Height plus the header. LoadComponents must run
 * first, because every other member reads the grid fields it fills. The constructor then sets the
 * title and a centred position, adds the content and wires the title-bar buttons. Subscriptions to
 * MainWindow's visibility and shutdown events drive the blur backdrop and closing. All placement
 * ends in SetClampedPosition, which keeps the window inside the working area of the screen that
 * holds the main window.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using App.Views;
using Avalonia.Platform;
using CyviTra;

namespace App.Views2;

public partial class FloatingWindow : Window {
  internal Grid BackdropGrid;
  internal Grid HeaderGrid;
  internal MainView TitleBar;
  internal Grid ContentPanel;
  private bool canDrag = true;
  /// <summary>
  /// When false, a true visibility signal is ignored, but a false one still hides the backdrop and
  /// removes the blur.
  /// </summary>
  public bool IsBackdropEnabled;

  public FloatingWindow(Control content, string title = "", bool showHeader = true, bool draggable = true) {
    LoadComponents();

    if (!showHeader) {
      HeaderGrid.IsVisible = false;
    }

    SetTitle(title);
    // At this point the window's size comes from the XAML, because AddContent and UpdateSize have
    // not run yet.
    PositionWindow(WindowPosition.Center);
    canDrag = draggable;
    AddContent(content);
    TitleBar.AddWindowsSecondClickHandler(OnCloseButtonClick);
    TitleBar.AddMacThirdClickHandler(OnMinimizeButtonClick);
    TitleBar.AddWindowsFirstClickHandler(OnMaximizeButtonClick);
    TitleBar.AddMacSecondClickHandler(OnMaximizeRequested);
    TitleBar.AddMacFirstClickHandler(OnTitleBarDragged);
    
    MainWindow.VisibilityChanged += OnVisibilityChanged;
    MainWindow.ShuttingDown += OnShuttingDown;
    Closed += (s, args) => {
      MainWindow.VisibilityChanged -= OnVisibilityChanged;
      MainWindow.ShuttingDown -= OnShuttingDown;
    };
    
    if (OperatingSystem.IsMacOS() && TitleBar.IsControlStackHidden()) {
      SystemDecorations = SystemDecorations.Full;
    }
  }

  public bool MaximizeEnabled {
    get => TitleBar.IsWindowsThirdButtonVisible();
    set {
      TitleBar.SetWindowsThirdButtonVisible(value);
      if (value && !CanResize) {
        throw new InvalidOperationException(ResourceKeys.Qb());
      }
    }
  }

  public bool ShowHeader {
    get => TitleBar.IsWindowsSecondButtonVisible();
    set {
      TitleBar.SetWindowsSecondButtonVisible(value);
      if (value && !CanResize) {
        throw new InvalidOperationException(ResourceKeys.QC());
      }
    }
  }

  void OnTitleBarDragged(object sender, RoutedEventArgs e) {
    if (!canDrag) {
      return;
    }
    // The cast assumes the event carries a pixel offset, and any other args type throws; the
    // offset moves the window relative to where it is.
    PixelRoutedEventArgs args = (PixelRoutedEventArgs)e;
    Position += args.Position;
  }

  private void OnMaximizeRequested(object sender, RoutedEventArgs e) {
    if (!CanResize) {
      return;
    }
    WindowState = WindowState == WindowState.Normal ? WindowState.Maximized : WindowState.Normal;
  }

  private void OnVisibilityChanged(object sender, EventArgs e) {
    // The sender is a boxed bool that is used as the on/off signal.
    bool visible = (bool)sender;
    if (visible && !IsBackdropEnabled) {
      return;
    }
    BackdropGrid.IsVisible = visible;
    BlurEffect effect = visible ? new BlurEffect {
      Radius = 10d
    } : null;
    Effect = effect;
  }

  /// <summary>
  /// Add a control to the window's content.
  /// </summary>
  /// <param name="control">The control to add.</param>
  public void AddContent(Control control) {
    ContentPanel.Children.Add(control);
    UpdateSize();
  }

  /// <summary>
  /// Remove all content from the window's content.
  /// </summary>
  public void ClearContent() {
    ContentPanel.Children.Clear();
  }

  public void SetTitle(string title) {
    TitleBar.SetStatusText(title);
  }

  public void UpdateSize() {
    double height = 0;
    double width = 0;
    // Children are stacked, so heights add and the widest child sets the width. For example,
    // children of 200x100 and 300x50 with a 30 header give 300x180; this relies on each child
    // having an explicit Width and Height.
    foreach (Control child in ContentPanel.Children) {
      height += child.Height;
      if (child.Width > width) {
        width = child.Width;
      }
    }
    height += GetHeaderHeight();
    // Fractional heights round up, so 180.4 becomes 181.
    height = Math.Ceiling(height);

    Width = width;
    Height = height;
  }

  public double GetHeaderHeight() {
    if (!HeaderGrid.IsVisible) {
      return 0;
    }
    return HeaderGrid.Height;
  }

  public void PositionWindow(WindowPosition position) {
    if (MainWindow.Instance == null) {
      return;
    }

    switch (position) {
      default:
        return;
      case WindowPosition.Center:
        // For example, an 800x600 main window and a 300x200 pop-up give (250, 200), which
        // MoveWithOffset then shifts by GetWindowLeft and GetWindowTop.
        double a = MainWindow.Instance.Bounds.Width / 2 - Width / 2;
        double b = MainWindow.Instance.Bounds.Height / 2 - Height / 2;
        MoveWithOffset(new Point(a, b));
        break;
      case WindowPosition.AbsoluteCenter:
        Screen screen = Screens.ScreenFromWindow(MainWindow.Instance);
        if (screen != null) {
          // Centres on the screen's working area rather than the main window and adds no offset;
          // if no screen is found, the window does not move.
          double x = screen.WorkingArea.X + screen.WorkingArea.Width / 2 - Width / 2;
          double y = screen.WorkingArea.Y + screen.WorkingArea.Height / 2 - Height / 2;
          SetClampedPosition(new Point(x, y));
        }
        break;
      case WindowPosition.TopLeft:
        MoveWithOffset(new Point(0, 0));
        break;
      case WindowPosition.Pointer:
        // The pointer position becomes the window's top-left corner before clamping.
        MouseCoordinates state = MouseInput.PlatformScreenBounds();
        SetClampedPosition(new Point(state.X, state.Y));
        break;
    }
  }

  public void MoveWithOffset(Point point, bool clamp = true) {
    SetClampedPosition(new Point(point.X + ControlExtensions2.GetWindowLeft(), point.Y + ControlExtensions2.GetWindowTop()), clamp);
  }

  public void SetClampedPosition(Point point, bool clamp = true) {
    Screen screen = null;
    // If the screen lookup fails, the error is swallowed and the position is set without clamping.
    try {
      screen = Screens.ScreenFromWindow(MainWindow.Instance);
    }
    catch {
    }
    
    if (clamp && screen != null) {
      // Math.Max keeps the upper bound at or above the lower one, because Math.Clamp throws
      // otherwise. For a 1000-wide area at X 0 and a 1200-wide window, the bound is 0, which pins
      // the window to the left edge.
      point = new Point(
        Math.Clamp(point.X, screen.WorkingArea.X, Math.Max(screen.WorkingArea.X, screen.WorkingArea.X + screen.WorkingArea.Width - Width)),
        Math.Clamp(point.Y, screen.WorkingArea.Y, Math.Max(screen.WorkingArea.Y, screen.WorkingArea.Y + screen.WorkingArea.Height - Height))
      );
    }
    
    // Casting to int truncates the fractional pixels.
    Position = new PixelPoint((int)point.X, (int)point.Y);
  }

  public void SetHeight(double height) {
    Height = height;
    // Subtracts the header height, which is zero when the header is hidden.
    ContentPanel.Height = height - GetHeaderHeight();
  }

  public void SetWidth(double width) {
    Width = width;
  }

  public void Display() {
    Show();
    Activate();
  }

  private void OnCloseClick(object sender, RoutedEventArgs e) {
    Close();
  }

  public void LoadComponents(bool loadXaml = true) {
    if (loadXaml) {
      // Passing false skips the XAML load and only looks up the named controls.
      AvaloniaXamlLoader.Load(this);
    }
    BackdropGrid = this.FindControl<Grid>("WindowOverlay");
    HeaderGrid = this.FindControl<Grid>("WindowBar");
    TitleBar = this.FindControl<MainView>("WindowActionBar");
    ContentPanel = this.FindControl<Grid>("WindowContent");
  }
  
  public enum WindowPosition {
    Center,
    AbsoluteCenter,
    TopLeft,
    Pointer,
  }

  private void OnCloseButtonClick(object sender, RoutedEventArgs e) {
    Close();
  }

  private void OnMinimizeButtonClick(object sender, RoutedEventArgs e) {
    WindowState = WindowState.Minimized;
  }

  private void OnMaximizeButtonClick(object sender, RoutedEventArgs e) {
    // Unlike OnMaximizeRequested, this toggle does not check CanResize.
    WindowState = WindowState == WindowState.Normal ? WindowState.Maximized : WindowState.Normal;
  }

  private void OnShuttingDown(object sender, EventArgs e) {
    Close();
  }
}
