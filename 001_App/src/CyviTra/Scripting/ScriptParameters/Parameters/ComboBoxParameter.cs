/*
 * A script parameter chosen from a list of options, shown as a drop-down whose width is a share
 * of the row.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Layout;
using App.Views;

namespace CyviTra.Scripting.ScriptParameters.Parameters;

public class ComboBoxParameter : ScriptParameter
{
	public List<string> Options = new();
	public double ComboBoxWidth;

	public override Control BuildControl(string value, Action<string> onChange, HorizontalAlignment alignment) =>
		ComboBoxParameterView.Create(this, value, onChange, alignment);
}
