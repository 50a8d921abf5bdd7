/*
 * Drives a colour tile whose look is defined in the paired markup. Setting a colour rebuilds the
 * background gradient, the hidden flag shows or hides a highlight rectangle, and the overlay's
 * opacity is set directly. A pointer release on the tile raises OverlayClicked, which bubbles with
 * this control as its source.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using App.Views;
using wa;
using Point = Avalonia.Point;

namespace App.Views2
{
    public partial class ColorPicker : UserControl
    {
        public void AddOverlayClickedHandler(EventHandler<RoutedEventArgs> value)
        {
            AddHandler(OverlayClickedEvent, value);
        }

        public void RemoveOverlayClickedHandler(EventHandler<RoutedEventArgs> value)
        {
            RemoveHandler(OverlayClickedEvent, value);
        }

        public static readonly RoutedEvent<RoutedEventArgs> OverlayClickedEvent =
            RoutedEvent.Register<ColorPicker, RoutedEventArgs>("OverlayClicked", RoutingStrategies.Bubble);

        public ColorPicker()
        {
            this.InitializeComponent();
        }
        
        public Color? GetSelectedColor()
        {
            return _selectedColor;
        }

        public void SetSelectedColor(Color? value)
        {
            // A null colour is replaced by the ResourceKeys.X() colour before it is stored, so
            // value.Value below reads that replacement.
            if (!value.HasValue)
            {
                value = ControlExtensions2.GetColorResource(ResourceKeys.X());
            }
            _selectedColor = value;
            init_textBlockSlashBackground(value.Value);
        }
        
        public string GetTitle()
        {
            return TitleBlock.Text;
        }

        public void SetTitle(string value)
        {
            TitleBlock.Text = value;
        }
        
        public bool GetIsHidden()
        {
            return _isHidden;
        }

        public void SetIsHidden(bool value)
        {
            // Hidden means zero opacity. The field starts true to match the rectangle's opacity of
            // 0 in markup.
            HoverRectangle.Opacity = !value ? 1 : 0;
            _isHidden = value;
        }

        private bool _isHidden = true;

        private Color? _selectedColor;

        /// <summary>
        /// The topmost full-tile grid handles this. Its transparent background still takes hit
        /// tests, so a release anywhere on the tile lands here.
        /// </summary>
        private void OnOverlayPointerReleased(object sender, PointerReleasedEventArgs e)
        {
            var e2 = new RoutedEventArgs(OverlayClickedEvent, this);
            RaiseEvent(e2);
        }

        public void SetOverlayOpacity(double opacity)
        {
            OverlayGrid.Opacity = opacity;
        }

        private void init_textBlockSlashBackground(Color color)
        {
            LinearGradientBrush brush = new LinearGradientBrush();
            // The stops run left to right at mid height. On a 100-pixel tile, pixels 0 to 40 are
            // the flat ResourceKeys.X() colour, and pixels 40 to 100 fade into the chosen colour.
            brush.StartPoint = new RelativePoint(new Point(0, 0.5), RelativeUnit.Relative);
            brush.EndPoint = new RelativePoint(new Point(1, 0.5), RelativeUnit.Relative);
            brush.GradientStops.Add(new GradientStop(ControlExtensions2.GetColorResource(ResourceKeys.X()), 0.4));
            brush.GradientStops.Add(new GradientStop(color, 1));
            GradientRectangle.Fill = brush;
        }
    }
}
