/*
 * Gathers named metric values in memory, merging or replacing them as they are queued, and posts
 * them as one encoded text body 15 seconds after construction, then about hourly, and once more
 * when the main window raises its shutdown event. Queuing runs on pool threads while the loop
 * sends, so every touch of the metrics dictionary locks it. Crash reports go separately as JSON.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using CyviTra;
using CyviTra.Servers.Common;
using DeviceId;
using Newtonsoft.Json;

namespace App.Views;

public partial class TelemetryClient
{
	private const string DataUrl = "http://telemetry.example:8099?type=data";

	private const string CrashReportUrl = "http://telemetry.example:8099?type=crash_report";

	private readonly string clientId;

	public EventHandler? SendingStarted;

	/// <summary>
	/// Crash reports measure run time from this client's creation.
	/// </summary>
	private DateTime startTime = DateTime.Now;

	public bool IsEnabled = true;

	/// <summary>
	/// Volatile because the exit handler clears it on a different thread from the upload loop that
	/// reads it.
	/// </summary>
	public volatile bool IsRunning = true;

	private HttpClient httpClient = new HttpClient();

	private Dictionary<string, MetricEntry> metrics = new Dictionary<string, MetricEntry>();

	public static TimeSpan UploadInterval = TimeSpan.FromHours(1);

	public TelemetryClient()
	{
		clientId = GetDeviceId();
		// Follows the user's choice to share app data, as the settings view does when it changes.
		IsEnabled = SettingsManager.CurrentSettings.ShareAppData;
		MainWindow.ShuttingDown += this.OnAppExit;
		this.StartUploadLoop();
	}

	public void OnAppExit(object d, EventArgs e)
	{
		IsRunning = false;
		this.SendMetrics();
	}

	public void QueueMetric(MetricEntry d)
	{
		Task.Factory.StartNew(delegate
		{
			lock (metrics)
			{
				// Adds to a stored double, e.g. stored 3.0 plus queued 2.0 gives 5.0; if either
				// value is not a double, the queued entry is dropped. Otherwise the new entry
				// replaces any stored one.
				if (d.Accumulate && metrics.ContainsKey(d.GetKey()))
				{
					object obj = metrics[d.GetKey()].Value;
					if (obj.GetType().Equals(typeof(double)) && d.Value.GetType().Equals(typeof(double)))
					{
						double num = (double)obj;
						double num2 = (double)d.Value;
						d.Value = num + num2;
						metrics[d.GetKey()] = d;
					}
				}
				else
				{
					metrics[d.GetKey()] = d;
				}
			}
		});
	}

	private void StartUploadLoop()
	{
		Task.Factory.StartNew(async delegate
		{
			while (IsRunning)
			{
				// Each pass waits 15 s and then UploadInterval, so sends are about 1 h 15 s apart;
				// OnAppExit sends the final batch itself.
				await Task.Delay(15000);
				SendMetrics();
				await Task.Delay(UploadInterval);
			}
		});
	}

	private void SendMetrics()
	{
		if (!IsEnabled)
		{
			return;
		}
		SendingStarted?.Invoke(this, new EventArgs());
		try
		{
			Logger.A(DebugCategory.P, ResourceKeys.ax());
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(ResourceKeys.aY() + HttpUtility.UrlEncode(clientId));
			lock (metrics)
			{
				foreach (string key in metrics.Keys)
				{
					MetricEntry entry = metrics[key];
					if (entry.ForceSend || entry.Value.ToString() != ResourceKeys.ay())
					{
						stringBuilder.Append(ResourceKeys.aZ() + NameNormalizer.A(key) + ResourceKeys.az() + HttpUtility.UrlEncode(entry.Value.ToString()));
					}
				}
			}
			try
			{
				// The post is not awaited, so transient metrics are cleared right after the
				// request starts.
				httpClient.PostAsync(ServerAddress.Resolve(ResourceKeys.BA()), new StringContent(stringBuilder.ToString()));
			}
			catch (Exception value)
			{
				Console.WriteLine(value);
			}
			this.ClearTransientMetrics();
		}
		catch (Exception)
		{
		}
	}

	private void ClearTransientMetrics()
	{
		lock (metrics)
		{
			// Keeps only non-transient entries, which are then resent on every upload.
			Dictionary<string, MetricEntry> dictionary = new Dictionary<string, MetricEntry>();
			foreach (MetricEntry value in metrics.Values)
			{
				if (!value.Transient)
				{
					dictionary.Add(value.GetKey(), value);
				}
			}
			metrics = dictionary;
		}
	}

	public void SendCrashReport(string d, VersionData e, bool f)
	{
		try
		{
			string content = JsonConvert.SerializeObject(new CrashReportData
			{
				ClientID = clientId,
				Time = DateTime.UtcNow,
				RunTimeDuration = (DateTime.Now - startTime),
				Message = d,
				VersionBuild = e.Build,
				Platform = (OperatingSystem.IsWindows() ? ClientPlatform.Windows : (OperatingSystem.IsMacOS() ? ClientPlatform.Mac : ClientPlatform.Unknown)),
				BuildType = e.GetBuildType(),
				Pro = f
			});
			// Waits for the post, so the report of an error that ends the program is sent before it ends.
			httpClient.PostAsync(ServerAddress.Resolve(ResourceKeys.Ba()), new StringContent(content)).Wait();
		}
		catch (Exception value)
		{
			Console.WriteLine(value);
		}
	}
}
