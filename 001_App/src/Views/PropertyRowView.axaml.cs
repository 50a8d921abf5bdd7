/*
 * Builds, in code, one row of a folder list: a draggable colour swatch, an expand button, two line
 * stacks around a bold title, an active checkbox and an action button, spread across a
 * seven-column grid. The constructor builds the controls before it stores the Folder, so Model is
 * read only later, by UpdateView, ApplyColor and the handlers. UpdateView copies the name and
 * active flag from Model.Config, and ApplyColor paints the swatch and thin lines. Every child is
 * named and registered in a name scope attached to the row.
 */
using Views;
using App.Model;
using System;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using App.Views;

namespace Views
{
    public class PropertyRowView : UserControl
    {
        #region Private Variables

        bool highlighted = false;
        public Folder Model;

        internal Border RootBorder;
        internal Rectangle SwatchRectangle;
        internal Button ExpandButton;
        internal Line UpperLine;
        internal Line UpperOverlayLine;
        internal Line MiddleLine;
        internal TextBlock TitleText;
        internal Line LowerLine;
        internal Line LowerOverlayLine;
        internal Line BottomLine;
        internal CheckBox ActiveCheckBox;
        internal Button ActionButton;

        #endregion

        #region Constructor

        public PropertyRowView( Folder trigger ) : base()
        {
            this.InitializeComponent();
            this.Model = trigger;
        }

        #endregion

        #region Update User Interface

        public void UpdateView()
        {
            TitleText.Text = Model.Config.Name;
            ActiveCheckBox.IsChecked = Model.Config.IsActive;
            RefreshLayout();
        }

        /// <summary>
        /// The colour is chosen in order: the argument, then Model.GetColor(), then theme brushes.
        /// For example, ApplyColor() with GetColor() returning red shares one opaque red brush
        /// across the swatch, MiddleLine and BottomLine; the thick lines keep their resource
        /// brushes.
        /// </summary>
        public void ApplyColor( Color? color = null )
        {
            if( !color.HasValue )
            {
                color = Model.GetColor();
            }
            if( color.HasValue )
            {
                SolidColorBrush brush = new SolidColorBrush( color.Value, 1 );
                SwatchRectangle.Fill = brush;
                MiddleLine.Stroke = brush;
                BottomLine.Stroke = brush;
                return;
            }
            SwatchRectangle.Fill = ControlExtensions2.GetBrushResource( ResourceKeys.am() );
            MiddleLine.Stroke = ControlExtensions2.GetBrushResource( ResourceKeys.aO() );
            BottomLine.Stroke = ControlExtensions2.GetBrushResource( ResourceKeys.aO() );
        }

        public void RefreshLayout()
        {
        }

        public void SetHighlighted( bool value )
        {
        }

        public void SetExpanded( bool value )
        {
        }

        #endregion

        #region Events

        private void OnTitlePointerReleased( object? sender, PointerReleasedEventArgs e )
        {

        }
        private void OnExpandClick( object? sender, RoutedEventArgs e )
        {
            // Toggles by passing the opposite of the stored IsExpanded flag.
            SetExpanded( !Model.Config.IsExpanded );
        }
        private void OnActiveClick( object? sender, RoutedEventArgs e )
        {
        }
        private void OnActionClick( object? sender, RoutedEventArgs e )
        {
        }
        private void OnRowPointerEntered( object? sender, PointerEventArgs e )
        {
        }
        private void OnRowPointerExited( object? sender, PointerEventArgs e )
        {
        }
        private void OnSwatchPointerPressed( object? sender, PointerPressedEventArgs e )
        {
            // Update Drag Description
            UpdateDescriptionTooltip();
        }
        private void OnRowDragEnter( object? sender, DragEventArgs e )
        {
            // Entering a drag runs the same handling as a drop.
            OnRowDrop( sender, e );
        }
        private void OnRowDrop( object? sender, DragEventArgs e )
        {
        }

        private void OnRowDragLeave( object? sender, DragEventArgs e )
        {
        }

        #endregion

        #region UI methods

