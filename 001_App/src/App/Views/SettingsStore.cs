/*
 * Reads the settings JSON into folders, mappings and profiles, and writes them back under one
 * lock. Load tries the primary file, then the data file, then the backup, and otherwise starts
 * empty. ApplyJson builds folders before mappings so each mapping can find its folder by ID, then
 * renumbers the panels and refreshes the list view. Entries skipped because of licensing are kept
 * as raw JSON, and Save writes them back unchanged so they stay in the file. Save writes only the
 * primary file and does nothing until a load has finished.
 */
using A;
using App.Model;
using App.Views2;
using CyviTra;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using Views;
using wa;

namespace App.Views
{
	class SettingsStore
	{
		// Where we store the files:
		public static DirectoryInfo DataFolder = new DirectoryInfo(Path.Combine(MainWindow.AppDataDirectory.FullName, ResourceKeys.bh()));
		public static FileInfo DataFile = new FileInfo(Path.Combine(DataFolder.FullName, ResourceKeys.Ci()));
		public static FileInfo PrimaryFile = new FileInfo(Path.Combine(DataFolder.FullName, ResourceKeys.CJ()));

		// Loading and saving
		public static bool isLoaded = false; // Turned on after the first load, to ensure nothing gets saved without a proper load

		public static void Load()
		{
			JObject json_read = null;

			lock (saveLock)
			{
				// Create the needed folders, as required
				if (!Directory.Exists(DataFolder.FullName)) { DataFolder.Create(); }

				// A file that can't be read or parsed falls through to the next source.
				if (FileStore.TryReadFile(PrimaryFile, out string config_data) && FileStore.TryParseJson(config_data, out json_read, true))
				{
					// Loaded from the main file
				}
				else if (FileStore.TryReadFile(DataFile, out string file_data) && FileStore.TryParseJson(file_data, out json_read, true))
				{
					// Loaded from the data file
				}
				else if (File.Exists(BackupFile.FullName)) //backup
				{
					// When only the backup exists, FileStore.WatchFileSync gets the data file, the
					// backup and this callback, which applies an empty object; Load itself returns
					// without applying anything.
					void f()
					{
						json_read = new JObject();
						ApplyJson(json_read);
					}

					FileStore.WatchFileSync(DataFile, BackupFile, f);
					return;
				}
				else // No file found; start empty
				{
					json_read = new JObject();
				}
			}

			// Apply the loaded configuration
			if (json_read == null) { throw new Exception(ResourceKeys.Cf()); }
			ApplyJson(json_read);
		}

		// Takes a JObject, and generates the needed configurations for the app. Used when loading a different file later, for importing mappings
		public static void ApplyJson(JObject json_read)
		{
			// Restore variables
			JToken last_index = json_read[ResourceKeys.CG()];
			// Passed to each mapping's LoadFromJson, and null when the key is absent.
			int? min_index = last_index == null ? (int?)null : last_index.Value<int>();

			JEnumerable<JToken>? json_read_Fold;

			// Add the folders
			if (json_read[ResourceKeys.Cg()] != null)
			{
				json_read_Fold = json_read[ResourceKeys.Cg()]?.Children();
				foreach (JToken token in json_read_Fold.Value)
				{
					// Each property name is an ID, so a non-numeric name makes int.Parse throw.
					// When unlicensed, the raw property goes into skippedFolders instead.
					JProperty prop = (JProperty)token;
					// Keep the IDs sane, skipped folders included, so a new folder never takes a
					// skipped folder's ID and Save never writes one ID twice
					int id = int.Parse(prop.Name);
					if (id > PanelManager.LastFolderId) { PanelManager.LastFolderId = id; }

					// Folders are only created when licensed
					if (LicenseManager.IsLicensed())
					{

						// Create the map
						Folder folder = new Folder(id);

						// Populate the object now
						JsonConvert.PopulateObject(prop.Value.ToString(), folder.Config, JsonSettings);

						// Extra work
						folder.CreateHeader();
					}
					else { skippedFolders.Add(prop); }
				}
			}

			int mapping_index = 0;
			if (json_read[ResourceKeys.CH()] != null)
			{
				json_read_Fold = json_read[ResourceKeys.CH()]?.Children();
				foreach (JToken token in json_read_Fold.Value)
				{
					JProperty prop = (JProperty)token;
					// Keep the IDs sane, skipped mappings included (as with folders)
					int id = int.Parse(prop.Name);
					if (id > PanelManager.LastTrackId) { PanelManager.LastTrackId = id; }
					// Set a hard limit to the number of mappings that can be loaded
					if (mapping_index < Translation.DefaultLimit || LicenseManager.IsLicensed()) //pro version
					{

						// Create the map
						Translation mapping = new Translation(id);

						// Populate the object now
						JsonConvert.PopulateObject(prop.Value.ToString(), mapping.Settings, JsonSettings);
						// Returns null when the folder ID was not loaded, as with -1 or a skipped
						// folder, which leaves the mapping at root level.
						mapping.Folder = Folder.Find(mapping.Settings.FolderID);

						// Do the rest
						mapping.LoadFromJson((JObject)prop.Value, min_index);

						// Extra work
						mapping.CreateEditor();
					}
					else { skippedMappings.Add(prop); } //for when you downgrade

					// Skipped entries are counted too, so while unlicensed only the first
					// DefaultLimit entries in file order load.
					mapping_index++;
				}
			}

			if (json_read[ResourceKeys.Ch()] != null)
			{
				json_read_Fold = json_read[ResourceKeys.Ch()]?.Children();
				foreach (JToken token in json_read_Fold.Value)
				{
					JProperty prop = (JProperty)token;
					TranslationProfile remap = new TranslationProfile();
					JsonConvert.PopulateObject(prop.Value.ToString(), remap.Settings, JsonSettings);
				}
			}

			string active_profile = (string)json_read[ResourceKeys.CI()];
			TranslationProfile.ActiveProfileName = active_profile == null ? ResourceKeys.CD() : active_profile;

			// Update the positions for all the panels
			PanelManager.RefreshPanelIndices();

			// Refresh the list view
			ItemListView.Current.RefreshItems();
			ItemListView.Current.Reset();

			Translation.ReportMetrics();
			// Set last, so Save writes nothing before the first load finishes.
			isLoaded = true; // Now you can save
		}

