/*
 * The colour roles of the script editor's theme: one per kind of token, plus the editor's own
 * parts (line numbers, selection, caret, background, tooltip).
 */
namespace CyviTra.Scripting.Highlighting;

public enum HighlightProperty
{
	Default,
	Error,
	String,
	Number,
	Command,
	Event,
	Subscript,
	Local_Variable,
	Global_Variable,
	Keyword,
	Operator,
	Grouping,
	Comment,
	Line_Number,
	Selection,
	Caret,
	Reference,
	Background,
	Tooltip_Background
}
