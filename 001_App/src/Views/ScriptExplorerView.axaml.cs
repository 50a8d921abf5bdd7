/*
 * Backs the script editor panel: it wires menu and context-menu actions to a DocumentManager that
 * owns the open script documents, and it mirrors the scripts folder on disk as a tree. File
 * actions (open, save as, rename, delete) change the disk first, then close or reopen the matching
 * documents and rebuild the tree so the view matches the disk again. Script runs go through
 * AppMainWindow.Instance.ProModule, keyed by the script's path relative to the scripts folder, and
 * renames are passed on to PanelManager so that links held elsewhere follow. Log text flows
 * through AppendLog into a status line, a history string and an optional console window, and
 * LogThrottled keeps repeated messages off those sinks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Platform.Storage;
using Microsoft.VisualBasic.FileIO;
using CyviTra;
using CyviTra.Scripting;
using CyviTra.Scripting.ScriptParameters;
using CyviTra.UI.Generic;
using App.Model;
using App.Views;
using App.Views2;
using FileSystem = Microsoft.VisualBasic.FileIO.FileSystem;
using AppMainWindow = App.Views.MainWindow;

namespace Views
{
    public partial class ScriptExplorerView : UserControl
    {
        /// <summary>
        /// Shared static handle to the view; the tree builder reads its Foreground for every node
        /// it creates.
        /// </summary>
        public static ScriptExplorerView Instance;
        /// <summary>
        /// Owns the open ScriptDocuments and the active one; nearly every handler here goes through
        /// it.
        /// </summary>
        public DocumentManager Workspace;
        /// <summary>
        /// Maps a key plus modifier combination to an action; OnKeyDown uses it as the shortcut
        /// table.
        /// </summary>
        private Dictionary<KeyGesture, Action> shortcutKeys;
        private LogView? scriptConsole;

        /// <summary>
        /// Static, so every instance of the view reads the same theme object.
        /// </summary>
        public static HighlightTheme ExplorerState { get; private set; } = new HighlightTheme();

        public Random RandomSource = new Random();
        /// <summary>
        /// Full log history since the last clear; a console window opened later is filled from it,
        /// so it also shows lines logged before it existed.
        /// </summary>
        private string consoleText = ResourceKeys.Empty();
        /// <summary>
        /// Message text mapped to the time it was last written; LogThrottled uses it to suppress
        /// repeats.
        /// </summary>
        private Dictionary<string, DateTime> decayingTimes = new Dictionary<string, DateTime>();

        /// <summary>
        /// The report view whose popup is showing; SetActiveEngine hides it before it replaces it.
        /// </summary>
        public static ErrorReportView ActiveScriptEngine = null;

        public ScriptExplorerView()
        {
            Instance = this;
            InitializeComponent();
            Workspace = new DocumentManager(ScriptToolbarControl);
            Workspace.ActiveChanged += Workspace_CurrentDocumentChanged;
            ScriptToolbarControl.EntryClicked += DocumentActivate;
            ScriptToolbarControl.EntryActionRequested += DocumentClose;
            AppMainWindow.TabChanging += OnTabChanged;
            Directory.CreateDirectory(AppMainWindow.ScriptsDirectoryPath);
            ExplorerGridView(SettingsManager.CurrentSettings.ScriptExplorerVisible);
            ToolbarGridView(SettingsManager.CurrentSettings.ScriptDebugBarVisible);
            RefreshFiletree();
            OpenFile();
            UriRouter.ScriptRequested += OnScriptRequested;
        }

        private void OnScriptRequested(object o, EventArgs p)
        {
            // The hub ID of a shared script follows the script prefix in the link's host; the
            // install prompt opens for a script the hub knows.
            var data = ScriptHub2.FetchScript(((Uri)o).Host.Substring(ResourceKeys.ScriptHostPrefix().Length), false);
            if (data != null)
                new ScriptInfoView(data);
        }

        private void OnKeyDown(object o, KeyEventArgs e)
        {
            // Avalonia's KeyGesture compares by key and modifiers, so a gesture built fresh from
            // the event finds the matching entry in the table.
            KeyGesture shortcut = new KeyGesture(e.Key, e.KeyModifiers);
            if (shortcutKeys.TryGetValue(shortcut, out Action? action))
            {
                action.Invoke();
                // Marking the event handled keeps the same keystroke from also reaching the editor
                // or parent controls.
                e.Handled = true;
            }
        }
        private void OnMenuFileNewClick(object? o, RoutedEventArgs? e)
        {
            Workspace.NewDocument();
        }
        private async void OnMenuFileOpenClick(object? o, RoutedEventArgs e)
        {
            IStorageProvider storageProvider = AppMainWindow.Instance.StorageProvider;
            // Several files can be picked at once; each one is checked and opened on its own
            // below.
            IReadOnlyList<IStorageFile> result = await storageProvider.OpenFilePickerAsync(new()
            {
                Title = ResourceKeys.FilePickerOpenCoyoteScriptFiles(),
                AllowMultiple = true,
                SuggestedStartLocation = await AppMainWindow.Instance.StorageProvider
                    .TryGetFolderFromPathAsync(AppMainWindow.ScriptsDirectoryPath),
                FileTypeFilter = [
                    new(ResourceKeys.FilePickerScriptFiles())
                    {
                        // The filter gives the pattern, Apple type identifier and MIME type
                        // together, so the picker can filter on each platform.
                        Patterns = [ResourceKeys.FilePickerScriptFilePattern()],
                        AppleUniformTypeIdentifiers = [ResourceKeys.FilePickerScriptFileAppleUTI()],
                        MimeTypes = [ResourceKeys.FilePickerScriptFileMIME()]
                    }
                ]
            });
            if (result.Count > 0)
            {
                foreach (IStorageFile file in result)
                {
                    // The picker returns a URI whose path is percent-escaped, so "My%20Script"
                    // must become "My Script" before FileInfo can find the file.
                    var f = new FileInfo(Uri.UnescapeDataString(file.Path.AbsolutePath));
                    // Files that no longer exist or lack the script extension are skipped without
                    // a message; the rest open as documents.
                    if (f.Exists && f.FullName.EndsWith(ResourceKeys.FilePickerScriptFileExtension()))
                        Workspace.Open(f);
                }
            }
        }
        private void OnMenuFileCloseClick(object? o, RoutedEventArgs e)
        {
            // Does nothing when no document is active.
            if (Workspace.GetActive() != null)
                Workspace.CloseDocument(Workspace.GetActive(), false, false);
        }
        private void OnMenuFileSaveClick(object? o, RoutedEventArgs? p)
        {
            SaveActiveScript();
        }
        private async void OnMenuFileSaveAsClick(object? o, RoutedEventArgs e)
        {
            // Save As needs an active document whose text it copies.
            ScriptDocument? document = Workspace.GetActive();
            if (document == null)
                return;

            IStorageProvider storageProvider = AppMainWindow.Instance.StorageProvider;
            // The picker opens in the current file's folder with its name filled in, so an
            // accepted default writes next to the original.
            IStorageFile? result = await storageProvider.SaveFilePickerAsync(new()
            {
                Title = ResourceKeys.FilePickerSaveCoyoteScriptFile(),
                SuggestedStartLocation = await AppMainWindow.Instance.StorageProvider
                    .TryGetFolderFromPathAsync(document.File.DirectoryName),
                SuggestedFileName = document.File.Name,
                DefaultExtension = ResourceKeys.FilePickerScriptFileExtension()
            });
            if (result != null)
            {
                // Save as file
                FileInfo f = new FileInfo(Uri.UnescapeDataString(result.Path.AbsolutePath));
                // A chosen name without the script extension makes the whole operation do nothing.
                if (f.FullName.EndsWith(ResourceKeys.FilePickerScriptFileExtension()))
                {
                    // The text goes into a new document bound to the chosen path and is saved
                    // there; then the original document is closed and the copy is opened, so the
                    // editor now points at the new file.
                    ScriptDocument copy = new ScriptDocument(f);
                    copy.Document.SetEditorText(document.Document.GetEditorText());
                    copy.Save();
                    Workspace.CloseDocument(document, true, true);
                    Workspace.Open(copy.File);
                    // The tree is rebuilt because a new file may now exist on disk.
                    RefreshView();
                    RefreshFiletree();
                }
            }
        }
        private void OnMenuFileSaveAllClick(object? o, RoutedEventArgs? e)
        {
            // Saves every open document, not just the active one, and rebuilds the tree once at
            // the end.
            foreach (ScriptDocument i in Workspace.GetAll())
            {
                i.Save();
            }
            RefreshView();
            RefreshFiletree();
        }
        private void OnMenuFileRenameClick(object? o, RoutedEventArgs e)
        {
            FileRename(Workspace.GetActive()?.File);
        }
        private void OnMenuFileDeleteClick(object? o, RoutedEventArgs e)
        {
            ConfirmDeleteFile(Workspace.GetActive()?.File);
        }
        private void OnMenuFileParametersClick(object? o, RoutedEventArgs? p)
        {
            // Parameters are looked up by the script's display path, the same key that Execute
            // uses.
            string scriptPath = Workspace.GetActive().GetDisplayPath();
            // Only parameters under the Configuration condition count; with none, the user sees a
            // message box in place of an empty dialog.
            if (AppMainWindow.Instance.ProModule.Runner.GetParameters(scriptPath, ScriptParameterCondition.Configuration).Count == 0)
            {
                MessageBoxWindow.Create(ResourceKeys.NoScriptParametersMessage(), ResourceKeys.NoScriptParametersTitle(), [MessageBoxResult.Ok], null);
                return;
            }
            new ScriptParameterDialog(ResourceKeys.ScriptParametersTitlePrefix() + scriptPath, scriptPath).ShowWindow();
        }
        private void OnMenuFileRefreshClick(object? o, RoutedEventArgs? p)
        {
            RefreshView();
        }
        private void OnMenuViewScriptHubClick(object? o, RoutedEventArgs e)
        {
            new ScriptHubView(null).Show();
        }
        private void OnMenuEditUndoClick(object? o, RoutedEventArgs e)
        {
            // The edit commands act on the editor of the active document and do nothing when no
            // document is open.
            Workspace.GetActive()?.Document.editor.Undo();
        }
        private void OnMenuEditRedoClick(object? o, RoutedEventArgs e)
        {
            Workspace.GetActive()?.Document.editor.Redo();
        }
        private void OnMenuEditCutClick(object? o, RoutedEventArgs e)
        {
            Workspace.GetActive()?.Document.editor.Cut();
        }
        private void OnMenuEditCopyClick(object? o, RoutedEventArgs e)
        {
            Workspace.GetActive()?.Document.editor.Copy();
        }
        private void OnMenuEditPasteClick(object? o, RoutedEventArgs e)
        {
            Workspace.GetActive()?.Document.editor.Paste();
        }
        private void OnMenuRunVerifyClick(object? o, RoutedEventArgs e)
        {
            // Runs the script as it is now known to the runner, with no input data, marked as a
            // manual run; the editor's unsaved text is not written first.
            Dictionary<string, object?> data = new Dictionary<string, object?>();
            AppMainWindow.Instance.ProModule.ExecuteScriptWithTrigger(Workspace.GetActive().GetDisplayPath(), data, ResourceKeys.ManualExecutionSource(), ScriptTriggerType.Manual);
        }
        private void OnMenuRunCommitClick(object? o, RoutedEventArgs e)
        {
            // Unlike the plain run, this writes the editor text to disk and rebuilds the tree
            // before it runs, so the run sees the current text.
            SaveActiveScript();
            RefreshFiletree();
            Dictionary<string, object?> data = new Dictionary<string, object?>();
            AppMainWindow.Instance.ProModule.ExecuteScriptWithTrigger(Workspace.GetActive().GetDisplayPath(), data, ResourceKeys.ManualExecutionSource(), ScriptTriggerType.Manual);
        }
        private void OnMenuRunStartDebugClick(object? o, RoutedEventArgs e)
        {
        }
        private void OnMenuRunStopDebugClick(object? o, RoutedEventArgs e)
        {
        }
        private void OnMenuRunStepDebugClick(object? o, RoutedEventArgs e)
        {
        }
        private void OnMenuRunStepIntoDebugClick(object? o, RoutedEventArgs e)
        {
        }
        private void OnMenuRunStepOutDebugClick(object? o, RoutedEventArgs e)
        {
        }
        private void OnMenuEditClearConsoleClick(object? o, RoutedEventArgs? e)
        {
            // Clears all three log sinks (the status line, the stored history and any open
            // console) so none of them shows old lines later.
            StatusTextBox.Text = ResourceKeys.Empty();
            consoleText = ResourceKeys.Empty();
            scriptConsole?.ClearText();
        }
        private void OnMenuViewConsoleClick(object? o, RoutedEventArgs e)
        {
            // Any open console is closed first, so only one console window is live; the new one is
            // filled from the stored history.
            scriptConsole?.CloseWindow();
            scriptConsole = new LogView(ResourceKeys.ConsoleWindowTitle(), int.MaxValue, null);
            scriptConsole.ShowWindow();
            scriptConsole.SetText(consoleText);
        }
        private void OnMenuViewScriptExplorerClick(object? o, RoutedEventArgs e)
        {
            // Flip-flop the explorer view.
            SettingsManager.CurrentSettings.ScriptExplorerVisible = !SettingsManager.CurrentSettings.ScriptExplorerVisible;
            // The new value is stored in the settings before the layout changes, so the choice
            // lasts beyond this toggle.
            ExplorerGridView(SettingsManager.CurrentSettings.ScriptExplorerVisible);
        }
        private void OnMenuViewScriptDebugBarClick(object? o, RoutedEventArgs e)
        {
            // Flip-flop the debug bar view.
            SettingsManager.CurrentSettings.ScriptDebugBarVisible = !SettingsManager.CurrentSettings.ScriptDebugBarVisible;
            // The "debug bar" toggle shows or hides the status text box.
            ToolbarGridView(SettingsManager.CurrentSettings.ScriptDebugBarVisible);
        }
        private void OnMenuHelpCommunityScriptsClick(object? o, RoutedEventArgs e)
        {
            // Moves to the first main tab, then selects index 3 of mainTabs.
            AppMainWindow.Instance.MainTabs.SelectedIndex = 0;
            MainWindow.Instance.mainTabs.SelectedIndex = 3;
        }

        private void OpenFile()
        {
            // Opens the first command-line argument when it is an existing file whose extension
            // matches exactly (case-sensitive); any other argument, or none at all, gives a new
            // blank document.
            if (Program.Args.Length > 0)
            {
                FileInfo f = new FileInfo(Program.Args[0]);
                if (f is { Exists: true, Extension: var extension } && extension == ResourceKeys.FilePickerScriptFileExtension())
                {
                    Workspace.Open(f);
                    return;
                }
                else
                {
                    Workspace.NewDocument();
                    return;
                }
            }

            Workspace.NewDocument();
        }
        private void ExplorerGridView(bool show)
        {
            // Hiding sets the explorer column to zero width, and showing restores the 0.15 star
            // width that the layout declares.
            if (!show)
                this.BodyGrid.ColumnDefinitions[2].Width = new(0);
            else
                this.BodyGrid.ColumnDefinitions[2].Width = new(0.15, GridUnitType.Star);

            // The menu checkmark is kept in step with the panel so the next click flips the right
            // way.
            ExplorerMenuItem.IsChecked = show;
            this.ExplorerPanel.IsVisible = show;
            this.ExplorerSplitter.IsVisible = show;
        }
        private void ToolbarGridView(bool show)
        {
            // This only shows or hides the status line; log text is still stored while it is
            // hidden.
            StatusTextBox.IsVisible = show;
            DebugBarMenuItem.IsChecked = show;
        }
        private void RefreshFiletree()
        {
            // Save the state of expanded items
            List<string?> expandedItems = new();
            // Only top-level nodes are checked, so after a rebuild only top-level folders come
            // back expanded; nested folders start collapsed.
            foreach (object item in ExplorerTree.Items)
            {
                TreeViewItem i = (TreeViewItem)item;
                if (i.IsExpanded)
                {
                    // The Tag holds the node's full path, which stays the same across rebuilds,
                    // while the node objects do not.
                    expandedItems.Add(i.Tag as string);
                }
            }
            
            // Reset the tree and re-expand items
            ExplorerTree.Items.Clear();
            // The tree is rebuilt from the disk on every refresh instead of being patched.
            PopulateFiletree();
            
            foreach (object item in ExplorerTree.Items)
            {
                TreeViewItem i = (TreeViewItem)item;
                if (expandedItems.Contains(i.Tag as string))
                    i.IsExpanded = true;
            }
        }

        private void PopulateFiletree()
        {
            DirectoryInfo scriptsDir = new DirectoryInfo(AppMainWindow.ScriptsDirectoryPath);
            // With no scripts folder the tree just stays empty.
            if (!scriptsDir.Exists) return;
            DrawTreeRecursively(scriptsDir, null);
        }

        private void DrawTreeRecursively(DirectoryInfo t, TreeViewItem? parentNode)
        {
            // First fill all the directories
            DirectoryInfo[] directories = t.GetDirectories();
            foreach (DirectoryInfo i in directories)
            {
                TreeViewItem node = new();
                // The node color comes from the static Instance, not from this object.
                node.Foreground = Instance.Foreground;
                node.Header = i.Name;
                
                if (parentNode == null)
                    ExplorerTree.Items.Add(node);
                else
                    parentNode.Items.Add(node);
                
                // The folder's full path is stored in Tag so RefreshFiletree can match expanded
                // folders again after a rebuild.
                node.Tag = i.FullName;
                DrawTreeRecursively(i, node);
                node.ContextMenu = UIContextMenuDir(i);
            }
            // Next handle the files
            FileInfo[] files = t.GetFiles();
            // Every file in the folder is listed, whatever its extension.
            foreach (FileInfo i in files)
            {
                TreeViewItem node = new TreeViewItem()
                {
                    Foreground = Instance.Foreground,
                    Header = i.Name
                };
                if (parentNode == null)
                    ExplorerTree.Items.Add(node);
                else
                    parentNode.Items.Add(node);
                
                // A double-click opens the file through OpenScript, which reads the path back from
                // Tag.
                node.DoubleTapped += OpenScript;
                node.Tag = i.FullName;
                node.ContextMenu = UIContextMenuFile(i);
            }
        }

        private ContextMenu UIContextMenuFile(FileInfo file)
        {
            ContextMenu menu = new ContextMenu();
            // Each action captures this FileInfo, so the menu always acts on the file it was built
            // for.
            ControlExtensions2.AddMenuItem(menu, ResourceKeys.UIFiletreeOpen(), () =>
            {
                Workspace.Open(file);
            });
            ControlExtensions2.AddMenuItem(menu, ResourceKeys.UIFiletreeExecute(), () =>
            {
                // Execute is given the path relative to the scripts folder with the first returned
                // character dropped; the same name form is used in BuildScriptContextMenu and
                // FileRename.
                string scriptName =
                    NameNormalizer.MakeRelativePath(file.FullName, new DirectoryInfo(AppMainWindow.ScriptsDirectoryPath).FullName).Substring(1);
                AppMainWindow.Instance.ProModule.ExecuteScriptWithTrigger(scriptName, null, ResourceKeys.ManualExecutionSource(), ScriptTriggerType.Manual);
            });
            // The label adds a shortcut hint that depends on the platform, checked each time the
            // menu is built.
            ControlExtensions2.AddMenuItem(menu, ResourceKeys.UIFiletreeShowInExplorer() + (OperatingSystem.IsMacOS() ? ResourceKeys.UIFiletreeKeyboardShortcutMac() : ResourceKeys.UIFiletreeKeyboardShortcutOther()), () =>
            {
                ProcessHelper.LaunchExternalTarget(file.FullName, false);
            });
            ControlExtensions2.AddMenuItem(menu, ResourceKeys.UIFiletreeRename(), () =>
            {
                FileRename(file);
            });
            ControlExtensions2.AddMenuItem(menu, ResourceKeys.UIFiletreeDelete(), () =>
            {
                ConfirmDeleteFile(file);
            });
            return menu;
        }
        /// <summary>
        /// Folders get only reveal and delete; their contents are opened from their own nodes.
        /// </summary>
        private ContextMenu UIContextMenuDir(DirectoryInfo dir)
        {
            ContextMenu menu = new ContextMenu();
            ControlExtensions2.AddMenuItem(menu, ResourceKeys.UIFiletreeShowInExplorer() + (OperatingSystem.IsMacOS() ? ResourceKeys.UIFiletreeKeyboardShortcutMac() : ResourceKeys.UIFiletreeKeyboardShortcutOther()), () =>
            {
                ProcessHelper.LaunchExternalTarget(dir.FullName, false);
            });
            ControlExtensions2.AddMenuItem(menu, ResourceKeys.UIFiletreeDelete(), () =>
            {
                DirDelete(dir);
            });
            return menu;
        }
        /// <summary>
        /// Builds the menu for one open document; every action is bound to that document object,
        /// not to whichever document is active.
        /// </summary>
        public ContextMenu BuildScriptContextMenu(ScriptDocument document)
        {
            ContextMenu menu = new ContextMenu();
            ControlExtensions2.AddMenuItem(menu, ResourceKeys.UIFiletreeExecute(), () =>
            {
                string scriptName =
                    NameNormalizer.MakeRelativePath(document.File.FullName, new DirectoryInfo(AppMainWindow.ScriptsDirectoryPath).FullName).Substring(1);
                AppMainWindow.Instance.ProModule.ExecuteScriptWithTrigger(scriptName, null, ResourceKeys.ManualExecutionSource(), ScriptTriggerType.Manual);
            });
            ControlExtensions2.AddMenuItem(menu, ResourceKeys.UIFiletreeClose(), () =>
            {
                Workspace.CloseDocument(document, false, false);
            });
            ControlExtensions2.AddMenuItem(menu, ResourceKeys.UIFiletreeCloseAll(), () =>
            {
                // Closes every open document except this one.
                foreach (ScriptDocument existingInstance in Workspace.GetAll())
                {
                    if (!ReferenceEquals(existingInstance, document))
                        Workspace.CloseDocument(existingInstance, false, false);
                }
            });
            ControlExtensions2.AddMenuItem(menu, ResourceKeys.UIFiletreeShowInExplorer() + (OperatingSystem.IsMacOS() ? ResourceKeys.UIFiletreeKeyboardShortcutMac() : ResourceKeys.UIFiletreeKeyboardShortcutOther()), () =>
            {
                ProcessHelper.LaunchExternalTarget(document.File.FullName, false);
            });
            ControlExtensions2.AddMenuItem(menu, ResourceKeys.UIDocumentOpen(), () =>
            {
                Workspace.Open(document.File);
            });
            ControlExtensions2.AddMenuItem(menu, ResourceKeys.UIFiletreeSave(), () =>
            {
                Workspace.SaveDocument(document);
            });
            ControlExtensions2.AddMenuItem(menu, ResourceKeys.UIFiletreeSaveAndRefresh(), () =>
            {
                Workspace.SaveDocument(document);
                RefreshView();
            });
            // The display path is the key that translations store in Settings.Script.
            ControlExtensions2.AddMenuItem(menu, ResourceKeys.UIFiletreeShowTranslation(), () =>
            {
                ShowScriptTranslation(document.GetDisplayPath());
            });
            ControlExtensions2.AddMenuItem(menu, ResourceKeys.UIFiletreeRename(), () =>
            {
                FileRename(document.File);
            });
            ControlExtensions2.AddMenuItem(menu, ResourceKeys.UIFiletreeDelete(), () =>
            {
                ConfirmDeleteFile(document.File);
            });
            return menu;
        }
        private void OnTabChanged(object o, EventArgs p)
        {
            // The tree is rebuilt only when the scripting tab is current, so disk changes show up
            // when the user comes back to it.
            if (AppMainWindow.GetCurrentTab() == AppMainWindow.TabPage.scripting)
                RefreshFiletree();
        }
        private void OpenScript(object o, RoutedEventArgs p)
        {
            // The sender is a file node, whose Tag holds the full path set in DrawTreeRecursively.
            FileInfo f = new FileInfo((o as TreeViewItem).Tag as string);
            Workspace.Open(f);
        }
        private void DocumentActivate(object o, EventArgs p)
        {
            // The sender here is a document key string, not a control; unknown keys are ignored.
            ScriptDocument? doc = Workspace.Find((string)o);
            if (doc != null)
                Workspace.Activate(doc);
        }
        private void DocumentClose(object o, EventArgs p)
        {
            ScriptDocument? doc = Workspace.Find((string)o);
            if (doc != null)
                Workspace.CloseDocument(doc, false, false);
        }
        private void Workspace_CurrentDocumentChanged(object o, EventArgs p)
        {
            // The editor host holds exactly one child: the editor control of the active document.
            EditorHost.Children.Clear();
            EditorHost.Children.Add(Workspace.GetActive().Document);
        }
        private void ShowScriptTranslation(string script)
        {
            // Moves to main tab index 1 first so the highlighted translation is on screen.
            AppMainWindow.Instance.MainTabs.SelectedIndex = 1;
            foreach (Translation translation in Translation.All)
            {
                // Only the first translation that runs this script by exact path match is shown.
                if (translation.Settings.ExecutionType == TranslationExecutionType.SCRIPT && translation.Settings.Script == script)
                {
                    // A collapsed parent folder is expanded, or the item could not be scrolled
                    // into view.
                    if (translation.Folder != null && !translation.Folder.Expander.IsExpanded)
                        translation.Folder.Header.SetExpanded(true);
                    translation.InputHandler.SetHighlighted(true);
                    ItemListView.ScrollItemIntoView(translation.InputHandler);
                    translation.Schedule(0);
                    return;
                }
            }
            // With no match, a new translation is created and linked to the script, so this action
            // always ends with a highlighted translation.
            Translation created = ItemListView.AddPanelItem(null);
            created.Settings.ExecutionType = TranslationExecutionType.SCRIPT;
            created.Settings.Script = script;
            created.InputHandler.SetHighlighted(true);
        }
        private void FileRename(FileInfo? file)
        {
            // Does nothing when the file is missing or already gone from disk.
            if (file == null || !File.Exists(file.FullName))
                return;

            StackPanel panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(10, 0, 10, 0),
                Width = 450,
                Height = 75
            };
            // The box starts with the full path, so the user can move the file to another folder
            // by editing the folder part as well.
            TextBox nameBox = new TextBox
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Width = 375,
                Text = file.FullName
            };
            panel.Children.Add(nameBox);
            Button confirmButton = new Button
            {
                Content = ResourceKeys.RenameDialogConfirm(),
                Width = 40,
                Height = 20,
                Margin = new Thickness(10, 0, 0, 0)
            };
            panel.Children.Add(confirmButton);

            FloatingWindow dialog = new FloatingWindow(panel, ResourceKeys.RenameDialogTitle(), true, true);
            dialog.Display();
            // The button and the Enter key do the same thing: rename, then close the dialog.
            confirmButton.Click += (s, e) =>
            {
                FileRename(file, nameBox.Text);
                dialog.Close();
            };
            nameBox.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    FileRename(file, nameBox.Text);
                    dialog.Close();
                }
            };
            nameBox.Focus();
            // Selects only the name part without its extension; for a 30-character path with a
            // 10-character name ending in ".cmidi", the selection runs from 20 to 24.
            nameBox.SelectionStart = file.FullName.Length - file.Name.Length;
            nameBox.SelectionEnd = nameBox.SelectionStart + file.Name.Length - file.Extension.Length;
        }
        private void FileRename(FileInfo file, string newPath)
        {
            // The script extension is added if missing, so typing "foo" becomes "foo" plus the
            // extension.
            if (!newPath.EndsWith(ResourceKeys.FilePickerScriptFileExtension()))
                newPath += ResourceKeys.FilePickerScriptFileExtension(); // ensure file extension.
            var destination = new FileInfo(newPath);
            // An existing target is never overwritten; the user is told and nothing changes.
            if (destination.Exists)
            {
                MessageBoxWindow.Create(
                    ResourceKeys.UIMainScriptOverwriteCancel(),
                    ResourceKeys.Empty(),
                    [MessageBoxResult.Ok],
                    null);
                return;
            }

            // File context object.
            var file_d = Workspace.FindByFile(file);

            // An open document is saved, then closed, before the copy, so the copied file holds
            // its latest text and no document points at the old path.
            if (file_d != null)
            {
                // Save the file before renaming it.
                Workspace.SaveDocument(file_d);

                // Close the existing context immediately.
                Workspace.CloseDocument(file_d, true, true);
            }

            // Set up destination path.
            if (destination.Directory is { Exists: false })
                destination.Directory.Create();

            // Copy/rename the file.
            file.CopyTo(destination.FullName);
            // The move is a copy followed by a delete of the source; the document is reopened at
            // the new path only if it was open before.
            file.Delete();

            // Follow the rename operation
            if (file_d != null) Workspace.Open(destination);

            // Refresh the file listing
            // File systems are complex, so just actively display what we know about the operation. 
            RefreshFiletree();

            // Both names are made relative to the scripts folder, with the first returned
            // character dropped, so they match the names that Execute uses; PanelManager then
            // moves references from the old name to the new one.
            string relativePath = NameNormalizer.MakeRelativePath(file.FullName, AppMainWindow.ScriptsDirectoryPath);
            string oldName = relativePath.Substring(1, relativePath.Length - 1);
            relativePath = NameNormalizer.MakeRelativePath(destination.FullName, AppMainWindow.ScriptsDirectoryPath);
            string newName = relativePath.Substring(1, relativePath.Length - 1);
            PanelManager.RenameScript(oldName, newName);
        }
        public void RefreshView()
        {
        }
        private void SaveActiveScript()
        {
            // With no active document nothing is saved, but the tree is still rebuilt.
            Workspace.GetActive()?.Save();
            RefreshView();
            RefreshFiletree();
        }
        /// <summary>
        /// Deletes only after the user answers Yes; the check runs again inside the callback, where
        /// any open document for the file is closed first so it does not hold the removed path.
        /// </summary>
        public void ConfirmDeleteFile(FileInfo? file)
        {
            if (file == null || !file.Exists)
                return;

            MessageBoxWindow.Create(
                ResourceKeys.UIFiletreeDeleteConfirm() +
                file.Name + ResourceKeys.UIFiletreeDeleteConfirmEndText(), ResourceKeys.UIFiletreeDeleteTitle(),
                [MessageBoxResult.Yes, MessageBoxResult.No], 
                delegate(MessageBoxResult a)
            {
                if (a == MessageBoxResult.Yes)
                {
                    ScriptDocument? instance = Workspace.Find(file.FullName);
                    if (instance != null)
                    {
                        Workspace.CloseDocument(instance, true, false);
                    }
                    try
                    {
                        // On Windows the file goes to the recycle bin through the Visual Basic file
                        // API with its dialogs shown (elsewhere that API has no dialogs, and the file
                        // is deleted); any exception, including the one that API raises when the
                        // user cancels its dialog, is swallowed, and the tree is refreshed either way.
                        if (OperatingSystem.IsWindows())
                            FileSystem.DeleteFile(file.FullName, UIOption.AllDialogs, RecycleOption.SendToRecycleBin);
                        else
                            file.Delete();
                    }
                    catch (Exception)
                    {
                        
                    } // Probably can't delete in some circumstances(?)
                    // Refresh the file listing
                    // File systems are complex, so just actively display what we know about the operation. 
                    RefreshView();
                    RefreshFiletree();
                }
            });
        }
        private void DirDelete(DirectoryInfo dir)
        {
            if (!dir.Exists)
                return;

            // All files under the folder, however deep, are gathered up front; their count goes in
            // the prompt and the list is used to close open documents.
            var files = dir.GetFiles(ResourceKeys.Empty(), System.IO.SearchOption.AllDirectories);
            MessageBoxWindow.Create(
                ResourceKeys.UIFolderDeleteConfirm() +
                files.Length.ToString() + ResourceKeys.UIFolderDeleteConfirmEndText(),
                ResourceKeys.UIFolderDeleteTitle(), 
                [MessageBoxResult.Yes, MessageBoxResult.No],
                delegate(MessageBoxResult a)
            {
                if (a == MessageBoxResult.Yes)
                {
                    // Documents open inside the folder are closed before the folder is removed.
                    foreach (FileInfo t in files) {
                        ScriptDocument? instance = Workspace.Find(t.FullName);

                        // Close any open document inside the folder.
                        if (instance != null) Workspace.CloseDocument(instance, true, false);
                    }
                    try
                    {
                        // The whole folder goes to the recycle bin on Windows and is deleted
                        // elsewhere; as with files, failures are swallowed and the tree still
                        // refreshes.
                        if (OperatingSystem.IsWindows())
                            FileSystem.DeleteDirectory(dir.FullName, UIOption.AllDialogs, RecycleOption.SendToRecycleBin);
                        else
                            dir.Delete(true);
                    }
                    catch (Exception)
                    {
                        
                    } // Probably can't delete in some circumstances(?)
                    // Refresh the file listing
                    // File systems are complex, so just actively display what we know about the operation. 
                    RefreshView();
                    RefreshFiletree();
                }
            });
        }
        public void AppendLog(string text)
        {
            // The status line shows only the latest message, while the history and any open
            // console get every line.
            StatusTextBox.Text = text;
            consoleText = consoleText + text + ResourceKeys.NewLine();
            scriptConsole?.AppendLine(text);
        }

        public void LogThrottled(string text, TimeSpan? decay = null)
        {
            // Invoke runs the body on the UI thread and waits for it, so the dictionary and the
            // text box are only touched from that thread even when callers are on other threads.
            Avalonia.Threading.Dispatcher.UIThread.Invoke(() =>
            {
                // Defaults to ten seconds when the caller gives no window.
                decay ??= TimeSpan.FromSeconds(10);

                // With the default window, a message logged at 0 s is written, a repeat at 4 s is
                // dropped, and one at 12 s is written again and its time reset.
                if (decayingTimes.TryGetValue(text, out DateTime lastRecorded))
                {
                    if (DateTime.Now - lastRecorded < decay.Value)
                        return;

                    decayingTimes.Remove(text);
                }

                AppendLog(ResourceKeys.DecayLogErrorPrefix() + text);
                decayingTimes.Add(text, DateTime.Now);
            });
        }

        public static void LogException(Exception e, string action)
        {
        }

        public static void SetActiveEngine(ErrorReportView engine)
        {
            // Hides the earlier popup first, so at most one popup shown through here is open at a
            // time.
            if (ActiveScriptEngine != null)
                ActiveScriptEngine.HideReportPopup(); // Close out any open ones.
            ActiveScriptEngine = engine; // Store this newly created object as the most recent one.
            engine.ShowReportPopup(); // Display it.
        }
    }
}