		public static readonly TimeSpan BackupMaxAge = TimeSpan.FromDays(7);
		public static readonly TimeSpan AutoSaveInterval = TimeSpan.FromMinutes(30);

		static List<JProperty> skippedFolders = new List<JProperty>();
		static List<JProperty> skippedMappings = new List<JProperty>();

		public static void Save()
		{
			lock (saveLock)
			{
				if (!isLoaded) { return; } // Loading not been completed

				// How the JSON is saved:
				JObject json_obj = new JObject();
				JObject mappings = new JObject();
				JObject folders = new JObject();
				JObject remap = new JObject();
				// Iterates over copies of the live lists.
				foreach (Translation mapping in new List<Translation>(Translation.All))
				{
					JObject json_map = JObject.Parse(JsonConvert.SerializeObject(mapping.Settings, JsonSettings));
					// Keys are the mapping IDs, matching the int.Parse in ApplyJson.
					mappings.Add(mapping.Settings.ID.ToString(), json_map);
				}

				// Add skipped mappings
				foreach (JProperty imp in skippedMappings)
				{
					mappings.Add(imp.Name, imp.Value);
				}

				json_obj.Add(ResourceKeys.CH(), mappings);

				foreach (Folder folder in new List<Folder>(Folder.Instances))
				{
					JObject json_folder = JObject.Parse(JsonConvert.SerializeObject(folder.Config, JsonSettings));
					folders.Add(folder.Config.ID.ToString(), json_folder);
				}

				// Add skipped folders
				foreach (JProperty imp in skippedFolders)
				{
					folders.Add(imp.Name, imp.Value);
				}

				json_obj.Add(ResourceKeys.Cg(), folders);

				foreach (TranslationProfile remapman in new List<TranslationProfile>(TranslationProfile.Profiles))
				{
					JObject json_remapman = JObject.Parse(JsonConvert.SerializeObject(remapman.Settings, JsonSettings));
					// Profiles are keyed by name, so each profile needs a distinct name for Add to
					// succeed.
					remap.Add(remapman.Settings.Name, json_remapman);
				}

				json_obj.Add(ResourceKeys.Ch(), remap);
				json_obj.Add(new JProperty(ResourceKeys.CI(), TranslationProfile.ActiveProfileName));
				// The build number goes under the key that ApplyJson reads back as min_index.
				json_obj.Add(new JProperty(ResourceKeys.CG(), AppInfo.BuildInfo.Build));

				// Save the JSON that was just compiled
				FileStore.WriteFileIfChanged(json_obj.ToString(), PrimaryFile);

				// Keep a backup
				FileStore.BackupFileIfStale(PrimaryFile, BackupFolder, BackupMaxAge);
			}
		}

		// Backup manager
		public static DirectoryInfo BackupFolder = new DirectoryInfo(Path.Combine(MainWindow.AppDataDirectory.FullName, ResourceKeys.bJ()));
		/// <summary>
		/// Uses the primary file's name inside the backup folder, the name Save backs it up under.
		/// </summary>
		public static FileInfo BackupFile = new FileInfo(Path.Combine(BackupFolder.FullName, PrimaryFile.Name));


		/// <summary>
		/// Gives every property a snake-case name. Replace makes PopulateObject swap out
		/// collections and objects instead of merging into the defaults already present.
		/// </summary>
		public static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings()
		{
			ContractResolver = new DefaultContractResolver()
			{
				NamingStrategy = new SnakeCaseNamingStrategy()
			},
			ObjectCreationHandling = ObjectCreationHandling.Replace
		};

		/// <summary>
		/// Load and Save both take this lock, so their file reads and writes never overlap;
		/// ApplyJson runs outside it.
		/// </summary>
		private static readonly object saveLock = new object();
	}
}
