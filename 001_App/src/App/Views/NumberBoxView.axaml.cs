/*
 * Builds one labelled numeric spinner for a number parameter. The static factory creates the view
 * and copies the parameter's decimal setting, limits, step and start value into the spinner. It
 * then wires the spinner's change event to a string callback. The label and the spinner share one
 * grid, so the factory places them on opposite sides.
 */
using CyviTra.Scripting.ScriptParameters.Parameters;

using wa;

using Avalonia.Controls;

namespace App.Views
{
    public partial class NumberBoxView : UserControl
    {
        public NumberBoxView() => InitializeComponent();

        /// <summary>
        /// Creates a new instance of the visual number box element that can be placed in a UI.
        /// </summary>
        /// <param name="parameter">The parameter this number box corresponds to.</param>
        /// <param name="valueOverride">An override value to display in the box, instead of the default value of this parameter. This value will be parsed with tryParse, and will fall back to 0 if it fails.</param>
        /// <param name="valueChangeCallback">A callback that is triggered on value change.</param>
        /// <param name="horizontalAlignment">This value visually aligns the box to the left, right, or center of its given space.</param>
        public static NumberBoxView Create(NumberBoxParameter parameter, string? valueOverride, Action<string> valueChangeCallback, Avalonia.Layout.HorizontalAlignment horizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right)
        {
            // A non-null override replaces the default even when it does not parse, and in that
            // case the box starts at 0.
            string startValue = valueOverride ?? parameter.DefaultValue;

            NumberBoxView numberBoxView = new NumberBoxView();
            numberBoxView.Label.Text = ResourceKeys.CX() + parameter.Name;
            // The width is a fraction of the grid's width: a grid 200 wide with NumberBoxWidth 0.3
            // gives a box 60 wide.
            numberBoxView.ValueBox.Width = numberBoxView.RootGrid.Width * parameter.NumberBoxWidth;
            numberBoxView.ValueBox.SetAllowDecimals(parameter.AllowDecimals);
            numberBoxView.ValueBox.SetMinimum(parameter.MinValue);
            numberBoxView.ValueBox.SetMaximum(parameter.MaxValue);
            numberBoxView.ValueBox.SetStep((decimal)parameter.Increment);
            // The handler is attached on the next line, so setting the start value here cannot
            // call valueChangeCallback.
            numberBoxView.ValueBox.SetValue(double.TryParse(startValue, out var defaultValue) ? defaultValue : 0);
            // The callback reads the spinner's current value when it fires and ignores the event
            // arguments, so it always gets the value as a string.
            numberBoxView.ValueBox.AddValueChanged((_, _) => valueChangeCallback(numberBoxView.ValueBox.GetValue().ToString()));

            numberBoxView.Label.HorizontalAlignment = horizontalAlignment;
            // Only Right sends the box to the left; Left, Center or Stretch send it to the right.
            numberBoxView.ValueBox.HorizontalAlignment = horizontalAlignment == Avalonia.Layout.HorizontalAlignment.Right ? Avalonia.Layout.HorizontalAlignment.Left : Avalonia.Layout.HorizontalAlignment.Right;
            return numberBoxView;
        }
    }
}
