/*
 * Appends each exception, with system and time details, to a log kept for the whole process and
 * rewrites the log file with it. It sends a crash report when the user shares app data. It then
 * launches a hidden platform-specific process to notify the user, pointing at the log file when
 * writing succeeded.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using CyviTra;
using CyviTra.Servers.Common;

namespace App.Views;

public class ErrorReporter
{
	/// <summary>
	/// Grows for the process lifetime; each Log call rewrites the file with every entry so far.
	/// </summary>
	private static StringBuilder logBuilder = new StringBuilder();

	public static void Log(Exception exception, bool noReport = false)
	{
		bool flag = true;
		try
		{
			Console.WriteLine(exception.ToString());
			logBuilder.Append(ResourceKeys.BB() + GetSystemInfo() + ResourceKeys.Bb());
			logBuilder.Append(ResourceKeys.BC() + GetTimeInfo() + ResourceKeys.Bb());
			logBuilder.Append(exception.ToString() + ResourceKeys.Bb());
			if (!MainWindow.LogFile.Directory.Exists)
			{
				MainWindow.LogFile.Directory.Create();
			}
			File.WriteAllText(MainWindow.LogFile.FullName, logBuilder.ToString());
			// noReport suppresses both the crash report and the notice.
			if (!noReport && SettingsManager.CurrentSettings.ShareAppData)
			{
				MainWindow.DiagnosticsCollector.SendCrashReport(exception.ToString(), AppInfo.BuildInfo, LicenseManager.EnforceLicense);
			}
		}
		catch (Exception value)
		{
			Console.WriteLine(value);
			// Any failure above leaves flag false, so the notice omits the log path; the finally
			// block still notifies unless noReport is set.
			flag = false;
		}
		finally
		{
			if (!noReport)
			{
				ShowNotification(ResourceKeys.Bc() + ((!flag) ? ResourceKeys.a() : (ResourceKeys.BD() + MainWindow.LogFile.FullName + ResourceKeys.Bd())));
			}
		}
	}

	public static void ShowNotification(string fileLocation)
	{
		Console.WriteLine(fileLocation);
		ProcessStartInfo processStartInfo = new ProcessStartInfo();
		processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
		processStartInfo.CreateNoWindow = true;
		processStartInfo.UseShellExecute = false;
		if (OperatingSystem.IsWindows())
		{
			processStartInfo.FileName = ResourceKeys.BE();
			processStartInfo.Arguments = ResourceKeys.Be() + fileLocation + ResourceKeys.BF();
		}
		else if (OperatingSystem.IsMacOS())
		{
			processStartInfo.FileName = ResourceKeys.Bf();
			processStartInfo.Arguments = ResourceKeys.BG() + fileLocation + ResourceKeys.Bg();
		}
		else
		{
			// No notifier program on other systems: the notice stays on the console.
			return;
		}
		Process.Start(processStartInfo);
	}

	private static string GetSystemInfo()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append(AppInfo.BuildInfo.ToString() + ResourceKeys.BH());
		// Adds one of two resource strings depending on whether the license is enforced, then the
		// platform.
		stringBuilder.Append((LicenseManager.EnforceLicense ? ResourceKeys.BI() : ResourceKeys.Bh()) + ResourceKeys.BH());
		if (OperatingSystem.IsWindows())
		{
			stringBuilder.Append(ResourceKeys.Bi());
		}
		else if (OperatingSystem.IsMacOS())
		{
			stringBuilder.Append(ResourceKeys.BJ());
		}
		else
		{
			stringBuilder.Append(ResourceKeys.Bj());
		}
		return stringBuilder.ToString();
	}

	private static string GetTimeInfo()
	{
		// Elapsed time here counts from process start, unlike the crash report's run time.
		return DateTime.Now.ToShortDateString() + ResourceKeys.BH() + DateTime.Now.ToShortTimeString() + ResourceKeys.BK() + DateTime.Now.Subtract(System.Diagnostics.Process.GetCurrentProcess().StartTime).ToString(ResourceKeys.Bk()) + ResourceKeys.BL();
	}
}
