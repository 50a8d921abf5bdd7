/*
 * Persists folders and modifiers as one snake_case JSON document and rebuilds them at start-up.
 * Load reads and parses the settings file; if that fails it hands the settings and backup files to
 * FileStore.WatchFileSync when a backup exists, and otherwise starts from an empty object.
 * ParseSettings creates folders, then modifiers, refreshes panel order, the browser list and
 * counts, and finally sets IsLoaded. Save does nothing until IsLoaded is set, then serialises
 * every live folder and modifier plus the held-back leftovers and passes the text and backup
 * settings to FileStore. Licence limits decide which entries become leftovers, so those entries
 * survive saves without being loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Views;
using CyviTra.Modifiers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Views;
using wa;
using MainWindow = App.Views.MainWindow;

namespace App.Model
{
    // class SettingsStore
    internal class SettingsStore
    {
        // variables
        public static System.IO.DirectoryInfo SettingsDirectory = new(System.IO.Path.Combine(MainWindow.AppDataDirectory.FullName, ResourceKeys.bh()));
        /// <summary>
        /// All four paths are fixed once, at type initialisation, from MainWindow.AppDataDirectory;
        /// the backup file reuses the settings file's name inside its own directory.
        /// </summary>
        public static System.IO.FileInfo SettingsFile = new(System.IO.Path.Combine(SettingsDirectory.FullName, ResourceKeys.Sb()));
        /// <summary>
        /// Set only at the end of ParseSettings; Save writes nothing while it is false, so an early
        /// autosave cannot replace the file with an empty set.
        /// </summary>
        public static bool IsLoaded = false;
        public static System.IO.DirectoryInfo BackupDirectory = new(System.IO.Path.Combine(MainWindow.AppDataDirectory.FullName, ResourceKeys.bJ()));
        public static System.IO.FileInfo BackupFile = new(System.IO.Path.Combine(BackupDirectory.FullName, SettingsFile.Name));
        public static readonly TimeSpan BackupMaxAge = TimeSpan.FromDays(7); // backup lifetime
        /// <summary>
        /// ModifierRegistry.Start turns this value into the autosave timer period.
        /// </summary>
        public static readonly TimeSpan AutoSaveInterval = TimeSpan.FromMinutes(30); // background autosave interval (incase of crashes, etc)
        /// <summary>
        /// These hold raw entries that were read but not turned into objects, because of licence
        /// limits or an unknown type; Save writes them back under their original keys.
        /// </summary>
        private static List<JProperty> LeftoverFolders = new();
        private static List<JProperty> LeftoverModifiers = new();
        /// <summary>
        /// Names are written in snake case; ObjectCreationHandling.Replace makes PopulateObject
        /// swap in saved collections instead of adding to the defaults that settings fields start
        /// with, such as a prefilled Curve or OutputChannels.
        /// </summary>
        public static readonly JsonSerializerSettings JsonOptions = new() { ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver { NamingStrategy = new Newtonsoft.Json.Serialization.SnakeCaseNamingStrategy() }, ObjectCreationHandling = ObjectCreationHandling.Replace }; // JObject to Class serializer
        /// <summary>
        /// Load and Save share this lock, so the autosave timer cannot write while a load is
        /// reading.
        /// </summary>
        private static readonly object SaveLock = new object(); // save lock (can only save once at a time)

        // Fuction: Load()
        // Class: SettingsStore
        public static void Load()
        {
            // get cache
            JObject cache = null;
            lock (SaveLock)
            {
                if (!System.IO.Directory.Exists(SettingsDirectory.FullName))
                    SettingsDirectory.Create();

                // Both the read and the parse must succeed; otherwise the backup branch or an
                // empty object is used.
                if (!(FileStore.TryReadFile(SettingsFile, out string read) && FileStore.TryParseJson(read, out cache, true)))
                {
                    if (System.IO.File.Exists(BackupFile.FullName))
                    {
                        // With a backup present, parsing happens only through this callback, which
                        // parses an empty object; IsLoaded stays false, and Save stays a no-op,
                        // until the callback runs.
                        FileStore.WatchFileSync(SettingsFile, BackupFile, () =>
                        {
                            // reset cache
                            cache = new JObject();

                            // load cache objects
                            ParseSettings(cache);
                        });
                        // Returning here also releases the lock.
                        return;
                    }
                    else
                        cache = new JObject();
                }
            }
            // Reached only when the parse reported success without producing an object; the
            // exception message comes from ResourceKeys.
            if (cache == null)
                throw new Exception(ResourceKeys.SA());

            // load cache objects
            ParseSettings(cache);
        }
        public static void ParseSettings(JObject cache)
        {
            // FOLDERS
            if (cache[ResourceKeys.Cg()] != null)
            {
                System.Collections.Generic.IEnumerable<JToken> inputArray = cache[ResourceKeys.Cg()].Children();
                foreach (var item in inputArray)
                {
                    // cast to JProperty
                    JProperty input = (JProperty)item;

                    // set inc id
                    int id = int.Parse(input.Name);
                    // Keys must be integers, since int.Parse throws FormatException otherwise and
                    // ends the load; keys 3 and 9 leave PanelIdCounter at 9. Leftover keys count
                    // too, so a new folder never takes one of them.
                    if (id > ModifierRegistry.PanelIdCounter)
                        ModifierRegistry.PanelIdCounter = id;

                    // Unlicensed runs create no folders; every folder entry is held back
                    // unchanged.
                    if (!LicenseManager.IsLicensed()) // no folders in unlicensed version, keep as leftover
                    {
                        LeftoverFolders.Add(input);
                        continue;
                    }

                    // create folder
                    ModifierFolderSettings settings = new();
                    // The token is turned back into text so PopulateObject can fill the settings
                    // using JsonOptions.
                    JsonConvert.PopulateObject(input.Value.ToString(), settings, JsonOptions);
                    _ = new ModifierFolder(settings);
                }
            }

            // MODIFIERS
            int outputIndex = 0;
            if (cache[ResourceKeys.Sa()] != null)
            {
                System.Collections.Generic.IEnumerable<JToken> outputArray = cache[ResourceKeys.Sa()].Children();
                // Loaded modifiers get new IDs; starting above every key in the file keeps them
                // from meeting a leftover's key on save.
                ModifierRegistry.FolderIdCounter = Math.Max(ModifierRegistry.FolderIdCounter, outputArray.Select(item => int.TryParse(((JProperty)item).Name, out int key) ? key : 0).DefaultIfEmpty(0).Max());
                foreach (var item in outputArray)
                {
                    // cast to JProperty
                    JProperty output = (JProperty)item;

                    // unlicensed version only loads 10 modifiers
                    if (outputIndex++ >= 10 && !LicenseManager.IsLicensed())
                    {
                        // The post-increment counts every entry in file order, licensed or not, so
                        // when unlicensed only the first ten entries can load; an unknown or
                        // second keyboard entry among them still uses a slot, and the eleventh
                        // entry onward is held back.
                        LeftoverModifiers.Add(output);
                        continue;
                    }

                    // only one keyboard modifier in unlicensed version
                    if (!LicenseManager.IsLicensed() && TryFindModifierType(output.Value, out Type typeCheck) && typeCheck == typeof(KeyboardViewModel))
                    {
                        // Modifier.All is checked as entries are created, so the first keyboard
                        // entry in file order loads and later ones are held back.
                        if (Modifier.All.Where(d => d is KeyboardViewModel).Any())
                        {
                            LeftoverModifiers.Add(output);
                            continue;
                        }
                    }

                    // create modifier
                    if (!SettingsStore.TryCreateModifier(output.Value, out Modifier win))
                        LeftoverModifiers.Add(output);
                }
            }

            // update panel order
            ModifierRegistry.RefreshPanelIndices();

            // update modifier list
            ScriptBrowserView.Instance.RebuildItems();

            // update modifier counts
            Modifier.UpdateCounts();

            // save allowed to run
            IsLoaded = true;
        }

        // Fuction: TryCreateModifier(JToken, Modifier)
        // Class: SettingsStore
        public static bool TryCreateModifier(JToken output, out Modifier win)
        {
            // Finds the modifier type from the settings-type name in the token, creates that
            // settings type, fills it from the JSON and passes it to the modifier's constructor;
            // an unmatched name returns false with win set to null. Activator throws if the
            // modifier type has no constructor that takes its settings.
            if (!SettingsStore.TryFindModifierType(output, out Type type))
            {
                win = null;
                return false;
            }

            // SettingsType comes from the ModifierAttribute that Start stored for this type.
            var settings = (CyviTra.Modifiers.ModifierSettings)Activator.CreateInstance(ModifierRegistry.ModifierAttributes[type].SettingsType);
            JsonConvert.PopulateObject(output.ToString(), settings, JsonOptions);
            win = (Modifier)Activator.CreateInstance(type, settings);
            return true;
        }
        /// <summary>
        /// Compares the token's type string with each settings type's short Name, without its
        /// namespace, in ModifierTypes order; the first match wins, and a missing field matches
        /// nothing and gives false.
        /// </summary>
        public static bool TryFindModifierType(JToken module, out Type type)
        {
            // get type: read back as Save wrote it, through the same serializer settings
            string typeStr = module.ToObject<CyviTra.Modifiers.ModifierSettings>(JsonSerializer.Create(JsonOptions)).TypeIdentifier;

            // find modifier type by settings type name
            foreach (var item in ModifierRegistry.ModifierTypes)
            {
                if (ModifierRegistry.ModifierAttributes[item].SettingsType.Name == typeStr)
                {
                    type = item;
                    return true;
                }
            }
            type = null;
            return false;
        }

        // Fuction: Save()
        // Class: SettingsStore
        public static void Save()
        {
            lock (SaveLock)
            {
                if (!IsLoaded)
                    return;

                // create JSON structure
                JObject cache = new JObject();
                // output and input become the modifier and folder sections of the document.
                JObject output = new JObject();
                JObject input = new JObject();

                // MODIFIERS
                foreach (Modifier modifier in new System.Collections.Generic.List<Modifier>(Modifier.All))
                {
                    // convert to json
                    JObject builder = JObject.Parse(JsonConvert.SerializeObject(modifier.Settings(), JsonOptions));
                    // Keyed by the settings ID; JObject.Add throws ArgumentException on a repeated
                    // name, so live IDs and leftover keys must not coincide.
                    output.Add(modifier.Settings().ID.ToString(), builder);
                }
                foreach (var item in LeftoverModifiers)
                {
                    output.Add(item.Name, item.Value);
                }
                // Sections use the same ResourceKeys names that ParseSettings reads, so a saved
                // document loads back into the same structure.
                cache.Add(ResourceKeys.Sa(), output);

                // FOLDERS
                foreach (ModifierFolder folder in new System.Collections.Generic.List<ModifierFolder>(ModifierFolder.All))
                {
                    JObject builder = JObject.Parse(JsonConvert.SerializeObject(folder.Settings, JsonOptions));
                    input.Add(folder.Settings.ID.ToString(), builder);
                }
                foreach (var item in LeftoverFolders)
                {
                    input.Add(item.Name, item.Value);
                }
                cache.Add(ResourceKeys.Cg(), input);

                // add version info in-case of breaking changes in future versions
                cache.Add(new JProperty(ResourceKeys.CG(), global::A.AppInfo.BuildInfo.Build));

                // write cache objects to file
                FileStore.WriteFileIfChanged(cache.ToString(), SettingsFile);

                // set backup
                FileStore.BackupFileIfStale(SettingsFile, BackupDirectory, BackupMaxAge);
            }
        }
    }
}
