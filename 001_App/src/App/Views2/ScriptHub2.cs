/*
 * Client of the script hub, the server that shares scripts. It lists and fetches the hub's scripts
 * over HTTP beside the update server's address, installs a script's text into the scripts folder,
 * keeps the data of the installed scripts in ScriptsById (saved as JSON in the app data folder),
 * reports downloads, and removes installed scripts again. After an install or removal the script
 * registry scans again, so open views of scripts refresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using App.Views;
using CyviTra.Servers.Common.ScriptHub;
using CyviTra.UI.Generic;
using Newtonsoft.Json;

namespace App.Views2;

public static class ScriptHub2
{
	private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

	/// <summary>
	/// The installed hub scripts by their hub ID.
	/// </summary>
	public static Dictionary<string, ScriptHubScriptData> ScriptsById = LoadInstalled();

	private static string HubUrl => ServerAddress.Resolve(AppInfo.BuildInfo.UpdateServerURL + "/api/v2/scripts");

	private static string InstalledFile => Path.Combine(MainWindow.AppDataDirectory.FullName, "scripthub.json");

	/// <summary>
	/// Every script the hub offers; empty when the hub cannot be reached.
	/// </summary>
	public static List<ScriptHubScriptData> FetchScripts()
	{
		try
		{
			return JsonConvert.DeserializeObject<List<ScriptHubScriptData>>(http.GetStringAsync(HubUrl).Result) ?? new();
		}
		catch (Exception e)
		{
			ErrorReporter.Log(e, true);
			return new();
		}
	}

	/// <summary>
	/// The hub's current data of one script, or null. With cached set, an installed copy is
	/// returned without asking the hub.
	/// </summary>
	public static ScriptHubScriptData? FetchScript(string id, bool cached)
	{
		if (cached && ScriptsById.TryGetValue(id, out var installed))
			return installed;
		try
		{
			return JsonConvert.DeserializeObject<ScriptHubScriptData>(http.GetStringAsync(HubUrl + "/" + Uri.EscapeDataString(id)).Result);
		}
		catch (Exception e)
		{
			ErrorReporter.Log(e, true);
			return null;
		}
	}

	public static async Task<bool> ConfirmScriptUse(ScriptHubScriptData data)
	{
		return await MessageBoxWindow.ShowAsync(data.Title, ResourceKeys.ScriptHubTitle(), [MessageBoxResult.Yes, MessageBoxResult.No]) == MessageBoxResult.Yes;
	}

	/// <summary>
	/// Writes the script's text to its file in the scripts folder and marks it installed. The
	/// hub's list carries no texts, so a text missing from the data is fetched first.
	/// </summary>
	public static void SaveScript(ScriptHubScriptData data)
	{
		data.Script ??= FetchScript(data.ID, false)?.Script;
		FileInfo file = new FileInfo(Path.Combine(MainWindow.ScriptsDirectoryPath, GetScriptFilePath(data)));
		file.Directory!.Create();
		File.WriteAllText(file.FullName, data.Script ?? string.Empty);
		ScriptsById[data.ID] = data;
		SaveInstalled();
	}

	public static void RecordScriptDownload(ScriptHubScriptData data)
	{
		http.PostAsync(HubUrl + "/" + Uri.EscapeDataString(data.ID) + "/download", null)
			.ContinueWith(task => { if (task.Exception != null) ErrorReporter.Log(task.Exception, true); });
	}

	public static void DeleteScript(ScriptHubScriptData data)
	{
		File.Delete(Path.Combine(MainWindow.ScriptsDirectoryPath, GetScriptFilePath(data)));
		ScriptsById.Remove(data.ID);
		SaveInstalled();
	}

	/// <summary>
	/// The script's file relative to the scripts folder, the same form the runner and the
	/// translations use as the script's key.
	/// </summary>
	public static string GetScriptFilePath(ScriptHubScriptData data)
	{
		return Path.Combine("hub", (data.Slug ?? data.ID) + ".cmidi");
	}

	public static ScriptHubScriptData? FindScriptByPath(string path)
	{
		return ScriptsById.Values.FirstOrDefault(script => GetScriptFilePath(script) == path);
	}

	public static ScriptHubScriptData? FindScriptByPrettyName(string name)
	{
		return ScriptsById.Values.FirstOrDefault(script => GetPrettyName(script) == name);
	}

	public static string GetPrettyName(ScriptHubScriptData data)
	{
		return data.PrettyName ?? data.Title;
	}

	private static Dictionary<string, ScriptHubScriptData> LoadInstalled()
	{
		try
		{
			if (File.Exists(InstalledFile))
				return JsonConvert.DeserializeObject<List<ScriptHubScriptData>>(File.ReadAllText(InstalledFile))!.ToDictionary(script => script.ID);
		}
		catch (Exception e)
		{
			ErrorReporter.Log(e, true);
		}
		return new();
	}

	private static void SaveInstalled()
	{
		File.WriteAllText(InstalledFile, JsonConvert.SerializeObject(ScriptsById.Values.ToList()));
		MainWindow.Instance.ProModule.Scan();
	}
}
