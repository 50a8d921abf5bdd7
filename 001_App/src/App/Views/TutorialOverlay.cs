/*
 * Shows a hint box with an arrow above it, whose arrow position and texts follow a step number
 * kept in the tutorial's settings. Assigning Tutorial loads the saved step. Setting Step updates
 * visibility, the arrow column and the texts, saves the step back and records a metric entry.
 * AdvanceStep picks the next step from what the user has already set up. The close button sets
 * step 0, which hides the overlay. Tutorial must be assigned before Step is set, because the Step
 * setter dereferences it.
 */
using System;
using App.Model;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using wa;
using Path = Avalonia.Controls.Shapes.Path;

namespace App.Views;

public class TutorialOverlay : UserControl
{
    /// <summary>
    /// 0 means hidden or dismissed; 1 to 7 select a hint.
    /// </summary>
    private int step;

    private Translation tutorial;

    internal Path ArrowStroke;

    internal Path ArrowFill;

    internal TextBlock TitleText;

    internal TextBlock BodyText;

    internal Button CloseButton;

    public TutorialOverlay()
    {
        InitializeComponent();
    }

    public Translation Tutorial
    {
        get
        {
            return tutorial;
        }
        set
        {
            tutorial = value;
            // The saved value is assigned first, so a saved 7 still runs its case and records its
            // metric before being reset to 0, which keeps a finished tutorial hidden.
            Step = value.Settings.TutorialStep;
            if (Step == 7)
            {
                Step = 0;
            }
        }
    }

    public int Step
    {
        get
        {
            return step;
        }
        set
        {
            step = value;
            // Restored on every change because only step 7 hides the arrow.
            ArrowFill.IsVisible = true;
            ArrowStroke.IsVisible = true;
            // Values outside 1 to 7 still set visibility, are saved and are recorded, but leave
            // the arrow column and texts as they were.
            IsVisible = value > 0;
            Tutorial.Settings.TutorialStep = value;
            MainWindow.DiagnosticsCollector.Record(new MetricEntry(ResourceKeys.Fx() + Tutorial.Settings.ID + ResourceKeys.FY(), value, false, false, false));
            switch (value)
            {
                case 1:
                    // Of the seven columns, 2 and 4 are the wide 1.1-star ones, 3 lies between
                    // them and 1 is the narrow left one.
                    Grid.SetColumn(ArrowFill, 2);
                    Grid.SetColumn(ArrowStroke, 2);
                    TitleText.Text = ResourceKeys.Fy();
                    BodyText.Text = ResourceKeys.FZ();
                    break;
                case 2:
                    Grid.SetColumn(ArrowFill, 2);
                    Grid.SetColumn(ArrowStroke, 2);
                    TitleText.Text = ResourceKeys.Fy();
                    BodyText.Text = ResourceKeys.Fz();
                    break;
                case 3:
                    Grid.SetColumn(ArrowFill, 4);
                    Grid.SetColumn(ArrowStroke, 4);
                    TitleText.Text = ResourceKeys.fA();
                    BodyText.Text = ResourceKeys.fa();
                    break;
                case 4:
                    Grid.SetColumn(ArrowFill, 4);
                    Grid.SetColumn(ArrowStroke, 4);
                    TitleText.Text = ResourceKeys.fA();
                    BodyText.Text = ResourceKeys.fB();
                    break;
                case 5:
                    Grid.SetColumn(ArrowFill, 3);
                    Grid.SetColumn(ArrowStroke, 3);
                    TitleText.Text = ResourceKeys.fb();
                    BodyText.Text = ResourceKeys.fC();
                    break;
                case 6:
                    Grid.SetColumn(ArrowFill, 1);
                    Grid.SetColumn(ArrowStroke, 1);
                    TitleText.Text = ResourceKeys.fc();
                    BodyText.Text = ResourceKeys.fD();
                    break;
                case 7:
                    ArrowFill.IsVisible = false;
                    ArrowStroke.IsVisible = false;
                    TitleText.Text = ResourceKeys.fd();
                    BodyText.Text = ResourceKeys.fE();
                    // A missing InputHandler counts as already open, so nothing is called.
                    if (!(Tutorial.InputHandler?.IsAdvancedOpen ?? true))
                    {
                        Tutorial.InputHandler?.SetAdvancedVisible(true);
                    }
                    break;
            }
        }
    }

