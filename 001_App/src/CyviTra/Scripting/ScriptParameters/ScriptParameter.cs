/*
 * One value a script asks its user for. Each kind builds its own row control; the row shows the
 * given value, or DefaultValue when none is given, and reports every edit as text.
 */
using System;
using Avalonia.Controls;
using Avalonia.Layout;

namespace CyviTra.Scripting.ScriptParameters;

public abstract class ScriptParameter
{
	public string ParameterID;
	public string Name;
	public string DefaultValue;
	public ScriptParameterCondition Condition;

	/// <summary>
	/// Blank for a parameter of every sub-script, else the one sub-script it belongs to.
	/// </summary>
	public string subscriptName;

	public abstract Control BuildControl(string value, Action<string> onChange, HorizontalAlignment alignment);
}
