/*
 * Tracks open script documents by full path and keeps a tab control in step, using the same path
 * as the tab key. Every add or remove touches both the Files dictionary and Tabs together. Open
 * and NewDocument add documents and make them active. The two CloseDocument overloads either
 * reload from disk or close, and ask first when the editor differs from disk. Activate is the only
 * place that changes the selection, and it raises ActiveChanged with a null sender and null
 * arguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Avalonia.Controls;
using App.Views;
using App.Views2;
using CyviTra.UI.Generic;
using Views;
using MainWindow = App.Views.MainWindow;

namespace App.Model;

public class DocumentManager
{
	private readonly EntryListControl Tabs;

	private Dictionary<string, ScriptDocument> Files = new();
	private ScriptDocument? SelectedFile = null;

	/// <summary>
	/// Raised only when the selection actually moves to another open document.
	/// </summary>
	public EventHandler? ActiveChanged;

	public DocumentManager(EntryListControl tabs)
	{
		Tabs = tabs;
	}

	public ScriptDocument? Find(string filePath)
	{
		return Files.ContainsKey(filePath)
			       ? Files[filePath]
			       : null;
	}

	public ScriptDocument? FindByFile(FileInfo file)
	{
		return Find(ScriptDocument.GetFullPath(file));
	}

	public ScriptDocument[] GetAll()
	{
		return Files.Values.ToArray();
	}

	public bool Contains(FileInfo file)
	{
		return Files.ContainsKey(file.FullName);
	}

	/// <summary>
	/// Picks the first newscriptN.cmidi name that is neither open nor on disk. If newscript1 and
	/// newscript2 exist, it opens newscript3.
	/// </summary>
	public void NewDocument()
	{
		int number = 1;

		FileInfo newFile =
			new FileInfo(Path.Combine(MainWindow.ScriptsDirectoryPath,
			                          "newscript" + number + ".cmidi"));

		while(Files.ContainsKey(newFile.FullName) ||
		      newFile.Exists)
		{
			number += 1;

			newFile =
				new FileInfo(Path.Combine(MainWindow.ScriptsDirectoryPath,
				                          "newscript" + number + ".cmidi"));
		}

		Open(newFile);
	}

	public void Open(FileInfo file)
	{
		// Reads the file before the duplicate check, so a document that is already open still
		// causes a disk read.
		ScriptDocument scriptDocument =
			new ScriptDocument(file);

		//Already opened files
		if(Files.ContainsKey(scriptDocument.FullPath))
		{
			var existing = Files[scriptDocument.FullPath];
			Activate(existing);

			// With one argument this binds to the single-parameter overload. That overload asks
			// and, on Yes, reloads the file from disk, dropping the edits.
			if(!existing.IsSaved())
				CloseDocument(scriptDocument);
			return;
		}

		//Unsaved untouched file
		//Overwrite it.
		if(Files.Count == 1)
		{
			var first = SelectedFile!;

			if(!first.File.Exists &&
			   file.Exists &&
			   string.IsNullOrWhiteSpace(first.Document.GetEditorText()))
			{
				Files.Remove(first.FullPath);
				Tabs.RemoveEntry(first.FullPath);
			}
		}

		// Duplicates returned earlier, so Add cannot hit an existing key here.
		Files.Add(scriptDocument.FullPath, scriptDocument);
		Tabs.AddEntry(scriptDocument.FullPath, file.Name, file.FullName).ContextMenu =
			ScriptExplorerView.Instance.BuildScriptContextMenu(scriptDocument);

		Activate(scriptDocument);
	}

	/// <summary>
	/// Throws if the document is not open. When editor and disk match, it only activates the
	/// document. Otherwise Yes removes it and reopens it from disk, dropping the edits.
	/// </summary>
	public void CloseDocument(ScriptDocument scriptDocument)
	{
		ScriptDocument existing = Files[scriptDocument.FullPath];
		Activate(existing);

		if(!existing.IsSaved())
		{
			MessageBoxWindow.Create(
				"Do you with to continue?",
				"Unsaved Changes",
				new[] { MessageBoxResult.Yes, MessageBoxResult.No },
				result =>
				{
					switch(result)
					{
						case MessageBoxResult.Yes:
						{
							Files.Remove(existing.FullPath);
							Tabs.RemoveEntry(existing.FullPath);
							Open(scriptDocument.File);

							break;
						}
					}
				});
		}
	}

	public void CloseDocument(ScriptDocument scriptDocument, bool forceClose = false,
	                          bool disableAddNew = false)
	{
		if(!Files.ContainsKey(scriptDocument.FullPath))
			return;

		// The tab index is read before removal so the neighbour can be found. Closing B in A,B,C
		// selects A, and closing A selects B. When no documents remain, a new script is created
		// unless disableAddNew is set.
		Action closeFile = () =>
		{
			int index = Tabs.IndexOfEntry(scriptDocument.FullPath);
			Files.Remove(scriptDocument.FullPath);
			Tabs.RemoveEntry(scriptDocument.FullPath);

			// Closing a background tab leaves the current selection alone.
			if(SelectedFile == scriptDocument)
			{
				if(Files.Count > 0)
				{
					ScriptDocument nextFile =
						Files[Tabs.GetEntryKey(Math.Max(0, index - 1))];
					Activate(nextFile);
				}
				else if(!disableAddNew)
				{
					NewDocument();
				}
			}
		};

		if(forceClose ||
		   scriptDocument.IsSaved())
		{
			closeFile.Invoke();
			return;
		}

		// The dialog closes the document for either answer; Yes only saves it first, so No
		// discards the edits.
		MessageBoxWindow.Create(
			File.Exists(scriptDocument.File.FullName)
				? "Script " + scriptDocument.File.Name + " has unsaved changes.\nSave changes before closing?"
				: "Temporary script " + scriptDocument.File.FullName + " is not saved.\nSave changes before closing?",
			"Unsaved Changes",
			new[] { MessageBoxResult.Yes, MessageBoxResult.No },
			result =>
			{
				if(result == MessageBoxResult.Yes)
					scriptDocument.Save();

				closeFile.Invoke();
			});
	}

	public void SaveDocument(ScriptDocument file)
	{
		file.Save();
	}

	public void Activate(ScriptDocument scriptDocument)
	{
		if(!Files.ContainsKey(scriptDocument.FullPath))
			return;

		// Comparing by reference stops repeated activation from raising ActiveChanged again.
		if(SelectedFile == scriptDocument)
			return;

		SelectedFile = scriptDocument;

		Tabs.HighlightEntry(scriptDocument.FullPath);

		ActiveChanged?.Invoke(null, null);
	}

	public ScriptDocument? GetActive()
	{
		return SelectedFile;
	}
	
}
