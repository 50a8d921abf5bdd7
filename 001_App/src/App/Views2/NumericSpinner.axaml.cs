/*
 * Keeps an optional number for a text box with arrow buttons, where every change goes through
 * SetValue to be clamped, rounded unless decimals are allowed, written back to the box and
 * announced with a bubbling ValueChanged event. Typed text reaches SetValue through the
 * TextChanged handler, and the updatingText flag stops the box's own rewrites from coming back in
 * as new input. A quick press and release moves the value by one step. A longer hold starts a
 * background loop that polls the mouse every 25 ms and sets the value from how far the pointer has
 * moved since the press.
 */
namespace App.Views2
{
    using System;
    using System.Globalization;
    using System.Threading;
    using System.Threading.Tasks;
    using A;
    using App.Model;
    using App.Views;
    using Avalonia.Controls;
    using Avalonia.Controls.Shapes;
    using Avalonia.Input;
    using Avalonia.Interactivity;
    using Avalonia.Threading;
    using CyviTra;

    public partial class NumericSpinner : UserControl
    {
        /// <summary>
        /// A press released sooner than this counts as a click, and the drag loop changes nothing
        /// until this much time has passed since the press.
        /// </summary>
        public const int ClickThresholdMs = 300;
        
        /// <summary>
        /// The event bubbles, so ancestors can handle it too; handlers read the new value through
        /// GetValue.
        /// </summary>
        public static readonly RoutedEvent<RoutedEventArgs> ValueChangedEvent =
            RoutedEvent.Register<NumericSpinner, RoutedEventArgs>(
                "ValueChanged", RoutingStrategies.Bubble);
        
        private bool upperButtonsVisible = true;
        private double minimum = -1.7976931348623157e+308;
        private double maximum = 1.7976931348623157e+308;
        private bool lowerButtonsVisible;
        private double? initialValue;
        private bool allowDecimals;
        private double? currentValue;
        /// <summary>
        /// The rectangle under the latest press, which a running drag loop checks to know it still
        /// owns the gesture.
        /// </summary>
        private Rectangle? pressedRectangle;
        /// <summary>
        /// While true, TextChanged is ignored, so SetText's own writes are not parsed back into
        /// SetValue.
        /// </summary>
        private bool updatingText;
        /// <summary>
        /// Held as a decimal, so step arithmetic avoids binary drift, e.g. 0.1 + 0.2 gives exactly
        /// 0.3.
        /// </summary>
        private decimal step = decimal.One;
        private int pixelsPerStep = 5;
        private bool allowEmpty = true;
        private DateTime pressTime = DateTime.UnixEpoch;

        public NumericSpinner()
        {
            this.InitializeComponent();
            // No setter can have run yet, so initialValue is still null here and the value starts
            // empty.
            this.currentValue = this.initialValue;
            this.SetLowerButtonsVisible(false);
            this.SetUpperButtonsVisible(true);
        }

        public void AddValueChanged(EventHandler<RoutedEventArgs> handler)
        {
            this.AddHandler(NumericSpinner.ValueChangedEvent, handler);
        }

        public void RemoveValueChanged(EventHandler<RoutedEventArgs> handler)
        {
            this.RemoveHandler(NumericSpinner.ValueChangedEvent, handler);
        }

        public bool GetUpperButtonsVisible()
        {
            return this.upperButtonsVisible;
        }

        /// <summary>
        /// Toggles the up and down arrows, which drive the vertical drag.
        /// </summary>
        public void SetUpperButtonsVisible(bool value)
        {
            this.upperButtonsVisible = value;
            this.lowerDecreaseButton.IsVisible = value;
            this.increaseButton.IsVisible = value;
        }

        public bool GetLowerButtonsVisible()
        {
            return this.lowerButtonsVisible;
        }

        /// <summary>
        /// Toggles the left and right arrows, which drive the horizontal drag.
        /// </summary>
        public void SetLowerButtonsVisible(bool value)
        {
            this.lowerButtonsVisible = value;
            this.lowerIncreaseButton.IsVisible = value;
            this.decreaseButton.IsVisible = value;
        }

        public bool GetAllowDecimals()
        {
            return this.allowDecimals;
        }

        public void SetAllowDecimals(bool value)
        {
            this.allowDecimals = value;
        }

