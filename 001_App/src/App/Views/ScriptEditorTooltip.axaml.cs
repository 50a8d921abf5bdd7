/*
 * Shows read-only text as a tooltip in a popup, sized to fit the text. Show stores the context,
 * reapplies the font and background, sets the text and width, opens the popup only if it is
 * closed, then moves it to the point. ApplyTheme must run before SetText, because the width is
 * measured with the editor's font family.
 */
namespace App.Views;

public partial class ScriptEditorTooltip : Avalonia.Controls.UserControl
{
	private const double MinTooltipWidth = 300;
	private const double MaxTooltipWidth = 900;

	public Views2.PopupMenu Popup;
	public Func<Model.HighlightTheme> HighlightThemeProvider;
	public Model.HighlightContext TooltipSource;
	
	public ScriptEditorTooltip(Func<Model.HighlightTheme> themeProvider)
	{
		InitializeComponent();
		HighlightThemeProvider = themeProvider;
		this.ApplyTheme();
		Popup = new Views2.PopupMenu(this, false, false);
		// None keeps the popup at the requested point instead of letting the positioner shift or
		// flip it to fit the screen.
		Popup.ContextPopup.PlacementConstraintAdjustment = Avalonia.Controls.Primitives.PopupPositioning.PopupPositionerConstraintAdjustment.None;
	}
	
	#region Tooltip popup
	
		public void Show(string text, Avalonia.Point position, Model.HighlightContext context)
		{
			TooltipSource = context;
			this.ApplyTheme();
			this.SetText(text);
			if (!Popup.IsOpen())
			{
				Popup.Show(null);
			}
			Popup.PositionAt(position);
			UpdateLayout();
		}

		public void HidePopup()
		{
			Popup?.Hide();
		}
		
		private void ApplyTheme()
		{
			CodeEditor.FontFamily = new(SettingsManager.CurrentSettings.ScriptEditorFontFamilyName);
			RootGrid.Background = (Avalonia.Media.IBrush)HighlightThemeProvider.Invoke().GetBrush(CyviTra.Scripting.Highlighting.HighlightProperty.Tooltip_Background);
		}
		
		private void SetText(string text)
		{
			text ??= wa.ResourceKeys.a();

			var formatted = new Avalonia.Media.FormattedText(text, global::System.Globalization.CultureInfo.CurrentCulture, Avalonia.Media.FlowDirection.LeftToRight, new Avalonia.Media.Typeface(CodeEditor.FontFamily), CodeEditor.FontSize, CodeEditor.Foreground);

			// The minimum applies before the margins are added, so widths run from 306 to 900. A
			// 200-wide text gives max(300,200)+3+3=306, and a 1000-wide text is capped at 900 and
			// wrapped.
			this.Width = global::System.Math.Min(MaxTooltipWidth, global::System.Math.Max(MinTooltipWidth, formatted.Width) + MarginPanel.Margin.Left + MarginPanel.Margin.Right);
			CodeEditor.Text = text;
			Popup?.UpdateSize();
		}
		#endregion Tooltip popup
}
