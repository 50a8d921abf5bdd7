/*
 * Shows one script source as a card: the file name in bold, its content below, and its last write
 * time on the right.
 */
namespace App.Views;

public partial class ScriptFileCard : Avalonia.Controls.UserControl
{
	public global::Views.ScriptSource File;

	public ScriptFileCard(global::Views.ScriptSource source)
	{
		File = source;

		InitializeComponent();

		// The corner radius is kept at its default unless the application resource exists and is a
		// CornerRadius.
		if (Avalonia.Application.Current is { } application && Avalonia.Controls.ResourceNodeExtensions.FindResource(application, wa.ResourceKeys.o()) is Avalonia.CornerRadius cornerRadius)
		{
			this.HeaderBorder.CornerRadius = cornerRadius;
		}

		var info = new System.IO.FileInfo(source.ScriptName);

		// FileInfo.Name is the last path segment of ScriptName.
		this.NameText.Text = global::A.NameNormalizer.A(info.Name, wa.ResourceKeys.cS());
		this.PathText.Text = source.GetScriptContent();
		this.DateText.Text = info.LastWriteTime.ToString(wa.ResourceKeys.EE());
	}
}
