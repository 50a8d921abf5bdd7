/*
 * Lists a script's configuration parameters in a floating window. Each entry starts at its
 * default, and its control writes edits back into ParameterValues under its ID. Once the window
 * loads, the panel and dialog are sized from the laid-out controls and the window is centred.
 * Closing it calls ReloadScripts.
 */
namespace App.Views;

public partial class ScriptParameterDialog : Avalonia.Controls.UserControl
{
	public Views2.FloatingWindow ParameterWindow;
	public Dictionary<string, object> ParameterValues = new();
	public string ScriptId;
	
	public ScriptParameterDialog(string title, string scriptId)
	{
		ScriptId = scriptId;

		InitializeComponent();
		
		ParameterWindow = new Views2.FloatingWindow(this, title, true, true);

		foreach (var parameter in MainWindow.Current2.ScriptParameterService.Runner.GetParameters(scriptId, CyviTra.Scripting.ScriptParameters.ScriptParameterCondition.Configuration))
		{
			// A repeated ID overwrites the earlier value, but both controls are still added.
			ParameterValues[parameter.ParameterID] = parameter.DefaultValue;
			this.ParameterPanel.Children.Add(parameter.BuildControl(null, value => this.ParameterValues[parameter.ParameterID] = value, Avalonia.Layout.HorizontalAlignment.Left));
		}

		this.ParameterWindow.Loaded += this.OnWindowLoaded;
		this.ParameterWindow.Closed += this.OnWindowClosed;
	}
	
	public void ShowWindow()
	{
		this.ParameterWindow.Display();
	}

	public void ReloadScripts()
	{
		foreach (var entry in MainWindow.Current2.ScriptParameterService.Scripts)
		{
		}

		MainWindow.Current2.ScriptParameterService.Runner.A();
	}

	private void OnWindowLoaded(object? s, Avalonia.Interactivity.RoutedEventArgs args)
	{
		double height = 0;

		// Bounds are only known after layout, which is why this runs on Loaded.
		foreach (Avalonia.Controls.Control control in this.ParameterPanel.Children)
		{
			height += control.Bounds.Height + control.Margin.Top + control.Margin.Bottom;
		}
		height += 20;

		this.ParameterPanel.Height = height;
		// Controls totalling 900 plus 20 padding make the panel 920 high, while the dialog is
		// capped at 800, so the ScrollViewer scrolls.
		this.Height = global::System.Math.Min(this.MaxHeight, height);
		
		this.ParameterWindow.UpdateSize();
		this.ParameterWindow.PositionWindow(Views2.FloatingWindow.WindowPosition.Center);
	}

	private void OnWindowClosed(object? s, EventArgs args)
	{
		this.ReloadScripts();
	}
}