        public bool GetAllowEmpty()
        {
            return this.allowEmpty;
        }

        public void SetAllowEmpty(bool value)
        {
            this.allowEmpty = value;
        }

        public double GetMinimum()
        {
            return this.minimum;
        }

        /// <summary>
        /// Bounds are only applied by the next SetValue; the current value is not clamped again
        /// here.
        /// </summary>
        public void SetMinimum(double value)
        {
            this.minimum = value;
        }

        public double GetMaximum()
        {
            return this.maximum;
        }

        public void SetMaximum(double value)
        {
            this.maximum = value;
        }

        public double? GetInitialValue()
        {
            return this.initialValue;
        }

        public void SetInitialValue(double? value)
        {
            this.initialValue = value;
        }

        public decimal GetStep()
        {
            return this.step;
        }

        public void SetStep(decimal value)
        {
            this.step = value;
        }

        public int GetPixelsPerStep()
        {
            return this.pixelsPerStep;
        }

        public void SetPixelsPerStep(int value)
        {
            this.pixelsPerStep = value;
        }

        private void valueBox_OnTextChanged(object? sender, TextChangedEventArgs e)
        {
            // Skips the box's own rewrites and any edits made before the main window has loaded.
            if (this.updatingText || !MainWindow.Instance.IsLoaded)
            {
                return;
            }

            string strText = this.valueBox.Text;
            // Clearing the box leaves currentValue unchanged and raises no event.
            if (string.IsNullOrEmpty(strText))
            {
                return;
            }

            string decSep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            // With a trailing separator, the text is left as typed and no value is set unless the
            // result of NameNormalizer.a still contains the separator.
            if (this.GetAllowDecimals() && strText.EndsWith(decSep))
            {
                string? text = NameNormalizer.a(strText, decSep);
                if (text?.Contains(decSep) != true)
                {
                    return;
                }
            }

            // Parsing "1.0" would write back "1", so text holding a separator and ending in zero
            // is left alone.
            if (strText.Contains(decSep) && strText.EndsWith("0"))
            {
                return;
            }

            string strNumber = NameNormalizer.a(strText);
            // An empty value is set only when allowEmpty is on; otherwise the text goes on to
            // parse, fails, and the previous value is written back.
            if (string.IsNullOrWhiteSpace(strNumber) && this.allowEmpty)
            {
                this.SetValue(null);
                return;
            }

            if (double.TryParse(strNumber, out double d))
            {
                this.SetValue(d);
            }
            else
            {
                this.SetText(this.currentValue);
            }
        }

        private void increaseButton_OnPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // The press only starts the timer and the drag loop; a quick click is stepped later by
            // the release handler.
            this.pressTime = DateTime.Now;
            this.pressedRectangle = sender as Rectangle;
            this.StartRepeat(true);
        }

