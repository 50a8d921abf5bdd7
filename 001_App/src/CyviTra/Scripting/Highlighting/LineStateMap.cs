/*
 * Splits script lines into highlighted pieces. Parse reads one line on its own: "//" starts a
 * comment, quotes enclose a string, $, @ and # mark an event, a local and a global variable, the
 * first word of a statement is its command, and brackets and other signs are grouping and
 * operators. A(lineNumber) gives that line of the document with its pieces, for the editor's
 * hover lookups.
 */
using System.Collections.Generic;
using App.Model;
using AvaloniaEdit.Document;

namespace CyviTra.Scripting.Highlighting;

public class LineStateMap
{
	private readonly TextDocument document;

	public LineStateMap(TextDocument document)
	{
		this.document = document;
	}

	/// <summary>
	/// Null for a line number outside the document.
	/// </summary>
	public LineInfo A(int lineNumber)
	{
		if (lineNumber < 1 || lineNumber > document.LineCount)
			return null;
		DocumentLine line = document.GetLineByNumber(lineNumber);
		LineInfo info = new LineInfo(line, document.GetText(line));
		info.Segments.AddRange(Parse(info.Text));
		return info;
	}

	public static List<HighlightContext> Parse(string text)
	{
		List<HighlightContext> segments = new();
		bool statementStart = true;
		int i = 0;
		while (i < text.Length)
		{
			char c = text[i];
			int start = i;
			SignificantType type;
			if (char.IsWhiteSpace(c))
			{
				i++;
				continue;
			}
			if (c == '/' && i + 1 < text.Length && text[i + 1] == '/')
			{
				i = text.Length;
				type = SignificantType.comment;
			}
			else if (c == '"' || c == '\'')
			{
				int end = text.IndexOf(c, i + 1);
				i = end < 0 ? text.Length : end + 1;
				type = SignificantType.String;
			}
			else if (char.IsDigit(c))
			{
				while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.'))
					i++;
				type = SignificantType.Number;
			}
			else if (c == '$' || c == '@' || c == '#' || char.IsLetter(c) || c == '_')
			{
				i++;
				while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '.'))
					i++;
				type = c switch
				{
					'$' => SignificantType.Event,
					'@' => SignificantType.LocalVariable,
					'#' => SignificantType.GlobalVariable,
					_ => statementStart ? SignificantType.Command : SignificantType.Unknown
				};
			}
			else
			{
				i++;
				type = "(){}[]".IndexOf(c) >= 0 ? SignificantType.Grouping : SignificantType.Operator;
			}
			segments.Add(new HighlightContext(start, i - start, type, text.Substring(start, i - start)));
			// A new statement begins after a separator or an opening brace.
			statementStart = c == ';' || c == '{' || c == '}';
		}
		return segments;
	}

	public static HighlightProperty GetProperty(SignificantType type) => type switch
	{
		SignificantType.comment => HighlightProperty.Comment,
		SignificantType.Command => HighlightProperty.Command,
		SignificantType.Event => HighlightProperty.Event,
		SignificantType.LocalVariable => HighlightProperty.Local_Variable,
		SignificantType.GlobalVariable => HighlightProperty.Global_Variable,
		SignificantType.CommandError or SignificantType.EventError => HighlightProperty.Error,
		SignificantType.String => HighlightProperty.String,
		SignificantType.Number => HighlightProperty.Number,
		SignificantType.Operator => HighlightProperty.Operator,
		SignificantType.Grouping => HighlightProperty.Grouping,
		_ => HighlightProperty.Default
	};
}
