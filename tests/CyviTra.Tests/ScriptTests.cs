/*
 * Jobs G1 to G3: the script editor page (new, type, save, close, reopen from the file tree, tabs,
 * highlighting), the script hub against a small hub server on 127.0.0.1 (browse, install, update,
 * remove) and the parameter dialog and script settings; then the rules they rest on: the document
 * dirty and close rules and the line tokenizer.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using App.Model;
using App.Views;
using App.Views2;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Threading;
using CyviTra.Scripting.Highlighting;
using CyviTra.Scripting.ScriptParameters;
using CyviTra.Scripting.ScriptParameters.Parameters;
using CyviTra.Servers.Common.ScriptHub;
using CyviTra.UI.Generic;
using Views;
using Xunit;
using MainWindow = App.Views.MainWindow;
using static CyviTra.Tests.ViewActions;

namespace CyviTra.Tests
{
    public class ScriptTests
    {
        private static readonly List<Window> Opened = new();

        static ScriptTests()
        {
            Window.WindowOpenedEvent.AddClassHandler(typeof(Window), (s, e) => Opened.Add((Window)s));
        }

        // The program's window on its scripts tab, and the scripts page in it.
        private static ScriptExplorerView Page()
        {
            if (MainWindow.Instance?.IsVisible != true)
                new MainWindow().Show();
            MainWindow.Instance.MainTabs.SelectedIndex = 4;
            Dispatcher.UIThread.RunJobs();
            return ScriptExplorerView.Instance;
        }

        private static void Menu(ScriptExplorerView page, string header) =>
            Click(page.GetLogicalDescendants().OfType<MenuItem>().First(item => (string)item.Header == header));

        private static T OpenWindowContent<T>() where T : Control =>
            Opened.Where(window => window.IsVisible).SelectMany(window => window.GetLogicalDescendants().OfType<T>()).LastOrDefault();

        // Answers the message box on screen.
        private static void Answer(MessageBoxResult result) =>
            Click(OpenWindowContent<MessageBoxWindow>().GetLogicalDescendants().OfType<Button>().First(button => Equals(button.Content, result)));

        // Typed text, as the keyboard hands it to the editor.
        private static void Type(ScriptDocument document, string text)
        {
            var editor = document.Document.editor;
            editor.CaretOffset = editor.Document.TextLength;
            editor.TextArea.RaiseEvent(new TextInputEventArgs { RoutedEvent = InputElement.TextInputEvent, Text = text });
        }

        // A left press on the control, as the pointer gives it.
        private static void Press(Control control) =>
            control.RaiseEvent(new PointerPressedEventArgs(control, new Pointer(Pointer.GetNextFreeId(), PointerType.Mouse, true), MainWindow.Instance, default, 0,
                new PointerPointProperties(RawInputModifiers.LeftMouseButton, PointerUpdateKind.LeftButtonPressed), KeyModifiers.None));

        // Runs the UI thread's jobs until the condition holds (background fetches post back to it).
        private static void Until(Func<bool> condition) => Assert.True(WaitFor(condition, 5000));

        [AvaloniaFact]
        public void G1_NewScriptTypedSavedClosedAndReopenedFromTheTree()
        {
            ScriptExplorerView page = Page();
            Menu(page, "MenuFileNew");
            ScriptDocument document = page.Workspace.GetActive();
            Type(document, "key down $a");
            Menu(page, "MenuFileSave");
            Assert.Equal("key down $a", File.ReadAllText(document.File.FullName));

            Menu(page, "MenuFileClose");
            Assert.Null(page.Workspace.Find(document.FullPath));
            TreeViewItem node = page.ExplorerTree.GetLogicalDescendants().OfType<TreeViewItem>().Single(item => (string)item.Tag == document.File.FullName);
            node.RaiseEvent(new TappedEventArgs(Gestures.DoubleTappedEvent, null));

            ScriptDocument reopened = page.Workspace.GetActive();
            Assert.Equal(document.FullPath, reopened.FullPath);
            Assert.Equal("key down $a", reopened.Document.GetEditorText());
            Assert.Same(reopened.Document, page.EditorHost.Children.Single());
            page.Workspace.CloseDocument(reopened, true);
        }

        [AvaloniaFact]
        public void G1_HighlightingColoursTheTextByTheTheme()
        {
            ScriptExplorerView page = Page();
            Menu(page, "MenuFileNew");
            ScriptDocument document = page.Workspace.GetActive();
            Type(document, "play $note // x");
            MainWindow.Instance.UpdateLayout();
            var textView = document.Document.editor.TextArea.TextView;
            var runs = textView.GetOrConstructVisualLine(document.Document.editor.Document.GetLineByNumber(1)).Elements;
            Color ColourAt(int column) => ((ISolidColorBrush)runs.First(run => run.RelativeTextOffset <= column && column < run.RelativeTextOffset + run.DocumentLength).TextRunProperties.ForegroundBrush).Color;
            HighlightTheme theme = new HighlightTheme(SettingsManager.CurrentSettings.ScriptEditorHighlightingScheme);
            Assert.Equal(theme.GetColor(HighlightProperty.Command), ColourAt(0));
            Assert.Equal(theme.GetColor(HighlightProperty.Event), ColourAt(6));
            Assert.Equal(theme.GetColor(HighlightProperty.Comment), ColourAt(13));
            page.Workspace.CloseDocument(document, true);
        }

        [AvaloniaFact]
        public void G2_HubListsInstallsUpdatesAndRemovesAScript()
        {
            Page();
            using var hub = new HubServer();
            var view = new ScriptHubView(null);
            Until(() => view.BrowsePanel.listItemsPanel.Children.OfType<ScriptHubItemView>().Any());
            ScriptHubItemView card = view.BrowsePanel.listItemsPanel.Children.OfType<ScriptHubItemView>().Single();
            Assert.Equal("Volume", card.Script.Title);

            view.BrowsePanel.SelectScript(new ScriptSource(card.Script));
            var details = view.BrowsePanel.detailHost.Children.OfType<ScriptDetailsView>().Single();
            string file = Path.Combine(MainWindow.ScriptsDirectoryPath, ScriptHub2.GetScriptFilePath(card.Script));
            Click(details.InstallButton);
            Answer(MessageBoxResult.Yes);
            Until(() => File.Exists(file));
            Assert.Equal("print 1", File.ReadAllText(file));
            Assert.True(details.InstalledPanel.IsVisible && details.RemoveButton.IsVisible && !details.InstallButton.IsVisible);
            Until(() => hub.Downloads == 1);

            // The hub gets a newer version: a fresh view of the installed script offers the update.
            hub.Version = 2;
            details = new ScriptDetailsView(new ScriptSource(card.Script));
            Until(() => details.UpdateButton.IsVisible);
            Click(details.UpdateButton);
            Answer(MessageBoxResult.Yes);
            Until(() => File.ReadAllText(file) == "print 2");
            Assert.Equal(2, ScriptHub2.ScriptsById["vol"].Version);

            Click(details.RemoveButton);
            Assert.False(File.Exists(file));
            Assert.False(ScriptHub2.ScriptsById.ContainsKey("vol"));
            Assert.True(details.InstallButton.IsVisible);
        }

        [AvaloniaFact]
        public void G3_ParameterDialogFromTheEditorKeepsWhatIsEdited()
        {
            ScriptExplorerView page = Page();
            Menu(page, "MenuFileNew");
            ScriptDocument document = page.Workspace.GetActive();
            var parameters = MainWindow.Instance.ProModule.Runner.Parameters;
            parameters[document.GetDisplayPath()] = new List<ScriptParameter>
            {
                new CheckBoxParameter { ParameterID = "on", Name = "On", DefaultValue = "false", Condition = ScriptParameterCondition.Configuration },
                new TextBoxParameter { ParameterID = "name", Name = "Name", DefaultValue = "a", Condition = ScriptParameterCondition.Configuration },
                new CheckBoxParameter { ParameterID = "mapped", Name = "Mapped", Condition = ScriptParameterCondition.Translation }
            };
            try
            {
                Menu(page, "MenuFileParameters");
                ScriptParameterDialog dialog = OpenWindowContent<ScriptParameterDialog>();
                Assert.Equal(2, dialog.ParameterPanel.Children.Count);
                Assert.Equal("a", dialog.ParameterValues["name"]);
                dialog.GetLogicalDescendants().OfType<CheckBox>().Single().IsChecked = true;
                dialog.GetLogicalDescendants().OfType<TextBox>().Single().Text = "b";
                Dispatcher.UIThread.RunJobs();
                Assert.Equal("True", dialog.ParameterValues["on"]);
                Assert.Equal("b", dialog.ParameterValues["name"]);
            }
            finally
            {
                OpenWindowContent<ScriptParameterDialog>()?.ParameterWindow.Close();
                parameters.Clear();
                page.Workspace.CloseDocument(document, true);
            }
        }

        [AvaloniaFact]
        public void G3_ScriptSettingsLoadAndSave()
        {
            var settings = SettingsManager.CurrentSettings;
            bool webAccess = settings.ScriptingAllowWebAccess;
            settings.ScriptingAllowWebAccess = true;
            settings.ScriptEditorHighlightingScheme[HighlightProperty.Comment] = Color.FromRgb(1, 2, 3);
            var view = new ScriptSettingsView();
            Assert.True(view.WebAccessCheckBox.IsChecked);
            Assert.Equal(Color.FromRgb(1, 2, 3), ScriptSettingsView.CurrentScheme.GetColor(HighlightProperty.Comment));
            // The page's export and import of the colours.
            Assert.True(HighlightTheme.TryParse(ScriptSettingsView.CurrentScheme.ToJson(), out HighlightTheme imported));
            Assert.Equal(Color.FromRgb(1, 2, 3), imported.GetColor(HighlightProperty.Comment));

            view.WebAccessCheckBox.IsChecked = false;
            Click(view.WebAccessCheckBox);
            Assert.False(settings.ScriptingAllowWebAccess);
            SettingsManager.SaveSettings();
            var saved = Newtonsoft.Json.JsonConvert.DeserializeObject<UserSettingsProperties>(File.ReadAllText(SettingsManager.SettingsFile.FullName), SettingsManager.SettingsSerializerOptions);
            Assert.False(saved.ScriptingAllowWebAccess);
            Assert.Equal(Color.FromRgb(1, 2, 3), saved.ScriptEditorHighlightingScheme[HighlightProperty.Comment]);
            settings.ScriptEditorHighlightingScheme = HighlightTheme.CopyDefaultColors();
            settings.ScriptingAllowWebAccess = webAccess;
        }

        [AvaloniaFact]
        public void NewScriptsOpenAsTabsUnderFreeNamesAndClosingSelectsTheNeighbour()
        {
            ScriptExplorerView page = Page();
            Menu(page, "MenuFileNew");
            ScriptDocument first = page.Workspace.GetActive();
            Type(first, "a");
            // A new script takes the first newscriptN name that is neither open nor on disk.
            int number = int.Parse(first.File.Name[9..^6]);
            File.WriteAllText(Path.Combine(MainWindow.ScriptsDirectoryPath, $"newscript{number + 1}.cmidi"), "");
            Menu(page, "MenuFileNew");
            ScriptDocument second = page.Workspace.GetActive();
            Assert.Equal($"newscript{number + 2}.cmidi", second.File.Name);
            Assert.Equal(page.ScriptToolbarControl.IndexOfEntry(first.FullPath) + 1, page.ScriptToolbarControl.IndexOfEntry(second.FullPath));

            Press(page.ScriptToolbarControl.entries[first.FullPath].Children[0]);
            Assert.Same(first.Document, page.EditorHost.Children.Single());
            Press(page.ScriptToolbarControl.entries[second.FullPath].Children[0]);
            Assert.Same(second, page.Workspace.GetActive());
            Click(page.ScriptToolbarControl.entries[second.FullPath].Children[1]);
            Assert.Same(first, page.Workspace.GetActive());
            page.Workspace.CloseDocument(first, true);
        }

        [AvaloniaFact]
        public void AnUnsavedChangeAsksBeforeClosing()
        {
            ScriptExplorerView page = Page();
            Menu(page, "MenuFileNew");
            ScriptDocument document = page.Workspace.GetActive();
            Type(document, "first");
            Menu(page, "MenuFileSave");
            Type(document, " edit");
            Assert.False(document.IsSaved());

            // No closes and drops the edit.
            Menu(page, "MenuFileClose");
            Assert.NotNull(page.Workspace.Find(document.FullPath));
            Answer(MessageBoxResult.No);
            Assert.Null(page.Workspace.Find(document.FullPath));
            Assert.Equal("first", File.ReadAllText(document.File.FullName));

            // Yes saves first.
            page.Workspace.Open(document.File);
            ScriptDocument again = page.Workspace.GetActive();
            Type(again, "!");
            Menu(page, "MenuFileClose");
            Answer(MessageBoxResult.Yes);
            Assert.Null(page.Workspace.Find(again.FullPath));
            Assert.Equal("first!", File.ReadAllText(again.File.FullName));
        }

        [Fact]
        public void TokenizerSplitsALineIntoItsKindsAndFindsThePieceUnderAColumn()
        {
            var parts = LineStateMap.Parse("set @n = 1.5 + #g; play $e(\"a b\") 'x // y");
            Assert.Equal(new[]
            {
                (SignificantType.Command, "set"), (SignificantType.LocalVariable, "@n"), (SignificantType.Operator, "="),
                (SignificantType.Number, "1.5"), (SignificantType.Operator, "+"), (SignificantType.GlobalVariable, "#g"),
                (SignificantType.Operator, ";"), (SignificantType.Command, "play"), (SignificantType.Event, "$e"),
                (SignificantType.Grouping, "("), (SignificantType.String, "\"a b\""), (SignificantType.Grouping, ")"),
                (SignificantType.String, "'x // y")
            }, parts.Select(part => (part.Type, part.Text)));
            Assert.Equal(SignificantType.comment, LineStateMap.Parse("  // note").Single().Type);
            Assert.Equal(SignificantType.Unknown, LineStateMap.Parse("a b")[1].Type);
            Assert.Equal(HighlightProperty.Error, LineStateMap.GetProperty(SignificantType.EventError));
            Assert.Equal(HighlightProperty.Default, LineStateMap.GetProperty(SignificantType.Unknown));

            // The hover lookup: a line of the document and the piece under a column.
            var map = new LineStateMap(new AvaloniaEdit.Document.TextDocument("a\nplay $e"));
            Assert.Null(map.A(3));
            Assert.Equal("$e", map.A(2).FindSegment(6).Text);
            Assert.Equal("play", map.A(2).FindSegment(2).Text);
        }

        /*
         * The hub's few answers, as the stand-in server gives them: the catalogue, one script with
         * its text at the current version, and the download count.
         */
        private sealed class HubServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            private readonly string before = Environment.GetEnvironmentVariable("CYVITRA_SERVER");
            public volatile int Version = 1, Downloads;

            public HubServer()
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                string address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                listener.Prefixes.Add(address + "/");
                listener.Start();
                Environment.SetEnvironmentVariable("CYVITRA_SERVER", address);
                Task.Run(async () =>
                {
                    while (true)
                    {
                        HttpListenerContext context = await listener.GetContextAsync();
                        string path = context.Request.Url!.AbsolutePath;
                        string entry = "{\"ID\":\"vol\",\"Title\":\"Volume\",\"Author\":\"me\",\"Slug\":\"vol\",\"Version\":" + Version;
                        string answer = path.EndsWith("/scripts") ? "[" + entry + "}]"
                            : path.EndsWith("/download") ? (++Downloads).ToString() : entry + ",\"Script\":\"print " + Version + "\"}";
                        context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(answer));
                        context.Response.Close();
                    }
                });
            }

            public void Dispose()
            {
                listener.Stop();
                Environment.SetEnvironmentVariable("CYVITRA_SERVER", before);
            }
        }
    }
}
