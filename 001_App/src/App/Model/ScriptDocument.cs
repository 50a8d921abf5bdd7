/*
 * Binds one script file on disk to an editor control. The constructor loads the file's text right
 * away. Save writes the editor text back, and IsSaved re-reads the file on every call to compare.
 * A file not yet on disk counts as saved only while the editor is blank.
 */
using System.IO;
using App.Views;
using Views;
using MainWindow = App.Views.MainWindow;

namespace App.Model;

public class ScriptDocument
{
	public readonly FileInfo File;
	public readonly string FullPath;

	public ScriptEditorControl Document = new();

	public ScriptDocument(FileInfo file)
	{
		File = file;
		FullPath = GetFullPath(file);
		Load();
	}

	public static string GetFullPath(FileInfo file) => file.FullName;
	
	public string GetDisplayPath()
	{
		// Drops the first character of the normalised path before display.
		string path = global::A.NameNormalizer.a(this.File.FullName, MainWindow.ScriptsDirectoryPath);
		return path[1..path.Length];
	}

	public void Load()
	{
		// A file that does not exist yet leaves the editor in its initial state.
		if(!System.IO.File.Exists(File.FullName))
			return;

		Document.SetEditorText(System.IO.File.ReadAllText(File.FullName));
	}

	public void Save()
	{
		System.IO.File.WriteAllText(File.FullName, Document.GetEditorText());
	}

	public bool IsSaved()
	{
		string contents = Document.GetEditorText();

		if(!System.IO.File.Exists(File.FullName))
			return string.IsNullOrWhiteSpace(contents);
        
		string sys = System.IO.File.ReadAllText(File.FullName);
        
		// An exact string comparison, so any difference in whitespace or line endings counts as
		// unsaved.
		return contents == sys;
	}
}
