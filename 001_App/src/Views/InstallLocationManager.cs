/*
 * Checks whether the running executable sits in the standard install folder. If it does not, shows
 * a warning window, then copies the program there and starts the installed copy. The old location
 * is saved in SettingsManager.CurrentSettings.IncorrectLocationToClean, so a later
 * CheckInstallLocation can refresh shortcuts and auto-start and delete that old copy. Windows and
 * macOS take separate paths throughout, and most checks throw NotImplementedException on other
 * systems.
 */
using System;
using System.Collections.Generic;
using System.IO;
using A;
using App.Views;
using App.Views2;
using CyviTra.UI.Generic;
using wa;

namespace Views
{
    public static class InstallLocationManager
    {
        /// <summary>
        /// Windows install target: a subfolder of Program Files named by ResourceKeys.M().
        /// </summary>
        public static readonly DirectoryInfo ProgramInstallDir = new(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), ResourceKeys.M()));

        /// <summary>
        /// On macOS this folder, not ProgramInstallDir, is used both for the location check and as
        /// the copy target.
        /// </summary>
        public static readonly DirectoryInfo ProgramFilesDir = new(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));

        /// <summary>
        /// Cleanup runs first and does not depend on the warning setting. The saved folder is
        /// cleared only when RemoveIncorrectLocationCopy succeeds, so a failed delete is tried
        /// again on the next check.
        /// </summary>
        public static void CheckInstallLocation()
        {
            if (Environment.ProcessPath == null)
            {
                return;
            }

            if (SettingsManager.CurrentSettings.IncorrectLocationToClean != null)
            {
                RemoveShortcuts();
                if (RemoveIncorrectLocationCopy())
                {
                    SettingsManager.CurrentSettings.IncorrectLocationToClean = null;
                }
            }

            if (!SettingsManager.CurrentSettings.ShowIncorrectAppLocationWarning)
            {
                return;
            }

            if (!IsRunningFromInstallFolder())
            {
                // Showing the warning window returns at once; everything after that happens in its
                // Dismissed handler.
                var win = new LocationWarningView();
                win.Dismissed += (_, _) =>
                {
                    // Without a detected install, a platform-specific message is shown and nothing
                    // is copied.
                    if (!IsInstallPresent())
                    {
                        if (OperatingSystem.IsWindows())
                        {
                            MessageBoxWindow.Create(
                                ResourceKeys.tH(),
                                ResourceKeys.th(),
                                [MessageBoxResult.Ok],
                                null
                            );
                        }
                        else if (OperatingSystem.IsMacOS())
                        {
                            MessageBoxWindow.Create(
                                ResourceKeys.tI(),
                                ResourceKeys.ti(),
                                [MessageBoxResult.Ok],
                                null
                            );
                        }
                    }
                    else
                    {
                        // MainApp.A(true) runs, and the installed copy starts with
                        // ResourceKeys.a() as its arguments, only after the copy succeeds.
                        if (CopyToInstallLocation())
                        {
                            MainApp.A(true);
                            if (OperatingSystem.IsWindows())
                            {
                                ProcessHelper.StartProcess(Path.Combine(ProgramInstallDir.FullName, ResourceKeys.fM()), ResourceKeys.a());
                            }
                            else if (OperatingSystem.IsMacOS())
                            {
                                ProcessHelper.StartProcess(Path.Combine(ProgramFilesDir.FullName, ResourceKeys.M()), ResourceKeys.a());
                            }
                        }
                    }
                };
                win.ShowCentered();
                return;
            }
        }

        /// <summary>
        /// On Windows the executable's directory must equal ProgramInstallDir exactly, so a
        /// subfolder does not count. On macOS any directory under ProgramFilesDir counts.
        /// </summary>
        public static bool IsRunningFromInstallFolder()
        {
            var processFile = new FileInfo(Environment.ProcessPath);
            if (OperatingSystem.IsWindows())
            {
                return processFile.Directory.FullName == ProgramInstallDir.FullName;
            }
            else if (OperatingSystem.IsMacOS())
            {
                return processFile.Directory.FullName.StartsWith(ProgramFilesDir.FullName);
            }
            throw new NotImplementedException();
        }

        public static bool IsInstallPresent()
        {
            if (OperatingSystem.IsWindows())
            {
                return Z.B();
            }
            else if (OperatingSystem.IsMacOS())
            {
                // On macOS an install is always reported as present.
                return true;
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// On Windows only the saved executable file is deleted, never a folder. Otherwise returns
        /// true without deleting anything when the folder is gone or its path is a prefix
        /// of the running executable's path, so the current copy is never removed. Errors,
        /// including a null saved path, are logged and return false.
        /// </summary>
        public static bool RemoveIncorrectLocationCopy()
        {
            try
            {
                if (OperatingSystem.IsWindows())
                {
                    var oldExe = new FileInfo(SettingsManager.CurrentSettings.IncorrectLocationToClean);
                    if (oldExe.Exists && oldExe.FullName != new FileInfo(Environment.ProcessPath).FullName)
                    {
                        oldExe.Delete();
                    }

                    return true;
                }

                var dir = new DirectoryInfo(SettingsManager.CurrentSettings.IncorrectLocationToClean);
                if (!dir.Exists || Environment.ProcessPath.StartsWith(dir.FullName))
                {
                    return true;
                }

                dir.Delete(true);
                return true;
            }
            catch (Exception ex)
            {
                ErrorReporter.Log(ex, true);
                return false;
            }
        }

        /// <summary>
        /// Turning auto-start off and back on registers it again with the current ProcessPath. On
        /// Windows, each shortcut named ResourceKeys.fl() that exists on the desktop or in the
        /// Start menu is deleted, and Z.A is called with its path and the current executable.
        /// Shortcuts that do not exist are left alone.
        /// </summary>
        public static void RemoveShortcuts()
        {
            AutoStartManager.DisableAutoStart();
            AutoStartManager.EnableAutoStart();
            if (OperatingSystem.IsWindows())
            {
                var desktopShortcut = new FileInfo(Path.Combine(new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Desktop)).FullName, ResourceKeys.fl()));
                if (desktopShortcut.Exists)
                {
                    desktopShortcut.Delete();
                    Z.A(desktopShortcut, new FileInfo(Environment.ProcessPath));
                }

                var startMenuShortcut = new FileInfo(Path.Combine(new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu)).FullName, ResourceKeys.fl()));
                if (startMenuShortcut.Exists)
                {
                    startMenuShortcut.Delete();
                    Z.A(startMenuShortcut, new FileInfo(Environment.ProcessPath));
                }
            }
        }

        /// <summary>
        /// Any exception, including a null ProcessPath, is logged and returns false. The old
        /// location is saved before the copy starts, so it stays saved even when the copy throws.
        /// </summary>
        public static bool CopyToInstallLocation()
        {
            try
            {
                if (Environment.ProcessPath == null)
                {
                    throw new InvalidOperationException();
                }

                if (OperatingSystem.IsWindows())
                {
                    if (!ProgramInstallDir.Exists)
                    {
                        ProgramInstallDir.Create();
                    }

                    var exeFile = new FileInfo(Environment.ProcessPath);
                    SettingsManager.CurrentSettings.IncorrectLocationToClean = exeFile.FullName;
                    // Only the executable file is copied, and it overwrites any file of the same
                    // name.
                    exeFile.CopyTo(Path.Combine(ProgramInstallDir.FullName, ResourceKeys.fM()), true);
                }
                else if (OperatingSystem.IsMacOS())
                {
                    // The bundle path is built from ProcessPath plus three ResourceKeys.fm()
                    // segments. It is saved as the old location, then passed to CopyDirectory together with
                    // a target folder named by ResourceKeys.fN().
                    var appBundle = new DirectoryInfo(Path.Combine(Environment.ProcessPath, ResourceKeys.fm(), ResourceKeys.fm(), ResourceKeys.fm()));
                    var targetDir = new DirectoryInfo(Path.Combine(ProgramFilesDir.FullName, ResourceKeys.fN()));
                    SettingsManager.CurrentSettings.IncorrectLocationToClean = appBundle.FullName;
                    if (!targetDir.Exists)
                    {
                        targetDir.Create();
                    }

                    App.Updater.FileOperations.CopyDirectory(appBundle, targetDir, true);
                }

                return true;
            }
            catch (Exception ex)
            {
                ErrorReporter.Log(ex, false);
                return false;
            }
        }
    }
}