        private void UpdateDescriptionTooltip()
        {
            // The tooltip reads: name, a blank line, then the description plus a blank line, or
            // ResourceKeys.a() when the description is empty or whitespace, and then the theme
            // string.
            ControlExtensions2.SetTooltipText( TitleText, $"{Model.Config.Name}{Environment.NewLine}{Environment.NewLine}{( string.IsNullOrWhiteSpace( Model.Config.Description ) ? ResourceKeys.a() : Model.Config.Description + Environment.NewLine + Environment.NewLine )}{ControlExtensions2.FindThemeResourceString( ResourceKeys.fZ() )}" );
        }

        /// <summary>
        /// Passing false leaves every control field null, so UpdateView and ApplyColor need the
        /// default true. The star columns total 3.5, so in 610 px a 0.2* column is about 35 px, a *
        /// column about 174 px and the 0.7* title column about 122 px. That leaves room for the 150
        /// px lines and the 110 px title. Overlay lines share a cell with their base line and start
        /// at opacity 0.
        /// </summary>
        public void InitializeComponent( bool loadXaml = true )
        {
            if( !loadXaml )
            {
                return;
            }

            NameScope nameScope = new NameScope();

            PointerEntered += OnRowPointerEntered;
            PointerExited += OnRowPointerExited;
            Width = 612;

            RootBorder = new Border
            {
                Background = Brushes.Transparent,
                BorderBrush = Brushes.Transparent,
                BorderThickness = new Thickness( 2 )
            };
            Register( nameScope, ResourceKeys.fz(), RootBorder );
            if( FindStaticResource( ResourceKeys.o() ) is CornerRadius cornerRadius )
            {
                RootBorder.CornerRadius = cornerRadius;
            }
            Content = RootBorder;

            Grid rowGrid = new Grid
            {
                Margin = new Thickness( 0 ),
                HorizontalAlignment = HorizontalAlignment.Center,
                UseLayoutRounding = true,
                Width = 610,
                Height = 21,
                Background = Brushes.Transparent,
                ColumnDefinitions = new ColumnDefinitions( "0.2*,0.2*,*,0.7*,*,0.2*,0.2*" )
            };
            RootBorder.Child = rowGrid;

            // Colour swatch, also the drag handle
            SwatchRectangle = new Rectangle
            {
                Width = 20,
                Height = 17,
                ZIndex = 2,
                Cursor = new Cursor( StandardCursorType.SizeAll )
            };
            Register( nameScope, ResourceKeys.Fp(), SwatchRectangle );
            SwatchRectangle.PointerPressed += OnSwatchPointerPressed;
            SwatchRectangle.Fill = FindStaticResource( ResourceKeys.aN() ) as IBrush;
            ToolTip.SetTip( SwatchRectangle, FindStaticResource( ResourceKeys.Ge() ) );
            SwatchRectangle.OpacityMask = new ImageBrush( LoadBitmap( ResourceKeys.Fu() ) ) { Stretch = Stretch.Fill };
            AddCell( rowGrid, 0, SwatchRectangle );

            // Expand button
            ExpandButton = new Button { Width = 20, Height = 20 };
            ExpandButton.Classes.Add( ResourceKeys.CW() );
            Register( nameScope, ResourceKeys.GA(), ExpandButton );
            ExpandButton.Click += OnExpandClick;
            ToolTip.SetTip( ExpandButton, FindStaticResource( ResourceKeys.GF() ) );
            ExpandButton.OpacityMask = new ImageBrush( LoadBitmap( ResourceKeys.Gf() ) );
            AddCell( rowGrid, 1, ExpandButton );

            // Lines left of the title
            UpperLine = CreateLine( ResourceKeys.aO(), 3 );
            UpperLine.VerticalAlignment = VerticalAlignment.Center;
            Register( nameScope, ResourceKeys.Ga(), UpperLine );
            UpperOverlayLine = CreateLine( ResourceKeys.am(), 3 );
            UpperOverlayLine.VerticalAlignment = VerticalAlignment.Center;
            UpperOverlayLine.Opacity = 0;
            Register( nameScope, ResourceKeys.GB(), UpperOverlayLine );
            MiddleLine = CreateLine( ResourceKeys.aO(), 1 );
            MiddleLine.ZIndex = 10;
            Register( nameScope, ResourceKeys.Gb(), MiddleLine );

            Grid upperLines = new Grid();
            upperLines.Children.Add( UpperLine );
            upperLines.Children.Add( UpperOverlayLine );
            StackPanel upperPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            upperPanel.Children.Add( upperLines );
            upperPanel.Children.Add( MiddleLine );
            AddCell( rowGrid, 2, upperPanel );

            // Title
            TitleText = new TextBlock
            {
                Text = ResourceKeys.GG(),
                Width = 110,
                TextAlignment = TextAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FontWeight = FontWeight.Bold,
                Background = Brushes.Transparent
            };
            Register( nameScope, ResourceKeys.GC(), TitleText );
            TitleText.PointerReleased += OnTitlePointerReleased;
            ToolTip.SetTip( TitleText, FindStaticResource( ResourceKeys.fZ() ) );
            AddCell( rowGrid, 3, TitleText );

            // Lines right of the title
            LowerLine = CreateLine( ResourceKeys.aO(), 3 );
            LowerLine.VerticalAlignment = VerticalAlignment.Center;
            Register( nameScope, ResourceKeys.Gc(), LowerLine );
            LowerOverlayLine = CreateLine( ResourceKeys.am(), 3 );
            LowerOverlayLine.VerticalAlignment = VerticalAlignment.Center;
            LowerOverlayLine.Opacity = 0;
            Register( nameScope, ResourceKeys.GD(), LowerOverlayLine );
            BottomLine = CreateLine( ResourceKeys.aO(), 1 );
            BottomLine.ZIndex = 10;
            Register( nameScope, ResourceKeys.Gd(), BottomLine );

            Grid lowerLines = new Grid();
            lowerLines.Children.Add( LowerLine );
            lowerLines.Children.Add( LowerOverlayLine );
            StackPanel lowerPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            lowerPanel.Children.Add( lowerLines );
            lowerPanel.Children.Add( BottomLine );
            AddCell( rowGrid, 4, lowerPanel );

            // Active checkbox
            ActiveCheckBox = new CheckBox
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            Register( nameScope, ResourceKeys.FS(), ActiveCheckBox );
            ActiveCheckBox.Click += OnActiveClick;
            ToolTip.SetTip( ActiveCheckBox, FindStaticResource( ResourceKeys.Gg() ) );
            AddCell( rowGrid, 5, ActiveCheckBox );

            // Action button
            ActionButton = new Button { Width = 20, Height = 20, ZIndex = 2 };
            ActionButton.Classes.Add( ResourceKeys.CW() );
            Register( nameScope, ResourceKeys.Em(), ActionButton );
            ToolTip.SetTip( ActionButton, FindStaticResource( ResourceKeys.GH() ) );
            ActionButton.Click += OnActionClick;
            ActionButton.OpacityMask = new ImageBrush( LoadBitmap( ResourceKeys.FX() ) );
            AddCell( rowGrid, 6, ActionButton );

            NameScope.SetNameScope( this, nameScope );
            nameScope.Complete();
        }

