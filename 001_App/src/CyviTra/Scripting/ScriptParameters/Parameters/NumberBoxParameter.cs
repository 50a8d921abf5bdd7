/*
 * A numeric script parameter with limits and a step, shown as a spinner whose width is a share of
 * the row.
 */
using System;
using Avalonia.Controls;
using Avalonia.Layout;
using App.Views;

namespace CyviTra.Scripting.ScriptParameters.Parameters;

public class NumberBoxParameter : ScriptParameter
{
	public double NumberBoxWidth;
	public bool AllowDecimals;
	public double MinValue;
	public double MaxValue;
	public double Increment;

	public override Control BuildControl(string value, Action<string> onChange, HorizontalAlignment alignment) =>
		NumberBoxView.Create(this, value, onChange, alignment);
}
