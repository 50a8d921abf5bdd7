/*
 * Edits a velocity curve held in the CurveModifier's settings. Each curve key is drawn on
 * PlotCanvas as a bar that grows from the bottom, with a same-sized shadow bar above it whose
 * opacity SetHighlightLevel drives. A left press starts a drag, and each pointer move then writes
 * the value under the pointer into both the bar and the settings. A right press anchors pos1,
 * right-drag moves pos2 and the wheel bends the curve between them; on release the two-segment
 * Bezier is sampled into every bar it spans and ClearCurvePath resets the overlay.
 * XToIndex/YToValue and IndexToX/IndexToY convert between canvas pixels and curve keys and values.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using App.Views;
using c;
using CyviTra.Modifiers.Modifiers;
using Views;
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Views2
{
    public partial class CurveEditorView: UserControl
    {
        /// <summary>
        /// Every edit made here is written straight into this object's Settings: curve values,
        /// device and channel.
        /// </summary>
        CurveModifier zoneData;
        /// <summary>
        /// Number of curve keys, refreshed by RebuildBars; every pixel conversion divides by it.
        /// </summary>
        public int PointCount;

        /// <summary>
        /// Right-drag anchor (pos1) and current end (pos2) in canvas pixels, clamped to the canvas;
        /// null when no curve is being drawn, which the wheel, release and path methods check
        /// first.
        /// </summary>
        Point? pos1;
        Point? pos2;
        /// <summary>
        /// Vertical pixel offset added to the curve's centre; positive moves it down the canvas,
        /// toward lower values.
        /// </summary>
        public double CurveBend = 0.0;
        /// <summary>
        /// Left end, first control point, centre, second control point and right end of the two
        /// quadratic segments, set by UpdateCurvePath and read again on release.
        /// </summary>
        Point curvePos1 = new(0, 0);
        Point curvePosCenter = new(0, 0);
        Point curvePos2 = new(0, 0);
        Point curvePos3 = new(0, 0);
        Point curvePos4 = new(0, 0);

        /// <summary>
        /// Bars and shadows are keyed by the same indices as Settings.Curve.
        /// </summary>
        Dictionary<int, Rectangle> curveRectangles = new Dictionary<int, Rectangle>();
        Dictionary<int, Rectangle> curveShadowRectangles = new Dictionary<int, Rectangle>();
        /// <summary>
        /// Opacity from the previous SetHighlightLevel call, used to work out how far bars above
        /// the level fade.
        /// </summary>
        double previousShadow = 1.00;

        public CurveEditorView() : base()
        {
            // Design-time instance only; it builds default settings so the designer has a model to
            // show.
            if (!Design.IsDesignMode)
                throw new InvalidOperationException("This constructor is only meant for the designer.");

            zoneData = new CurveModifier(new VelocityCurveModifierSettings());
            InitializeComponent();
        }

        public CurveEditorView(CurveModifier data)
        {
            zoneData = data;
            InitializeComponent();
            ApplySettings();

            // Moves, releases and the wheel come from the whole ScriptBrowserView rather than this
            // control, so a drag or curve keeps tracking and still applies after the pointer
            // leaves the plot. Tunnel routing lets the wheel be caught before inner controls
            // scroll.
            ScriptBrowserView.Instance.PointerReleased += curveLayerPointerReleased;
            ScriptBrowserView.Instance.PointerMoved += PointerUpdate;
            ScriptBrowserView.Instance.AddHandler(InputElement.PointerWheelChangedEvent, MouseWheelChanged, RoutingStrategies.Tunnel);
        }

        public void ApplySettings()
        {
            // A null device name is shown as the selector's label, and updateInputDevice maps the
            // label back to null, so the value round-trips.
            DeviceSelector.SelectedDevice = zoneData.Settings.InputMIDIDeviceName != null ? zoneData.Settings.InputMIDIDeviceName : DeviceSelector.Label;
            ChannelPicker.SetSelectedChannel(zoneData.Settings.InputChannel);

            RebuildBars();
        }

        public void RebuildBars()
        {
            // Clearing the canvas also removes CurvePath, which is why it is added back after the
            // bars.
            PlotCanvas.Children.Clear();
            curveRectangles.Clear();
            curveShadowRectangles.Clear();

            PointCount = zoneData.Settings.Curve.Count;
            // Each bar fills 80% of its slot: 127 keys on a 254-pixel canvas give 2-pixel slots
            // and 1.6-pixel bars.
            double rectWidth = PlotCanvas.Width / PointCount * 0.8;

            foreach (int point in zoneData.Settings.Curve.Keys)
            {
                int value = zoneData.Settings.Curve[point];

                Rectangle rect = new Rectangle();
                rect.Width = rectWidth;
                rect.Fill = (IBrush)ControlExtensions2.GetBrushResource("Gray30");
                PlotCanvas.Children.Add(rect);
                // Shadows sit above bars (11 over 10) and start fully transparent.
                rect.ZIndex = 10;

                Canvas.SetLeft(rect, IndexToX(point));
                curveRectangles.Add(point, rect);

                // shadow
                Rectangle shadowRect = new Rectangle();
                shadowRect.Width = rectWidth;
                shadowRect.Fill = (IBrush)ControlExtensions2.GetBrushResource("Shadow");
                shadowRect.Opacity = 0;
                PlotCanvas.Children.Add(shadowRect);
                shadowRect.ZIndex = 11;

                Canvas.SetLeft(shadowRect, IndexToX(point));
                curveShadowRectangles.Add(point, shadowRect);

                // value
                SetBarValue(point, value);
            }

            PlotCanvas.Children.Add(CurvePath);

            ClearCurvePath();
        }

        #region Events

        void resetCurve(object s, RoutedEventArgs e)
        {
            // A full rebuild, because the default curve may have a different number of keys.
            zoneData.Settings.Curve = CurveModifier.getDefaultCurve();
            RebuildBars();
        }

        void PointerUpdate(object s, PointerEventArgs e)
        {
            Avalonia.Input.PointerPoint ppt = e.GetCurrentPoint(PlotCanvas);
            // Leaving the grid with the left button up ends a bar drag.
            if (!RootGrid.Bounds.Contains(ppt.Position))
            {
                if (!ppt.Properties.IsLeftButtonPressed)
                {
                    IsDragging = false;
                }
            }

            // Right-drag takes priority over a left drag, and only extends a curve whose anchor
            // was set by a right press.
            if (ppt.Properties.IsRightButtonPressed)
            {
                if (pos1 != null)
                {
                    pos2 = ClampPointerPosition(e);
                    UpdateCurvePath();
                }
            }
            else if (ppt.Properties.IsLeftButtonPressed && IsDragging)
            {
                // Example: 127 keys on a 254 by 254 canvas, with the pointer at (100, 54), sets
                // key 50 to 100.
                int pointX = XToIndex(ppt.Position.X);
                int value = YToValue(ppt.Position.Y);
                zoneData.setCurveValue(pointX, value);
                SetBarValue(pointX, value);
            }
        }

        void MouseWheelChanged(object sender, PointerWheelEventArgs e)
        {
            if (pos1 == null || pos2 == null)
                return;

            // Marked handled so the surrounding view does not scroll while a curve is bent.
            e.Handled = true;
            // The bend is clamped so the centre stays on the canvas: on a 200-pixel canvas with
            // the unbent midpoint at y 150, it ranges from -150 to 50. A positive Delta.Y lowers
            // the bend and raises the centre.
            double minY = MidpointOf(pos1.Value, pos2.Value, 0.0).Y;
            double tempOffset = CurveBend - e.Delta.Y;
            tempOffset = Math.Max(minY * -1.0, tempOffset);
            tempOffset = Math.Min(PlotCanvas.Height - minY, tempOffset);
            CurveBend = tempOffset;
            UpdateCurvePath();
        }

        void curveLayerPointerMoved(object s, PointerEventArgs e)
        {
        }

        void curveLayerPointerExited(object s, PointerEventArgs e)
        {
            // The curve is kept during a right-drag so the pointer may leave and come back.
            if (!e.GetCurrentPoint(PlotCanvas).Properties.IsRightButtonPressed)
            {
                ClearCurvePath();
            }
        }

        public bool IsDragging = false;
        void curveLayerPointerPressed(object s, PointerPressedEventArgs e)
        {
            // A left press starts a bar drag; any other button clears the old curve and anchors a
            // new one.
            if (e.GetCurrentPoint(PlotCanvas).Properties.IsLeftButtonPressed)
            {
                IsDragging = true;
                return;
            }

            ClearCurvePath();
            pos1 = ClampPointerPosition(e);
            UpdateCurvePath();
        }

        void curveLayerPointerReleased(object sender, PointerReleasedEventArgs e)
        {
            // Any release ends a bar drag.
            IsDragging = false;

            // pos2 is set only by a right-drag move, so a right click without movement applies
            // nothing.
            if (pos1 == null || pos2 == null)
                return;

            // update sliders
            int pos1X = XToIndex(curvePos1.X);
            int pos2X = XToIndex(curvePos4.X);
            int startX = Math.Min(pos1X, pos2X);
            int endX = Math.Max(pos1X, pos2X);
            int centerX = XToIndex(curvePosCenter.X);
            // Each half maps its key range linearly onto its Bezier parameter s, from 0 to 1.
            // Every control point lies at the horizontal midpoint of its segment, so the curve's x
            // is linear in s and sampling by key follows the drawn curve.
            // When the anchor and the centre share a key slot the left half is that one key, taken
            // at s = 0 (not 0/0).
            for (int i = startX; i <= centerX; i++)
            {
                double s = ((double)i - (double)startX) / (double)Math.Max(1, centerX - startX);

                int tempV = YToValue(QuadraticBezierY(curvePos1, curvePos2, curvePosCenter, s));

                SetBarValue(i, tempV);
                zoneData.setCurveValue(i, tempV);
            }
            // Starts after centerX, so the shared centre key is written only once, by the left
            // half.
            for (int i = centerX + 1; i <= endX; i++)
            {
                double s = ((double)i - (double)centerX) / (double)(endX - centerX);

                int tempV = YToValue(QuadraticBezierY(curvePosCenter, curvePos3, curvePos4, s));

                SetBarValue(i, tempV);
                zoneData.setCurveValue(i, tempV);
            }

            ClearCurvePath();
        }

        /// <summary>
        /// The label stands for no specific device and is stored as null.
        /// </summary>
        void updateInputDevice(object sender, RoutedEventArgs e)
        {
            // Device selected
            zoneData.Settings.InputMIDIDeviceName = DeviceSelector.MatchesLabel() ? null : DeviceSelector.SelectedDevice;
        }

        /// <summary>
        /// Stores the selector's zero-based channel, or -1 when its "Any channel" entry is chosen.
        /// </summary>
        void updateInputChannel(object sender, RoutedEventArgs e)
        {
            zoneData.Settings.InputChannel = ChannelPicker.GetSelectedChannel();
        }
        #endregion

        #region Methods
        public void SetBarValue(int point, int value)
        {
            // Indices that have no bar are ignored.
            if (!curveRectangles.ContainsKey(point))
                return;

            // Heights scale by key count: with 127 keys on a 254-pixel canvas, value 64 gives a
            // 128-pixel bar anchored to the bottom edge.
            double rectHeight = IndexToY(value);

            Rectangle rectangle = curveRectangles[point];
            rectangle.Height = rectHeight;
            Canvas.SetTop(rectangle, PlotCanvas.Height - rectHeight);
            ControlExtensions2.SetTooltipText(rectangle, point.ToString() + ": " + value.ToString());

            Rectangle shadowRect = curveShadowRectangles[point];
            shadowRect.Height = rectHeight;
            Canvas.SetTop(shadowRect, PlotCanvas.Height - rectHeight);

            // Recolouring replaces the gray fill set in RebuildBars.
            ColorBar(rectangle);
        }

        public void ColorAllBars()
        {
            foreach (Rectangle rectangle in curveRectangles.Values)
            {
                ColorBar(rectangle);
            }
        }

        public void ColorBar(Rectangle rectangle)
        {
            Rectangle r = rectangle;

            Color curveColor = zoneData.Settings.AccentColor.HasValue
                ? zoneData.Settings.AccentColor.Value
                : ControlExtensions2.GetColorResource("UIDefaultValue");

            // Brightness factor runs from 0.5 for an empty bar to 1.0 for a full one; a
            // half-height bar gets 0.75 of the accent colour.
            double s = r.Height * 0.5 / PlotCanvas.Height + 0.5;
            Avalonia.Media.Color strokeColor = Color.FromArgb(0xff,
                (byte)(curveColor.R * s),
                (byte)(curveColor.G * s),
                (byte)(curveColor.B * s)
            );

            r.Stroke = new SolidColorBrush(strokeColor);
            r.Fill = new SolidColorBrush(strokeColor);
        }

        public void SetHighlightLevel(int v1, double opacity)
        {
            // Only falling opacity fades bars above v1. For example, going from 1.0 to 0.6, each
            // visible bar above v1 loses 0.4, and the first already transparent one stops the
            // loop. Bars up to v1 take the new opacity directly. The shadow keys must run from 1
            // to PointCount.
            double diff = Math.Max(0.0, previousShadow - opacity);

            for (int i = 1; i <= PointCount; ++i)
            {
                if(i <= v1)
                {
                    curveShadowRectangles[i].Opacity = opacity;
                    continue;
                }

                if (curveShadowRectangles[i].Opacity <= 0.0)
                    break;

                curveShadowRectangles[i].Opacity -= diff;
            }

            previousShadow = opacity;
        }

        public void UpdateCurvePath()
        {
            if (pos1 == null || pos2 == null)
                return;

            // Endpoints are ordered by x, so the path and the release sampling always run left to
            // right.
            curvePos1 = pos1.Value.X <= pos2.Value.X ? pos1.Value : pos2.Value;
            curvePos4 = pos1.Value.X > pos2.Value.X ? pos1.Value : pos2.Value;

            // The centre gets the full bend and each inner control point half of it; MidpointOf
            // clamps every Y to the canvas.
            curvePosCenter = MidpointOf(curvePos1, curvePos4, CurveBend);
            curvePos2 = MidpointOf(curvePos1, curvePosCenter, CurveBend / 2.0);
            curvePos3 = MidpointOf(curvePosCenter, curvePos4, CurveBend / 2.0);

            PathGeometry g = new PathGeometry();
            PathFigure figure = new PathFigure();
            figure.StartPoint = curvePos1;
            figure.Segments.Add(new QuadraticBezierSegment()
            {
                Point1 = curvePos2,
                Point2 = curvePosCenter
            });
            figure.Segments.Add(new QuadraticBezierSegment()
            {
                Point1 = curvePos3,
                Point2 = curvePos4
            });
            g.Figures.Add(figure);
            CurvePath.Data = g;
            CurvePath.IsVisible = true;
        }

        public void ClearCurvePath()
        {
            // Resets all curve state, so the next right press starts from an unbent curve.
            CurvePath.IsVisible = false;
            pos1 = null;
            pos2 = null;
            CurveBend = 0.0;
            curvePos1 = new Point(0, 0);
            curvePosCenter = new Point(0, 0);
            curvePos2 = new Point(0, 0);
            curvePos3 = new Point(0, 0);
            curvePos4 = new Point(0, 0);
            CurvePath.Data = null;
        }

        public int XToIndex(double x)
        {
            // Maps a pixel to the 1-based slot that contains it: with 127 keys on 254 pixels, x
            // 100 gives 50 and x 0 clamps to 1.
            return (int)Math.Min(127, Math.Max(1, Math.Ceiling(PointCount / PlotCanvas.Width * x)));
        }

        public int YToValue(double y)
        {
            // Inverts the y axis so the bottom edge means low values: with 127 keys on a 254-pixel
            // canvas, y 0 gives 127 and y 254 clamps to 1.
            return (int)Math.Min(127, Math.Max(1, Math.Round(PointCount / PlotCanvas.Height * (PlotCanvas.Height - y))));
        }

        public double IndexToX(int x)
        {
            // Left edge of a slot; key 1 sits at x 0.
            return PlotCanvas.Width / PointCount * (x - 1);
        }

        public double IndexToY(int v)
        {
            return Math.Max(0.0, Math.Min(PlotCanvas.Height, PlotCanvas.Height / PointCount * v));
        }

        public double QuadraticBezierY(Point a, Point b, Point c, double t)
        {
            // Quadratic Bezier applied to Y only; t 0 returns a.Y and t 1 returns c.Y.
            return (1.0 - t) * (1.0 - t) * a.Y + 2.0 * (1.0 - t) * t * b.Y + t * t * c.Y;
        }

        public Point MidpointOf(Point a, Point b, double offset = 0.0)
        {
            // Only Y is offset and clamped; X stays the exact midpoint, which keeps the curve's x
            // linear in its parameter.
            return new Point(
                a.X + (b.X - a.X) / 2.0,
                Math.Max(0.0, Math.Min(PlotCanvas.Height, a.Y + (b.Y - a.Y) / 2.0 + offset))
            );
        }

        public Point ClampPointerPosition(Avalonia.Input.PointerEventArgs e)
        {
            Avalonia.Input.PointerPoint ppt = e.GetCurrentPoint(PlotCanvas);
            // Clamped so curve endpoints stay on the canvas even when the pointer leaves it.
            return new Point(
                Math.Max(0.0, Math.Min(PlotCanvas.Width, ppt.Position.X)),
                Math.Max(0.0, Math.Min(PlotCanvas.Height, ppt.Position.Y))
            );
        }
        #endregion
    }
}