        private void increaseButton_OnPointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            // After a hold of 300 ms or more, the drag loop has already set the value, so the
            // release adds nothing.
            if (DateTime.Now.Subtract(this.pressTime).TotalMilliseconds < NumericSpinner.ClickThresholdMs)
            {
                // An empty value steps from 0, e.g. step 1 gives 1; a double beyond decimal's
                // range makes the cast throw OverflowException.
                this.SetValue((double)((decimal)this.GetValueOr(0) + this.step));
            }
        }

        private void lowerDecreaseButton_OnPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            this.pressTime = DateTime.Now;
            this.pressedRectangle = sender as Rectangle;
            this.StartRepeat(true);
        }

        private void lowerDecreaseButton_OnPointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            if (DateTime.Now.Subtract(this.pressTime).TotalMilliseconds < NumericSpinner.ClickThresholdMs)
            {
                this.SetValue((double)((decimal)this.GetValueOr(0) - this.step));
            }
        }

        private void decreaseButton_OnPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            this.pressTime = DateTime.Now;
            this.pressedRectangle = sender as Rectangle;
            // False selects horizontal movement in StartRepeat.
            this.StartRepeat(false);
        }

        private void decreaseButton_OnPointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            if (DateTime.Now.Subtract(this.pressTime).TotalMilliseconds < NumericSpinner.ClickThresholdMs)
            {
                this.SetValue((double)((decimal)this.GetValueOr(0) + this.step));
            }
        }

        private void lowerIncreaseButton_OnPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            this.pressTime = DateTime.Now;
            this.pressedRectangle = sender as Rectangle;
            this.StartRepeat(false);
        }

        private void lowerIncreaseButton_OnPointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            if (DateTime.Now.Subtract(this.pressTime).TotalMilliseconds < NumericSpinner.ClickThresholdMs)
            {
                this.SetValue((double)((decimal)this.GetValueOr(0) - this.step));
            }
        }

        private void StartRepeat(bool valuesPositive)
        {
            bool isRunning = true;
            // The start value and mouse position are fixed at press time, so each tick sets an
            // absolute offset from them rather than adding to the last tick.
            double startValue = this.GetValue().GetValueOrDefault();
            Rectangle? rectangle = this.pressedRectangle;
            MouseCoordinates startPosition = MouseInput.PlatformScreenBounds();

            // Each tick waits on Dispatcher.UIThread.Invoke, so the control is only touched on the
            // UI thread.
            Task.Factory.StartNew(() =>
            {
                while (isRunning)
                {
                    Thread.Sleep(25);
                    if (MainWindow.IsShuttingDown)
                    {
                        return;
                    }

                    Dispatcher.UIThread.Invoke(() =>
                    {
                        // Stops once the left button is up or another press has replaced
                        // pressedRectangle.
                        if (!MouseHookMonitor.LeftPressed || rectangle != this.pressedRectangle)
                        {
                            isRunning = false;
                            return;
                        }

                        if (DateTime.Now.Subtract(this.pressTime).TotalMilliseconds >= NumericSpinner.ClickThresholdMs)
                        {
                            // Up or right counts as positive: start Y 400, now Y 388 gives 12, and
                            // start X 100, now X 110 gives 10.
                            int moveResult = valuesPositive ? (startPosition.Y - MouseInput.PlatformScreenBounds().Y) : ((startPosition.X - MouseInput.PlatformScreenBounds().X) * -1);
                            // Integer division makes the value move in whole steps: 12 / 5 is 2,
                            // so with step 1 the value is the start plus 2; a pixelsPerStep of 0
                            // throws DivideByZeroException. SetValue runs, and the event fires, on
                            // every tick even when the value is unchanged.
                            this.SetValue((double)((decimal)startValue + ((decimal)(moveResult / this.pixelsPerStep) * this.step)));
                        }
                    });
                }
            });
        }

        private void SetText(double? value)
        {
            this.updatingText = true;
            // The caret position is kept, so typing in the middle of the box does not send it to
            // the start.
            int selectionStart = this.valueBox.SelectionStart;
            this.valueBox.Text = value.HasValue ? value.GetValueOrDefault().ToString() : null;
            this.valueBox.SelectionStart = selectionStart;
            // The flag clears 15 ms later, so TextChanged events raised by this write are ignored.
            ControlExtensions2.RunAfterDelay(15, this.EndTextUpdate);
        }

        public void SetValue(double? value)
        {
            if (value.HasValue)
            {
                // Clamps first, e.g. with range 0 to 127, 130.6 becomes 127.
                value = new double?(Math.Min(this.maximum, Math.Max(this.minimum, value.Value)));
                if (!this.GetAllowDecimals())
                {
                    // Math.Round's default rounds halves to even: 2.5 becomes 2 and 3.5 becomes 4.
                    value = new double?(Math.Round(value.Value));
                }
            }

            this.currentValue = value;
            this.SetText(value);
            // Raised on every call, even when the value did not change; null is accepted here
            // whatever allowEmpty says.
            this.RaiseValueChanged();
        }

        public double? GetValue()
        {
            return this.currentValue;
        }

        /// <summary>
        /// Used by the click handlers so that an empty value steps from the given fallback.
        /// </summary>
        public double GetValueOr(int ifNull)
        {
            if (this.currentValue.HasValue)
            {
                return this.currentValue.Value;
            }

            return ifNull;
        }

        private void RaiseValueChanged()
        {
            RoutedEventArgs routedEvent =
                new RoutedEventArgs(ValueChangedEvent, this);
            this.RaiseEvent(routedEvent);
        }

        private void EndTextUpdate()
        {
            this.updatingText = false;
        }
    }
}
