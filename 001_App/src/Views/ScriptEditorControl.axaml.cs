/*
 * Wraps an AvaloniaEdit TextEditor that LoadLayout builds in code and InitializeComponent then
 * finds again by name; the constructor runs it first, since nearly every method dereferences the
 * editor field, then adds the syntax colorizer and applies the theme from the settings. Typed
 * text reaches OnEditorTextInput, which may re-indent the caret's line. The suppressAutoEdit flag is raised while the control edits the document
 * itself, so those edits are not taken as user input. ApplyEditorTheme reads the scheme, font
 * family and font size from the current settings and pushes them onto the editor together.
 * Pointer-exit handling closes the hover view, the active suggestion popup and the shared tooltip,
 * depending on where the pointer is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Model;
using App.Views;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.TextFormatting;
using Avalonia.Threading;
using AvaloniaEdit;
using AvaloniaEdit.Document;
using CyviTra.Scripting.Highlighting;

namespace Views
{
    public class ScriptEditorControl : UserControl
    {
        /// <summary>
        /// Set while the control inserts text itself. OnEditorTextInput returns early while it is
        /// true, and the bracket and indent helpers raise it around their own inserts.
        /// </summary>
        bool suppressAutoEdit;

        /// <summary>
        /// Maps each opening character to the one AutoInsertClosingBracket inserts. Quotes map to
        /// themselves, and that method decides for them by parity rather than by comparing counts.
        /// An opening character missing from this map throws KeyNotFoundException there.
        /// </summary>
        Dictionary<char, char> bracketPairs = new()
        {
            ['('] = ')',
            ['{'] = '}',
            ['"'] = '"',
            ['\''] = '\'',
        };

        List<SignificantType> ignoredTypes = new List<SignificantType>()
        {
            SignificantType.comment,
            SignificantType.Unknown
        };

        /// <summary>
        /// Per-line highlight state that GetLineStateAt indexes by line number.
        /// </summary>
        readonly LineStateMap lineStates;

        HoverPopupView hoverView;

        HighlightContext lastHoverContext;

        /// <summary>
        /// The single suggestion popup on screen. ShowPopup hides the previous one before replacing
        /// it, and HideTooltip clears it.
        /// </summary>
        SuggestionPopup activePopup;

        /// <summary>
        /// Assigned only by InitializeComponent through the name scope, and null until then or if
        /// the lookup finds nothing.
        /// </summary>
        internal TextEditor editor;

        public ScriptEditorControl()
        {
            InitializeComponent();
            this.lineStates = new LineStateMap(this.editor.Document);
            this.editor.TextArea.TextView.LineTransformers.Add(new BrushColorizer(null, () => ScriptExplorerView.ExplorerState));
            this.editor.TextArea.TextEntered += this.OnEditorTextInput;
            SetupContextMenu();
            ApplyEditorTheme();
            // Font, size and colour changes on the scripting settings page reach the editors on screen.
            this.AttachedToVisualTree += (_, _) => App.Views2.ScriptSettingsView.SettingsChanged += this.OnSettingsChanged;
            this.DetachedFromVisualTree += (_, _) => App.Views2.ScriptSettingsView.SettingsChanged -= this.OnSettingsChanged;
        }

        void OnSettingsChanged(object sender, EventArgs e) => ApplyEditorTheme();
        
        /// <summary>
        /// While this is true, OnEditorTextInput makes no automatic edits.
        /// </summary>
        public bool EditorReadOnly
        {
            get => this.editor.IsReadOnly;
            set => this.editor.IsReadOnly = value;
        }
        
        
        /// <summary>
        /// Each item's InputGesture sets the shortcut text shown beside it. The Click handlers call
        /// the editor's own clipboard commands.
        /// </summary>
        void SetupContextMenu()
        {
            var menu = new ContextMenu();

            var copyItem = new MenuItem
            {
                Header = ResourceKeys.Ir(),
                InputGesture = new KeyGesture(Key.C, KeyModifiers.Control) 
            };
            copyItem.Click += this.OnCopyClick;
            menu.Items.Add(copyItem);
            
            var pasteItem = new MenuItem
            {
                Header = ResourceKeys.IS(),
                InputGesture = new KeyGesture(Key.V, KeyModifiers.Control)
            };
            pasteItem.Click += this.OnPasteClick;
            menu.Items.Add(pasteItem);
            
            var cutItem = new MenuItem
            {
                Header = ResourceKeys.Is(),
                InputGesture = new KeyGesture(Key.X, KeyModifiers.Control)
            };
            cutItem.Click += this.OnCutClick;
            menu.Items.Add(cutItem);
            
            this.editor.ContextMenu = menu;
        }
        
        /// <summary>
        /// Settings are read on every call, so calling it again after the settings change
        /// re-applies all three values.
        /// </summary>
        public void ApplyEditorTheme() {
            this.ApplyHighlightScheme(
                new HighlightTheme(SettingsManager.CurrentSettings.ScriptEditorHighlightingScheme)
            );
            
            this.SetEditorFontFamily(
                new FontFamily(SettingsManager.CurrentSettings.ScriptEditorFontFamilyName)
            );
            
            this.SetEditorFontSize(
                SettingsManager.CurrentSettings.ScriptEditorFontSize
            );
        }


        /// <summary>
        /// A null hover view or host counts as closed. An open hover is left as it is, and the
        /// point is taken relative to the text view.
        /// </summary>
        void OnEditorPointerHover(object sender, PointerEventArgs e)
        {
            if (
                this.hoverView?.Host?.IsOpen() != true
            )
            {
                this.HandlePointerHover(e.GetCurrentPoint(this.editor.TextArea.TextView));
            }
        }


        void OnEditorPointerMoved(object sender, PointerEventArgs e)
        {
        }

        void OnEditorPointerExited(object sender, PointerEventArgs e)
        {
            // The hover view stays open if the pointer has moved into it.
            if (this.hoverView?.Host?.IsPointerInside() == false)
            {
                this.hoverView?.Hide();
            }
            
            // A suggestion popup that is open, not hovered, visible and more than 3 away from the
            // pointer is closed together with the tooltip, unless the pointer is near the
            // tooltip's own popup.
            if (
                this.activePopup?.positioner?.IsOpen() == true
                && this.activePopup.IsHoverActive == false
                && this.activePopup.positioner.IsPointerNear(3) == false
                && ControlExtensions2.IsControlVisible(this.activePopup) == true
            )
            {
                if (tooltip?.Popup.IsPointerNear(3) != true)
                {
                    this.HideTooltip();
                    tooltip?.HidePopup();
                    return;
                }
            }

            // With no suggestion popup open, the tooltip alone closes unless the pointer is near
            // it.
            if (
                this.activePopup?.positioner?.IsOpen() != true
            )
            {
                if (tooltip?.Popup.IsPointerNear(3) != true)
                {
                    tooltip?.HidePopup();
                }
            }
        }

        void OnEditorChanged(object sender, EventArgs e)
        {
        }


        void OnEditorTextInput(object sender, TextInputEventArgs e)
        {
            if (
                this.suppressAutoEdit ||
                this.editor.IsReadOnly
            )
            {
                return;
            }

            var caretOffset = this.editor.CaretOffset;
            
            // Only input equal to this resource string re-indents the line that holds the caret
            // after the input.
            if (e.Text == ResourceKeys.Bb())
            {
                this.AutoIndentLine(this.editor.Document.GetLineByOffset(caretOffset));
            }
        }

        void OnEditorKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Expects offset to be just after the opening character already in the document. Example:
        /// line "a (b" with column 3 has a space before "(" and "b" after it, so nothing is
        /// inserted. For "a = (" at column 5, nothing follows, so the skip test fails. One opener
        /// and no closer then insert ")".
        /// </summary>
        public void AutoInsertClosingBracket(int offset, char openChar)
        {
            // Raised for the whole method and lowered again on both return paths.
            this.suppressAutoEdit = true;
            var line = this.editor.Document.GetLineByOffset(offset);
            var text = this.editor.Document.GetText(line.Offset, line.Length);
            var column = offset - line.Offset;

            var closeChar = this.bracketPairs[openChar];

            // Skips the pair when the character before the opener is a space and the next one is a
            // non-space that is not a mapped closing character.
            if (column > 1
                && text[column - 2] == ' '
                && column < text.Length
                && text[column] != ' '
                && !this.bracketPairs.Values.Contains(text[column])
            )
            {
                this.suppressAutoEdit = false;
                return;
            }
            
            var openCount = text.Count(c => c == openChar);
            var closeCount = text.Count(c => c == closeChar);
            
            // For quotes, an odd count on the line means one is unmatched. For brackets, more
            // openers than closers on the whole line trigger the insert.
            if (openChar == closeChar && openCount % 2 == 1 || openCount > closeCount)
            {
                this.editor.Document.Insert(offset, closeChar.ToString());
                // Puts the caret back at offset, so it sits between the pair.
                this.editor.CaretOffset = offset;
            }
            this.suppressAutoEdit = false;
        }
        
        /// <summary>
        /// The first line is skipped. The insert at the line start runs with suppressAutoEdit
        /// raised, so it does not start another auto edit.
        /// </summary>
        public void AutoIndentLine(DocumentLine line)
        {
            if (line.LineNumber == 1)
                return;
            
            var indent = 0;
            var previousLine = this.editor.Document.GetLineByNumber(line.LineNumber - 1);

            this.suppressAutoEdit = true;
            this.editor.Document.Insert(line.Offset, ResourceKeys.a().PadRight(indent));
            this.suppressAutoEdit = false;
        }

        void IndentLine(int lineNumber)
        {
            var line = this.editor.Document.GetLineByNumber(lineNumber);

            this.editor.Document.Insert(line.Offset, ResourceKeys.IT());
        }
        
        /// <summary>
        /// Removes up to four leading spaces. It stops at the first index past the end or not a
        /// space and removes that many characters. Examples: "  x" loses 2, "      x" loses 4, and
        /// a tab-led line loses none.
        /// </summary>
        void UnindentLine(int lineNumber)
        {
            var line = this.editor.Document.GetLineByNumber(lineNumber);
            var text = this.editor.Document.GetText(line.Offset, line.Length);

            for (var index = 0; index < 4; index++)
            {
                if (
                    text.Length <= index
                    || text[index] != ' '
                )
                {
                    this.editor.Document.Remove(line.Offset, index);
                    return;
                }

                // Reaching index 3 here means all four leading characters were spaces.
                if (index == 3)
                {
                    this.editor.Document.Remove(line.Offset, index + 1);
                }
            }
        }


        public void HandlePointerHover(PointerPoint pointerPoint)
        {
            
        }

        public void ApplyLineState(HighlightContext context)
        {
        }

        public void ApplyLineStateAt(HighlightContext context, int? offset = null)
        {
        }
        
        /// <summary>
        /// Keeps at most one suggestion popup open at a time.
        /// </summary>
        void ShowPopup(SuggestionPopup popup, Point position)
        {
            if (
                this.activePopup is not null
                && this.activePopup.IsOpen()
            )
            {
                this.activePopup.Hide();
            }

            this.activePopup = popup;
            popup.ShowAt(position);
        }

        /// <summary>
        /// Does nothing when no popup is set, and drops the reference so later checks see none.
        /// </summary>
        public void HideTooltip()
        {
            this.activePopup?.Hide();
            this.activePopup = null;
        }


        /// <summary>
        /// Each entry is cast to IBrush, so a non-brush value throws InvalidCastException. The
        /// string colour doubles as link text colour. UpdateLayout makes the changes take effect at
        /// once.
        /// </summary>
        public void ApplyHighlightScheme(HighlightTheme theme)
        {
            this.editor.LineNumbersForeground = (IBrush)theme.GetBrush(HighlightProperty.Line_Number);
            this.editor.Background = (IBrush)theme.GetBrush(HighlightProperty.Background);
            this.editor.TextArea.Caret.CaretBrush = (IBrush)theme.GetBrush(HighlightProperty.Caret);
            this.editor.TextArea.SelectionBrush = (IBrush)theme.GetBrush(HighlightProperty.Selection);
            this.editor.TextArea.TextView.LinkTextForegroundBrush = (IBrush)theme.GetBrush(HighlightProperty.String);
            foreach (BrushColorizer colorizer in this.editor.TextArea.TextView.LineTransformers.OfType<BrushColorizer>())
                colorizer.ThemeProvider = () => theme;
            this.editor.TextArea.TextView.Redraw();
            this.editor.UpdateLayout();
        }

        public void SetEditorFontFamily(FontFamily fontFamily)
        {
            this.editor.FontFamily = fontFamily;
        }

        public void SetEditorFontSize(float fontSize)
        {
            this.editor.FontSize = fontSize;
        }

        public void SetEditorText(string text)
        {
            this.editor.Text = text;
        }
        
        public string GetEditorText()
        {
            return this.editor.Text;
        }
        
        
        /// <summary>
        /// Adds the vertical scroll offset to the pointer's Y before asking the text view for a
        /// position, and returns null over empty space. The column is 1-based, so 1 is subtracted
        /// before the lookup, and a null line state yields null.
        /// </summary>
        public HighlightContext GetLineStateAt(PointerPoint pointerPoint)
        {
            var point = pointerPoint.Position.WithY(pointerPoint.Position.Y + this.editor.VerticalOffset);
            var textViewPosition = this.editor.TextArea.TextView.GetPosition(point);

            if (textViewPosition == null)
            {
                return null;
            }
            
            var documentLine = this.editor.Document.GetLineByNumber(textViewPosition.Value.Line);
            
            return (this.lineStates.A(documentLine.LineNumber))?.FindSegment(textViewPosition.Value.Location.Column - 1);
        }

        /// <summary>
        /// Takes the bottom of the position's line, shifts it into window space by the text area's
        /// window point, and subtracts the scroll offset that GetVisualPosition includes.
        /// </summary>
        public Avalonia.Point GetVisualPointAt(TextViewPosition position)
        {
            return 
                this.editor.TextArea.TextView.GetVisualPosition(
                    position,
                    AvaloniaEdit.Rendering.VisualYPosition.LineBottom
                )
                + ControlExtensions2.GetControlWindowPoint(this.editor.TextArea)
                - new Avalonia.Point(0d, this.editor.VerticalOffset)
            ;
        }
        
        /// <summary>
        /// With loadXaml false, it only looks up an editor already registered in the name scope.
        /// </summary>
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                this.LoadLayout();
            }
            this.editor = this.FindNameScope()?.Find<TextEditor>(ResourceKeys.It());
        }

        /// <summary>
        /// Registers the editor under the same key InitializeComponent searches, then attaches the
        /// scope. Complete is called last, after all names are in. The font loads from this
        /// assembly's assets, and the application background applies only if that resource exists
        /// and is a brush.
        /// </summary>
        void LoadLayout()
        {
            var nameScope = new NameScope();
            var baseUri = new Uri($"avares://{typeof(ScriptEditorControl).Assembly.GetName().Name}/");

            var textEditor = new TextEditor
            {
                Name = ResourceKeys.It(),
                Text = ResourceKeys.a(),
                Foreground = new ImmutableSolidColorBrush(0xFFFFFFFFu),
                ShowLineNumbers = true,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                FontFamily = new FontFamily(baseUri, ResourceKeys.dd()),
                FontSize = 13d,
                WordWrap = true,
            };

            if (Application.Current?.FindResource(ResourceKeys.aR()) is IBrush background)
            {
                textEditor.Background = background;
            }

            // Direct catches events raised on the editor itself, and Bubble catches those coming
            // up from its inner parts.
            textEditor.AddHandler(TextEditor.PointerHoverEvent, this.OnEditorPointerHover, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            textEditor.AddHandler(PointerMovedEvent, this.OnEditorPointerMoved, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            textEditor.AddHandler(PointerExitedEvent, this.OnEditorPointerExited, RoutingStrategies.Direct | RoutingStrategies.Bubble);

            nameScope.Register(ResourceKeys.It(), textEditor);
            this.Content = textEditor;

            NameScope.SetNameScope(this, nameScope);
            nameScope.Complete();
        }

        /// <summary>
        /// Static, so one tooltip is shared by every editor instance and created once with the
        /// type.
        /// </summary>
        private static readonly ScriptEditorTooltip tooltip = new(static () =>
            ScriptExplorerView.ExplorerState
        );
        
        void OnCopyClick(object? s, RoutedEventArgs d) {
            editor.Copy();
        }
        void OnPasteClick(object? s, RoutedEventArgs d) {
            editor.Paste();
        }
        void OnCutClick(object? s, RoutedEventArgs d)
        {
            editor.Cut();
        }
    }
}
