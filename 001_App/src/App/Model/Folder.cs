/*
 * Keeps every mapping folder in one static list, finds a folder by its ID, gathers the mappings
 * whose folder ID matches, and turns the stored RGB channels into an optional colour. Creating a
 * folder or removing one updates the two diagnostics counts. Removing one also clears the
 * sorted-mapping cache and refreshes the item list. CreateHeader must run before OnFrame, because
 * OnFrame fades the two overlay lines of the view that CreateHeader creates.
 */
using App.Views;
using App.Views2;
using CyviTra;
using System;
using System.Collections.Generic;
using Avalonia.Media;
using Views;
using wa;
using MainWindow = App.Views.MainWindow;

namespace App.Model
{
	// A folder for holding application mappings
	public class Folder : ScheduledTask
	{
		/// <summary>
		/// The constructor adds every folder here, and it stays until Unregister; lookups, counts
		/// and saving all read this list.
		/// </summary>
		public static List<Folder> Instances = new List<Folder>();

		public override TimeSpan GetPeriod()
		{
			return TimeSpan.FromSeconds(0.85);
		}

		public TranslationFolderSettings Config = new TranslationFolderSettings();

		public PropertyRowView bindings;

		// The names the script page uses for the expanded state and the folder's row
		public TranslationFolderSettings Expander => Config;
		public PropertyRowView Header => bindings;

		// Create a new folder, and add it to the main list
		public Folder(int ID)
		{
			Config.ID = ID;

			Instances.Add(this);
			ReportMetrics(); //Update label now
		}

		// Initialize the folder's view
		public void CreateHeader()
		{
			bindings = new PropertyRowView(this);
		}

		// Report the number of folders, and the number of folders with a colour
		public static void ReportMetrics()
		{
			// Sends two metrics, the folder count first and then how many folders have a colour,
			// both as doubles.
			MainWindow.DiagnosticsCollector.A(new MetricEntry(ResourceKeys.tE(), (object)(double)Instances.Count, false, false, false));

			int num_colored = 0;

			foreach (Folder folder in Instances)
			{
				if (folder.GetColor() != null) { num_colored++; }
			}

			MainWindow.DiagnosticsCollector.A(new MetricEntry(ResourceKeys.te(), (object)(double)num_colored, false, false, false));
		}

		// Remove this folder
		public void Unregister()
		{
			Instances.Remove(this);

			PanelManager.InvalidateTrackCache();
			ItemListView.Current.RefreshItems(); // Refresh the list

			ReportMetrics();
		}

		// Get a folder by its ID
		public static Folder Find(int ID)
		{
			foreach (Folder folder in Instances)
			{
				// A linear search where the first folder with the ID wins; null means no folder
				// has that ID.
				if (ID == folder.Config.ID) { return folder; }
			}

			return null;
		}

		// Gets a list of mappings that are inside this folder
		public List<Translation> GetTracks()
		{
			List<Translation> maps = new List<Translation>();

			foreach (Translation map in Translation.All)
			{
				// Compares folder IDs, not references, so a mapping with no folder never matches.
				if (map.Folder?.Config.ID == Config.ID) { maps.Add(map); }
			}

			return maps;
		}

		// Get the folder's colour, or null if none is set
		public Avalonia.Media.Color? GetColor()
		{
			// A -1 in any channel means no colour; other values are clamped, so 300 becomes 255
			// and -5 becomes 0.
			if (Config.ColorR == -1 || Config.ColorG == -1 || Config.ColorB == -1) { return null; }
			return Avalonia.Media.Color.FromArgb(255, (byte)Math.Max(0, Math.Min(255, Config.ColorR)), (byte)Math.Max(0, Math.Min(255, Config.ColorG)), (byte)Math.Max(0, Math.Min(255, Config.ColorB)));
		}

		public override void OnFrame(FrameProgress progress)
		{
			// Progress 0 leaves the lines fully visible and progress 1 hides them.
			bindings.UpperOverlayLine.Opacity = 1 - progress.Progress;
			bindings.LowerOverlayLine.Opacity = 1 - progress.Progress;
		}
	}
}
