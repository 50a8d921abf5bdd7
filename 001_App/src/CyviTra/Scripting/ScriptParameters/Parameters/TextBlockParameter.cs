/*
 * A label among a script's parameters; it holds no value.
 */
using System;
using Avalonia.Controls;
using Avalonia.Layout;
using App.Views;

namespace CyviTra.Scripting.ScriptParameters.Parameters;

public class TextBlockParameter : ScriptParameter
{
	public override Control BuildControl(string value, Action<string> onChange, HorizontalAlignment alignment) =>
		TextBlockEditor.Create(this, value, onChange, alignment);
}
