/*
 * One highlighted piece of a script line: where it starts on the line, how long it is, what kind
 * of text it is and the text itself.
 */
using CyviTra.Scripting.Highlighting;

namespace App.Model;

public class HighlightContext
{
	public readonly int Start;
	public readonly int Length;
	public readonly SignificantType Type;
	public readonly string Text;

	public HighlightContext(int start, int length, SignificantType type, string text)
	{
		Start = start;
		Length = length;
		Type = type;
		Text = text;
	}

	/// <summary>
	/// The column just past the piece's last character.
	/// </summary>
	public int a() => Start + Length;
}
