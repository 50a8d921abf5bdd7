/*
 * Colours the lines of the debug log window, which Logger writes as "time [Category] message":
 * the time is gray and the bracketed category teal; the message keeps the default colour.
 */
using Avalonia.Media;
using AvaloniaEdit.Document;
using AvaloniaEdit.Rendering;

namespace App.Model
{
    internal class DebugLogColorizer : DocumentColorizingTransformer
    {
        protected override void ColorizeLine(DocumentLine line)
        {
            string text = CurrentContext.Document.GetText(line);
            int timeEnd = text.IndexOf(' ');
            if (timeEnd <= 0)
                return;
            ColorPart(line, 0, timeEnd, Colors.Gray);
            // Lines continued from a multi-line message carry no category.
            int categoryEnd = text.IndexOf("] ", timeEnd);
            if (timeEnd + 1 < text.Length && text[timeEnd + 1] == '[' && categoryEnd > 0)
                ColorPart(line, timeEnd + 1, categoryEnd + 1, Colors.Teal);
        }

        private void ColorPart(DocumentLine line, int start, int end, Color color)
        {
            ChangeLinePart(line.Offset + start, line.Offset + end, element =>
            {
                element.TextRunProperties.SetForegroundBrush(new SolidColorBrush(color, 1d));
            });
        }
    }
}
