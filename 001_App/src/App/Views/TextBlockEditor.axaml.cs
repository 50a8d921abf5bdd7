/*
 * Builds a label-only view for a text parameter. The factory sets the label to the parameter's
 * name, prefixed by ResourceKeys.CX(), and aligns it. The view holds no value and never calls
 * valueChangeCallback.
 */
using CyviTra.Scripting.ScriptParameters.Parameters;

using wa;

using Avalonia.Controls;

namespace App.Views
{
    public partial class TextBlockEditor : UserControl
    {
        public TextBlockEditor() => InitializeComponent();

        /// <summary>
        /// Creates a new instance of the visual text block element that can be placed in a UI.
        /// </summary>
        /// <param name="parameter">The parameter this text block corresponds to.</param>
        /// <param name="valueOverride">Unused. Only exposed for method signature uniformity.</param>
        /// <param name="valueChangeCallback">Unused. Only exposed for method signature uniformity.</param>
        /// <param name="horizontalAlignment">This value visually aligns the text block to the left, right, or center of its given space.</param>
        public static TextBlockEditor Create(TextBlockParameter parameter, string? valueOverride, Action<string> valueChangeCallback, Avalonia.Layout.HorizontalAlignment horizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right)
        {
            // The nested initializer sets Text on the Label that InitializeComponent created,
            // rather than replacing that control.
            TextBlockEditor textBlockView = new TextBlockEditor { Label = { Text = ResourceKeys.CX() + parameter.Name } };

            // The default of Right matches the XAML, so only other values change the label's
            // placement.
            textBlockView.Label.HorizontalAlignment = horizontalAlignment;

            return textBlockView;
        }
    }
}
