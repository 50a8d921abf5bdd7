/*
 * Holds a highlight context and a replaceable theme delegate for AvaloniaEdit's per-line
 * colorizing pass. Each line is split into pieces by LineStateMap.Parse, and the Colorize helper
 * gives each piece the foreground brush of its colour role in the current theme.
 */
using System;
using Avalonia.Media;
using AvaloniaEdit.Document;
using AvaloniaEdit.Rendering;
using CyviTra.Scripting.Highlighting;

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
        HighlightTheme? theme = ThemeProvider?.Invoke();
        if (theme == null)
            return;
        foreach (HighlightContext segment in LineStateMap.Parse(CurrentContext.Document.GetText(line)))
            Colorize(line, segment.Start, segment.Length, theme.GetBrush(LineStateMap.GetProperty(segment.Type)), null, FontStyle.Normal);
    }

    private void Colorize(
        DocumentLine line, int startIndex, int length, SolidColorBrush? foreground,
        SolidColorBrush? background, FontStyle style)
    {
        // ChangeLinePart works in absolute document offsets, so the line-relative values are
        // shifted by line.Offset.
        ChangeLinePart(
            line.Offset + startIndex,
            line.Offset + startIndex + length,
            element =>
            {
                element.TextRunProperties.SetForegroundBrush(foreground);
                element.TextRunProperties.SetBackgroundBrush(background);
            });
    }
}
