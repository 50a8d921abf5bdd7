/*
 * Hosts a read-only, word-wrapped text editor inside a resizable floating window and uses it as a
 * log view. All lines are kept in a list, and every change rebuilds the editor's whole text from
 * only the newest entries up to the line limit. AppendLine runs its work on the UI thread, while
 * SetText and ClearText run on the caller's thread. The window's resize event sizes both this
 * control and the editor to the client area below the header.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using AvaloniaEdit;
using AvaloniaEdit.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using wa;

namespace App.Views2
{
    public class LogView : UserControl
    {
        public FloatingWindow Window;
        internal TextEditor Editor;
        private List<string> lines = new();
        /// <summary>
        /// The default of int.MaxValue means every stored line is shown.
        /// </summary>
        private int maxLines = int.MaxValue;
		/// <summary>
		/// Only AppendLine raises this count, and SetText and ClearText leave it unchanged, so it
		/// can differ from the number of stored lines.
		/// </summary>
		private int appendedCount;

        public LogView(string title = "", int maxLines = int.MaxValue, DocumentColorizingTransformer colorizer = null)
        {
            // The layout is built and Editor is found here, and both must happen before Editor is
            // touched below.
            this.InitializeComponent(true);
            this.maxLines = maxLines;

			Window = new FloatingWindow(this, title, true, true)
			{
				CanResize = true,
			};

            Window.ShowHeader = true;
            Window.MaximizeEnabled = true;

            // The caret is made invisible but is still moved in RefreshText to scroll the view.
            Editor.TextArea.Caret.CaretBrush = Avalonia.Media.Brushes.Transparent;

			if (colorizer != null)
			{
				Editor.TextArea.TextView.LineTransformers.Add(colorizer);
			}

			Window.Resized += OnWindowResized;
        }

        public void SetText(string text)
        {
            lines = global::A.NameNormalizer.A(text, '\n', int.MaxValue).ToList();
            this.RefreshText();
        }

        public void ClearText()
        {
            lines = new();
            this.RefreshText();
        }

        public void AppendLine(string text)
		{
			// Invoke blocks the caller until the UI thread has added the line and refreshed the
			// text.
			Dispatcher.UIThread.Invoke(delegate
			{
				lines.Add(text);
                this.appendedCount++;

				this.RefreshText();
			});
		}

        private void RefreshText()
        {
            // The list is never trimmed, only the display; for example, with 250 lines and
            // maxLines 100, GetRange(150, 100) shows the last 100.
            var count = System.Math.Min(maxLines, lines.Count);
            Editor.Text = global::A.NameNormalizer.A(lines.GetRange(lines.Count - count, count).ToArray(), ResourceKeys.Bb());

            // While the left button is held, the view does not jump, so the user can select or
            // scroll.
            if (!App.Model.MouseHookMonitor.LeftPressed)
            {
                Editor.TextArea.Caret.Position = new(count + 1, 0);
				Editor.TextArea.Caret.BringCaretToView();
            }

		}

        public void ShowWindow() => Window.Display();
		public void CloseWindow() => Window.Close();

        public void InitializeComponent(bool loadLayout = true)
        {
            if (loadLayout)
            {
                BuildLayout();
            }
            INameScope nameScope = this.FindNameScope();
            Editor = nameScope != null ? nameScope.Find<TextEditor>(ResourceKeys.pX()) : null;
        }

        private void BuildLayout()
        {
            // Registering the editor here lets InitializeComponent find it by name afterwards.
            var nameScope = new NameScope();

            Width = 800.0;
            Height = 450.0;
            Background = FindStaticResource(ResourceKeys.aE()) as IBrush;

            var grid = new Grid();
            Content = grid;

            var editor = new TextEditor();
            grid.Children.Add(editor);
            editor.Name = ResourceKeys.pX();
            nameScope.Register(ResourceKeys.pX(), editor);
            editor.Background = FindStaticResource(ResourceKeys.aE()) as IBrush;
            editor.BorderBrush = FindStaticResource(ResourceKeys.aE()) as IBrush;
            editor.HorizontalAlignment = HorizontalAlignment.Left;
            editor.VerticalAlignment = VerticalAlignment.Top;
            editor.Margin = new Thickness(5.0, 5.0, 5.0, 5.0);
            editor.Text = ResourceKeys.a();
            editor.Foreground = new ImmutableSolidColorBrush(uint.MaxValue);
            editor.FontFamily = new FontFamily(ResourceKeys.dd());
            editor.FontSize = 12.0;
            editor.WordWrap = true;
            editor.IsReadOnly = true;

            NameScope.SetNameScope(this, nameScope);
            nameScope.Complete();
        }

        private static object FindStaticResource(object key)
        {
            object value = null;
            // The result is null when there is no application or the key is missing.
            Application.Current?.TryFindResource(key, out value);
            return value;
        }

		private void OnWindowResized(object sender, WindowResizedEventArgs e)
		{
			Width = e.ClientSize.Width;
			// The header height is subtracted so the control fills only the area below the header.
			Height = e.ClientSize.Height - Window.GetHeaderHeight();

			// Max keeps the size at least 1 when the window is smaller than the margins; for
			// example, width 8 minus margins 10 gives 1.
			Editor.Width = System.Math.Max(1, e.ClientSize.Width - Editor.Margin.Left - Editor.Margin.Right);
			Editor.Height = System.Math.Max(1, e.ClientSize.Height - Editor.Margin.Top - Editor.Margin.Bottom - Window.GetHeaderHeight());
		}
	}
}
