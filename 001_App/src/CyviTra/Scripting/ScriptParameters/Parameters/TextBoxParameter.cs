/*
 * A free-text script parameter, shown as a text box whose width is a share of the row.
 */
using System;
using Avalonia.Controls;
using Avalonia.Layout;
using App.Views;

namespace CyviTra.Scripting.ScriptParameters.Parameters;

public class TextBoxParameter : ScriptParameter
{
	public double TextBoxwidth;

	public override Control BuildControl(string value, Action<string> onChange, HorizontalAlignment alignment) =>
		ParameterTextBoxView.Create(this, value, onChange, alignment);
}