    public void AdvanceStep()
    {
        // Does nothing while hidden. The checks run in priority order, so an expanded panel
        // missing its item wins over the plain missing-item steps. For example, with an input, no
        // output and both panels collapsed, the result is step 3.
        if (Step != 0)
        {
            if ((Tutorial.InputHandler?.InputPanel.IsExpanded() ?? false) && !Tutorial.HasInput())
            {
                Step = 2;
            }
            else if ((Tutorial.InputHandler?.ExecutionPanel.IsExpanded() ?? false) && !Tutorial.HasOutput())
            {
                Step = 4;
            }
            else if (!Tutorial.HasInput())
            {
                Step = 1;
            }
            else if (!Tutorial.HasOutput())
            {
                Step = 3;
            }
            else if (!Tutorial.Settings.OpenedLabelSettings)
            {
                Step = 5;
            }
            else if (!Tutorial.Settings.OpenedAdvancedSettings)
            {
                Step = 6;
            }
            else
            {
                Step = 7;
            }
        }
    }

    private void OnCloseClicked(object sender, RoutedEventArgs e)
    {
        // Saving 0 also makes later AdvanceStep calls do nothing.
        Step = 0;
        MainWindow.DiagnosticsCollector.Record(new MetricEntry(ResourceKeys.Fx() + Tutorial.Settings.ID + ResourceKeys.fe(), true, false, false, false));
    }

