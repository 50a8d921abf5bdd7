/*
 * A yes/no script parameter, shown as a check box; its value is "True" or "False".
 */
using System;
using Avalonia.Controls;
using Avalonia.Layout;
using App.Views;

namespace CyviTra.Scripting.ScriptParameters.Parameters;

public class CheckBoxParameter : ScriptParameter
{
	public override Control BuildControl(string value, Action<string> onChange, HorizontalAlignment alignment) =>
		CheckBoxParameterView.Create(this, value, onChange, alignment);
}
