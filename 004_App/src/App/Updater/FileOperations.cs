/*
 * Copies directory trees and moves files or folders to the recycle bin or Trash. On Windows the
 * Visual Basic FileSystem helpers do the recycling, and on macOS an osascript call asks Finder to
 * delete the path. On any other platform both delete methods return without doing anything and
 * without raising an error.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace App.Updater;

public static class FileOperations
{
    /// <summary>
    /// Copy a directory and all of its contents.
    /// </summary>
    /// <param name="sourceDir">The directory to copy.</param>
    /// <param name="targetDir">The directory to copy to.</param>
    /// <param name="overwrite">Overwrite/Merge existing files?</param>
    public static void CopyDirectory(DirectoryInfo sourceDir, DirectoryInfo targetDir, bool overwrite)
    {
        // Subfolders are created and filled depth first before this level's files are copied, but
        // targetDir itself is never created, so the caller must make sure it exists before the
        // first call.
        foreach (var subDir in sourceDir.GetDirectories())
        {
            var subTarget = new DirectoryInfo(Path.Combine(targetDir.FullName, subDir.Name));
            if (!subTarget.Exists) subTarget.Create();
            CopyDirectory(subDir, subTarget, overwrite);
        }
        foreach (var file in sourceDir.GetFiles())
        {
            // With overwrite false, CopyTo throws when the target file already exists, so a merge
            // into a folder with a clashing file stops at that file.
            file.CopyTo(Path.Combine(targetDir.FullName, file.Name), overwrite);
        }
    }

    /// <summary>
    /// Sends the specified file to the recycling bin.
    /// </summary>
    /// <param name="file">The file to recycle.</param>
    public static void DeleteFileToTrash(FileInfo file)
    {
        if (OperatingSystem.IsWindows())
        {
            // OnlyErrorDialogs means no progress or confirmation UI is shown, and a dialog appears
            // only if the delete fails.
            Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(file.FullName, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
        }
        else if (OperatingSystem.IsMacOS())
        {
            SendToMacTrash(file.FullName);
        }
    }

    /// <summary>
    /// Sends the specified folder to the recycling bin.
    /// </summary>
    /// <param name="folder">The folder to recycle.</param>
    public static void DeleteDirectoryToTrash(DirectoryInfo folder)
    {
        if (OperatingSystem.IsWindows())
        {
            Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(folder.FullName, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
        }
        else if (OperatingSystem.IsMacOS())
        {
            SendToMacTrash(folder.FullName);
        }
    }

    /// <summary>
    /// The path is passed as its own argv item and read as item 1 of argv, so it never becomes part
    /// of the script text. The osascript process is started and not waited on, so this returns
    /// before Finder has finished, and a failure is not reported to the caller.
    /// </summary>
    private static void SendToMacTrash(string path)
    {
        var startInfo = new ProcessStartInfo("osascript");
        startInfo.ArgumentList.Add("-e");
        startInfo.ArgumentList.Add("on run argv");
        startInfo.ArgumentList.Add("-e");
        startInfo.ArgumentList.Add("tell Application \"Finder\" to delete POSIX file (item 1 of argv)");
        startInfo.ArgumentList.Add("-e");
        startInfo.ArgumentList.Add("end run");
        startInfo.ArgumentList.Add(path);
        Process.Start(startInfo)?.Dispose();
    }
}