    /// <summary>
    /// Builds the tree in code. The 10-pixel top row holds the arrow over the border, which spans
    /// columns 1 to 5. The initial arrow column and texts match step 1.
    /// </summary>
    public void InitializeComponent()
    {
        Height = 120.0;
        Width = 577.0;

        Grid grid = new Grid
        {
            Margin = new Thickness(10.0, 10.0, 10.0, 10.0)
        };
        grid.ColumnDefinitions.Add(new ColumnDefinition(0.2, GridUnitType.Star));
        grid.ColumnDefinitions.Add(new ColumnDefinition(0.3, GridUnitType.Star));
        grid.ColumnDefinitions.Add(new ColumnDefinition(1.1, GridUnitType.Star));
        grid.ColumnDefinitions.Add(new ColumnDefinition(0.7, GridUnitType.Star));
        grid.ColumnDefinitions.Add(new ColumnDefinition(1.1, GridUnitType.Star));
        grid.ColumnDefinitions.Add(new ColumnDefinition(0.3, GridUnitType.Star));
        grid.ColumnDefinitions.Add(new ColumnDefinition(0.2, GridUnitType.Star));
        grid.RowDefinitions.Add(new RowDefinition(10.0, GridUnitType.Pixel));
        grid.RowDefinitions.Add(new RowDefinition(30.0, GridUnitType.Pixel));
        grid.RowDefinitions.Add(new RowDefinition(1.0, GridUnitType.Star));
        Content = grid;

        ArrowStroke = new Path
        {
            IsVisible = true,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Width = 16.0,
            Height = 10.0,
            Margin = new Thickness(0.0, 0.0, 0.0, -2.0),
            ZIndex = 20,
            Stroke = FindBrush(ResourceKeys.aj()),
            StrokeThickness = 1.0,
            Data = CreateArrowGeometry(false)
        };
        Grid.SetRow(ArrowStroke, 0);
        Grid.SetColumn(ArrowStroke, 2);
        grid.Children.Add(ArrowStroke);

        LinearGradientBrush arrowBrush = new LinearGradientBrush
        {
            StartPoint = new RelativePoint(0.0, 0.0, RelativeUnit.Relative),
            EndPoint = new RelativePoint(0.0, 1.0, RelativeUnit.Relative)
        };
        arrowBrush.GradientStops.Add(new GradientStop(FindColor(ResourceKeys.aC()), 0.0));
        arrowBrush.GradientStops.Add(new GradientStop(FindColor(ResourceKeys.Y()), 0.7));

        ArrowFill = new Path
        {
            IsVisible = true,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Width = 16.0,
            Height = 10.0,
            Margin = new Thickness(0.0, 0.0, 0.0, -2.0),
            ZIndex = 10,
            Data = CreateArrowGeometry(true),
            Fill = arrowBrush
        };
        Grid.SetRow(ArrowFill, 0);
        Grid.SetColumn(ArrowFill, 2);
        grid.Children.Add(ArrowFill);

        Border border = new Border
        {
            Background = FindBrush(ResourceKeys.Y()),
            BorderThickness = new Thickness(1.0, 1.0, 1.0, 1.0),
            BorderBrush = FindBrush(ResourceKeys.aj())
        };
        if (FindResource(ResourceKeys.o()) is CornerRadius cornerRadius)
        {
            border.CornerRadius = cornerRadius;
        }
        Grid.SetColumn(border, 1);
        Grid.SetRow(border, 1);
        Grid.SetRowSpan(border, 2);
        Grid.SetColumnSpan(border, 5);
        grid.Children.Add(border);

        TitleText = new TextBlock
        {
            Text = ResourceKeys.Fy(),
            Margin = new Thickness(10.0, 10.0, 0.0, 0.0),
            FontSize = 16.0,
            FontWeight = FontWeight.SemiBold,
            Foreground = FindBrush(ResourceKeys.aC())
        };
        Grid.SetRow(TitleText, 1);
        Grid.SetColumn(TitleText, 1);
        Grid.SetColumnSpan(TitleText, 4);
        grid.Children.Add(TitleText);

        BodyText = new TextBlock
        {
            Text = ResourceKeys.FZ(),
            TextWrapping = TextWrapping.Wrap,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(10.0, 0.0, 10.0, 0.0),
            Foreground = FindBrush(ResourceKeys.aN())
        };
        Grid.SetColumn(BodyText, 1);
        Grid.SetColumnSpan(BodyText, 4);
        Grid.SetRow(BodyText, 2);
        grid.Children.Add(BodyText);

        using var closeIconStream = AssetLoader.Open(new Uri(ResourceKeys.Cw(), UriKind.RelativeOrAbsolute), new Uri(ResourceKeys.fH()));
        CloseButton = new Button
        {
            Width = 12.0,
            Height = 12.0,
            OpacityMask = new ImageBrush
            {
                Source = new Bitmap(closeIconStream)
            }
        };
        Grid.SetColumn(CloseButton, 5);
        Grid.SetRow(CloseButton, 1);
        Grid.SetRowSpan(CloseButton, 2);
        CloseButton.Classes.Add(ResourceKeys.CW());
        CloseButton.Click += OnCloseClicked;
        grid.Children.Add(CloseButton);
    }

    /// <summary>
    /// Triangle 16 wide and 10 high with its apex at top centre. When closed is false, the base is
    /// not drawn, so the stroke outlines only the two sloped sides.
    /// </summary>
    private static Geometry CreateArrowGeometry(bool closed)
    {
        PathFigure figure = new PathFigure
        {
            StartPoint = new Point(0.0, 10.0),
            IsClosed = closed
        };
        figure.Segments.Add(new LineSegment
        {
            Point = new Point(8.0, 0.0)
        });
        figure.Segments.Add(new LineSegment
        {
            Point = new Point(16.0, 10.0)
        });
        PathGeometry geometry = new PathGeometry();
        geometry.Figures.Add(figure);
        return geometry;
    }

    private static object FindResource(string key)
    {
        Application application = Application.Current;
        // Uses the current theme variant and gives null when there is no application or the key is
        // not found.
        if (application != null && application.TryFindResource(key, application.ActualThemeVariant, out object value))
        {
            return value;
        }
        return null;
    }

    private static IBrush FindBrush(string key)
    {
        // Accepts a brush or a bare Color; anything else gives null.
        return FindResource(key) switch
        {
            IBrush brush => brush,
            Color color => new SolidColorBrush(color),
            _ => null
        };
    }

    private static Color FindColor(string key)
    {
        // Unmatched resources fall back to the default Color.
        return FindResource(key) switch
        {
            Color color => color,
            ISolidColorBrush brush => brush.Color,
            _ => default
        };
    }
}