        private static Grid AddCell( Grid rowGrid, int column, Control child )
        {
            // Each child gets its own cell Grid so that it keeps its own alignment within the
            // column.
            Grid cell = new Grid();
            Grid.SetColumn( cell, column );
            cell.Children.Add( child );
            rowGrid.Children.Add( cell );
            return cell;
        }

        private static Line CreateLine( string strokeKey, double thickness )
        {
            // If the resource is missing, the as-cast leaves Stroke null.
            return new Line
            {
                StartPoint = new Point( 0, 0 ),
                EndPoint = new Point( 150, 0 ),
                HorizontalAlignment = HorizontalAlignment.Center,
                Stroke = FindStaticResource( strokeKey ) as IBrush,
                StrokeThickness = thickness
            };
        }

        private static void Register( NameScope nameScope, string name, StyledElement element )
        {
            // Name and the scope entry use the same string, so both kinds of lookup find the
            // element.
            element.Name = name;
            nameScope.Register( name, element );
        }

        private static object? FindStaticResource( string key )
        {
            // This is null when no Application is running; callers tolerate that with is/as
            // checks.
            return Application.Current?.FindResource( key );
        }

        private static Bitmap LoadBitmap( string path )
        {
            // Relative asset paths are resolved against the base URI from ResourceKeys.GE().
            using( System.IO.Stream stream = AssetLoader.Open( new Uri( path, UriKind.RelativeOrAbsolute ), new Uri( ResourceKeys.GE() ) ) )
            {
                return new Bitmap( stream );
            }
        }

        #endregion

    }
}
