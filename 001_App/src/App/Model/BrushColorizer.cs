/*
 * Holds a highlight context and a replaceable theme delegate for AvaloniaEdit's per-line
 * colorizing pass. The line hook does nothing yet, and the Colorize helper sets foreground and
 * background brushes on a range of a line.
 */
using System;
using Avalonia.Media;
using AvaloniaEdit.Document;
using AvaloniaEdit.Rendering;

namespace App.Model;

internal class BrushColorizer(
    HighlightContext context, Func<HighlightTheme?> themeProvider)
    : DocumentColorizingTransformer
{
    private readonly HighlightContext Context = context;

    /// <summary>
    /// Public and writable, so the theme source can be swapped after construction; it may return
    /// null.
    /// </summary>
    public Func<HighlightTheme?> ThemeProvider = themeProvider;

    protected override void ColorizeLine(DocumentLine line)
    {
    }

    private void Colorize(
        DocumentLine line, int startIndex, int length, SolidColorBrush? foreground,
        SolidColorBrush? background, FontStyle style)
    {
        // ChangeLinePart works in absolute document offsets, so the line-relative values are
        // shifted by line.Offset.
        ChangeLinePart(
            line.Offset + startIndex,
            line.Offset + length,
            element =>
            {
                element.TextRunProperties.SetForegroundBrush(foreground);
                element.TextRunProperties.SetBackgroundBrush(background);
            });
    }
}
