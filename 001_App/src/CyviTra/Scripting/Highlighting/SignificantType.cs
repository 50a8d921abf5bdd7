/*
 * What a piece of script text is: a command, an event ($name), a local (@name) or global (#name)
 * variable, a comment, a string, a number, an operator or a bracket. The error kinds mark a
 * command or event the engine does not know.
 */
namespace CyviTra.Scripting.Highlighting;

public enum SignificantType
{
	Unknown,
	comment,
	Command,
	CommandError,
	Event,
	EventError,
	LocalVariable,
	GlobalVariable,
	String,
	Number,
	Operator,
	Grouping
}
