/*
 * Subscribes to MIDI, OSC and key events and passes each one to every mapping in panel order.
 * After that it stores the latest MIDI controller value per controller number and the latest OSC
 * argument list per prefix, for later lookups. It also hands out increasing IDs for mappings and
 * folders, and keeps the panel indexes of folders and mappings dense and ordered. GetSortedTracks
 * caches its ordering, so any change to indexes, folder membership or the mapping list must be
 * followed by InvalidateTrackCache before the next dispatch.
 */
using App.Model;
using CyviTra;
using Melanchall.DryWetMidi.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace App.Views
{
	// Loads the program resources, forwards device input to every mapping and keeps the panel order
	class PanelManager
	{
		public static void Initialize()
		{
			// Subscribe to the events sent when new input is detected
			MidiDeviceManager.MessageFiltered += OnMidiMessage;
			OscBridge.MessageReceivedC += OnOscMessage;
			PressedKeyTracker.KeyPressedEvent += OnKeyPressed;
			PressedKeyTracker.KeyReleasedEvent += OnKeyReleased;

			// Load the settings, then save them
			SettingsStore.Load();
			// Load comes first because Save does nothing until a load has completed; saving
			// straight after writes the loaded state back to the primary file.
			SettingsStore.Save();

			// This timer will save all resources every X mins
			System.Timers.Timer automatic_save = new System.Timers.Timer(SettingsStore.AutoSaveInterval.TotalMilliseconds);
			// With AutoSaveInterval at 30 minutes the timer fires every 1,800,000 ms and calls
			// Save on a timer thread, where Save takes its own lock.
			automatic_save.Elapsed += new ElapsedEventHandler(OnTimerElapsed);
			automatic_save.Start();
			// and once more when the program closes
			MainWindow.ShuttingDown += (_, _) => SettingsStore.Save();
		}

		private static void OnTimerElapsed(object s, ElapsedEventArgs e)
		{
			SettingsStore.Save();
		}

		public static void DoNothing()
		{
			// Nothing required
		}






		// IDs System:
		public static int LastTrackId = 0; // Tracks the last used ID for mappings.
		public static int LastFolderId = 0; // Tracks the last used ID for folders.
		/// <summary>
		/// Maps a controller number to its last value; the MIDI handler writes it and
		/// GetCachedValue reads it. A null result from GetCachedValue means that number has never
		/// arrived, which is different from a stored 0.
		/// </summary>
		private static ConcurrentDictionary<int, int> ccValues = new ConcurrentDictionary<int, int>();
		private static ConcurrentDictionary<string, List<object>> oscValues = new ConcurrentDictionary<string, List<object>>(); // Contains the last OSC values received for each prefix

		// Get a unique ID for a mapping
		public static int NextTrackId()
		{
			// Increments before returning, so with LastTrackId at 0 the first ID is 1. ApplyJson
			// raises LastTrackId to the highest loaded ID, so new IDs don't reuse saved ones.
			LastTrackId++;
			return LastTrackId;
		}

		// Get a unique ID for an folder
		public static int NextFolderId()
		{
			LastFolderId++;
			return LastFolderId;
		}






		// Flags whether any mapping is still running
		public static void UpdateActiveFlag()
		{
			bool delay = false;
			List<Translation> mappings = GetSortedTracks();
			for (int i = mappings.Count - 1; i >= 0; i--)
			{
				if (mappings[i].IsRunning()) { delay = true; break; }
			}

			// Update the mapping manager
			Translation.IsSuspended = delay;
		}






		// Forwards MIDI messages from the devices onto every mapping.
		private static void OnMidiMessage(object s, EventArgs e)
		{
			MidiMessage i = (MidiMessage)s;
			// The sender carries the message. A message already marked handled is neither
			// forwarded nor recorded.
			if (i.IsHandled) { return; }

			// Forward the event to every mapping
			List<Translation> mappings = GetSortedTracks();
			for (int i2 = 0; i2 < mappings.Count; i2++)
			{
				mappings[i2].OnMidiInput(i);
			}

			// The value is recorded only after every mapping has seen the message, so a lookup
			// made while handling this message still returns the previous value.
			RecordMidiValue(i);
		}

		// Forwards OSC messages onto every mapping.
		private static void OnOscMessage(object s, OscEventArgs e)
		{
			if (e.Message.IsMarked) { return; }

			// Forward the event to every mapping
			List<Translation> mappings = GetSortedTracks();
			for (int i = 0; i < mappings.Count; i++)
			{
				mappings[i].OnOscInput(e.Message);
			}

			RecordOscValues(e.Message);
		}

		// Forwards key presses onto every mapping.
		private static void OnKeyPressed(object s, EventArgs e)
		{
			// Forward the event to every mapping
			PressedKeyTracker.KeyStateEventArgs args = e as PressedKeyTracker.KeyStateEventArgs;
			List<Translation> mappings = GetSortedTracks();
			for (int i = 0; i < mappings.Count; i++)
			{
				mappings[i].OnKeyDown(args.KeyCode);
			}
		}

		private static void OnKeyReleased(object s, EventArgs e)
		{
			// Forward the event to every mapping
			PressedKeyTracker.KeyStateEventArgs args = e as PressedKeyTracker.KeyStateEventArgs;
			List<Translation> mappings = GetSortedTracks();
			for (int i = 0; i < mappings.Count; i++)
			{
				mappings[i].OnKeyUp(args.KeyCode);
			}
		}

		// Stores the values received from devices, so they can be looked up later
		private static void RecordMidiValue(MidiMessage i)
		{
			// Record control change messages
			if (i.Event.EventType == MidiEventType.ControlChange)
			{
				// Data1 is the controller number and Data2 its value, and a newer message
				// overwrites the old one: CC 7 set to 100 and then to 64 leaves 64.
				ccValues[i.Data1] = i.Data2;
			}
		}

		private static void RecordOscValues(LabeledList e)
		{
			// The prefix text is the key, and the arguments are copied into a new list that
			// replaces any earlier one.
			oscValues[e.Prefix.ToString()] = e.Items.ToList<object>();
		}

		// Get the last value of a MIDI CC number. Returns null when no message for that CC number has arrived.
		public static int? GetCachedValue(int number)
		{
			if (ccValues.TryGetValue(number, out int value)) { return value; }
			else { return null; }
		}

		// Returns the last OSC values received for a prefix, or null
		public static List<object> GetCachedList(string uid)
		{
			if (oscValues.TryGetValue(uid, out List<object> value)) { return value; }
			else { return null; }
		}







		// Replaces the script in all the mappings that use the old one.
		public static void RenameScript(string old, string script)
		{
			foreach (var mapping in Translation.All)
			{
				// Uses an exact string match; each renamed mapping then calls a on its input
				// handler when it has one.
				if (mapping.Settings.Script == old)
				{
					mapping.Settings.Script = script;
					mapping.InputHandler?.a();
				}
			}
		}





		// Position management:

		// Update the panel indexs for everything, ensuring no gaps in between
		public static void RefreshPanelIndices()
		{
			// Folders and root-level mappings share one numbering. When activation is not valid,
			// every mapping joins the root level, even one that has a folder.
			List<object> mapping_folders = new List<object>(Folder.Instances);
			foreach (var mapping in Translation.All)
			{
				if (mapping.Folder == null || !LicenseManager.IsActivationValid()) { mapping_folders.Add(mapping); }
			}

			mapping_folders.Sort(delegate (object a, object b) { return PanelManager.GetPanelIndex(a).CompareTo(PanelManager.GetPanelIndex(b)); });

			// Renumbers from 1 without gaps, so indexes 3, 7 and 12 become 1, 2 and 3; each
			// folder's own mappings are then renumbered from 1 in the same way.
			int a1 = 0;
			foreach (var mapping_folder in mapping_folders)
			{
				a1++;
				if (mapping_folder is Folder folder)
				{
					folder.Config.PanelIndex = a1;

					// Order the mappings now too
					List<Translation> mappings = folder.GetTracks();
					mappings.Sort(delegate (Translation a, Translation b) { return a.Settings.PanelIndex.CompareTo(b.Settings.PanelIndex); });

					int a2 = 0;
					foreach (var mapping in mappings)
					{
						a2++;
						mapping.Settings.PanelIndex = a2;
					}
				}
				else if (mapping_folder is Translation mapping) { mapping.Settings.PanelIndex = a1; }
			}
		}

		// Get the panel index of a folder or mapping
		public static int GetPanelIndex(object obj)
		{
			if (obj == null) { return -1; }
			if (obj is Folder folder) { return folder.Config.PanelIndex; }
			if (obj is Translation mapping) { return mapping.Settings.PanelIndex; }

			return -1;
		}

		// Assign an index to an object. Update the other values.
		public static void MovePanel(object obj, int index)
		{
			// Get a list of mapping folders, and mappings (only in root, if mapping)
			List<object> level = new List<object>();
			// A folder or a root-level mapping is shifted against all mappings and folders, while
			// a mapping inside a folder is shifted only against that folder's mappings.
			if (obj is Folder)
			{
				level.AddRange((IEnumerable<object>)(new List<Translation>(Translation.All)));
				level.AddRange((IEnumerable<object>)(new List<Folder>(Folder.Instances)));
			}
			else if (obj is Translation mapping)
			{
				if (mapping.Folder == null) //is in root
				{
					level.AddRange((IEnumerable<object>)(new List<Translation>(Translation.All)));
					level.AddRange((IEnumerable<object>)(new List<Folder>(Folder.Instances)));
				}
				else { level.AddRange((IEnumerable<object>)(new List<Translation>(mapping.Folder.GetTracks()))); }
			}

			ShiftPanelIndices(index, obj, level);
			InvalidateTrackCache();
		}

		private static void ShiftPanelIndices(int index, object obj, List<object> level)
		{
			int old_index = GetPanelIndex(obj);
			int min = Math.Min(index, old_index);
			int max = Math.Max(index, old_index);
			int dir = 1;
			// Entries with indexes from min up to max-1 move one step toward the gap. Moving from
			// 2 to 5 shifts 3 and 4 to 2 and 3 and puts the object at 4; moving from 5 to 2 shifts
			// 2, 3 and 4 to 3, 4 and 5 and puts the object at 2.
			if (index > old_index) { dir = -1; index += -1; }

			foreach (var o in level)
			{
				if (obj == o) { continue; }
				if (o is Folder folder2)
				{
					if (folder2.Config.PanelIndex >= min && folder2.Config.PanelIndex < max) { folder2.Config.PanelIndex += dir; }
				}
				else if (o is Translation mapping2)
				{
					if (mapping2.Settings.PanelIndex >= min && mapping2.Settings.PanelIndex < max) { mapping2.Settings.PanelIndex += dir; }
				}
			}

			if (obj is Folder folder) { folder.Config.PanelIndex = index; }
			else if (obj is Translation mapping) { mapping.Settings.PanelIndex = index; }
		}

		// Assigns a mapping to a different folder
		public static void SetFolder(object matrix, Folder folder)
		{
			if (matrix is Translation mapping)
			{
				mapping.Folder = folder;
				mapping.Settings.FolderID = folder == null ? -1 : folder.Config.ID;
				// int.MinValue sorts the mapping before every other entry at its new level, so the
				// next RefreshPanelIndices gives it index 1.
				mapping.Settings.PanelIndex = int.MinValue;
				InvalidateTrackCache();
			}
		}

		// Obtain a list of mappings, ordered, for the lists in the UI to match the back-end. Useful for filling the mapping manager panel.
		public static List<Translation> GetSortedTracks()
		{
			// Use the stored value, if possible
			// If null, re-calculate
			if (cachedTracks != null) { return cachedTracks; }

			List<Translation> mappings = new List<Translation>(Translation.All);
			mappings.Sort(delegate (Translation a, Translation b)
			{
				int ai = a.Settings.PanelIndex;
				int bi = b.Settings.PanelIndex;
				// Mappings in different folders are compared by their folders' indexes, while a
				// root mapping keeps its own index, so a folder's mappings sort together as one
				// block. Ties, such as a root mapping and a folder both at index 2, fall back to
				// the mapping ID.
				if (a.Folder != b.Folder)
				{
					if (a.Folder != null) { ai = a.Folder.Config.PanelIndex; }
					if (b.Folder != null) { bi = b.Folder.Config.PanelIndex; }
				}

				// If the indexes are the same, sort by ID
				if (ai == bi) { return a.Settings.ID.CompareTo(b.Settings.ID); }

				return ai.CompareTo(bi);
			});

			// The cached list itself is returned, so every caller shares it until
			// InvalidateTrackCache clears it.
			cachedTracks = mappings;
			return cachedTracks;
		}
		private static List<Translation> cachedTracks = null;
		public static void InvalidateTrackCache()
		{
			cachedTracks = null;
		}
	}
}
