/*
 * Pairs an editor line with its text, its number at construction time and a list of highlight
 * segments. LineNumber is a captured copy that does not follow later edits.
 */
using System.Collections.Generic;
using System.Linq;
using AvaloniaEdit.Document;

namespace App.Model;

public class LineInfo
{
    public DocumentLine Line;
    public int LineNumber;

    public string Text;

    public List<HighlightContext> Segments = new();

    public LineInfo(DocumentLine line, string lineText)
    {
        Line = line;
        LineNumber = Line.LineNumber;
        Text = lineText;
    }

    /// <summary>
    /// Returns the first segment in list order whose a() is at least index, or null; the result
    /// depends on the list's order.
    /// </summary>
    public HighlightContext? FindSegment(int index) =>
        Segments.FirstOrDefault(segment => segment.a() >= index);
}
