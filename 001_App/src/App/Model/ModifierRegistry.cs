/*
 * Keeps the modifier chain that live MIDI passes through and the panel order that decides its
 * sequence. Start must run first: it fills ModifierAttributes from ModifierTypes, subscribes to
 * observed messages, loads and then saves settings, and starts a repeating autosave. Each
 * unhandled message is wrapped in a ChangeRequest and walked through a cached, sorted copy of the
 * modifiers. Requests still flagged to notify reach the output devices and, if flagged, the
 * recorder. The panel-index methods renumber, shift and move folders and modifiers, and clear the
 * sort cache so the next dispatch sees the new order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using App.Views;
using App.Views2;
using c;

namespace App.Model
{
    // Class: ModifierRegistry
    public class ModifierRegistry
    {
        // static variables
        public static int FolderIdCounter = 0;
        /// <summary>
        /// Both counters are pre-incremented by their Next methods, so from 0 the first id handed
        /// out is 1; SettingsStore.ParseSettings raises PanelIdCounter to the largest folder key it
        /// loads, e.g. keys 3 and 9 leave it at 9.
        /// </summary>
        public static int PanelIdCounter = 0;
        /// <summary>
        /// TryFindModifierType scans this list in order and takes the first type whose attribute's
        /// SettingsType name matches, and Start looks up a ModifierAttribute for every entry, so
        /// each listed type needs one with a SettingsType.
        /// </summary>
        public static List<Type> ModifierTypes = new()
        {
            typeof(KeyboardViewModel),
            typeof(ControlChangeSwapModifier),
            typeof(CurveModifier),
            typeof(CcSwapSettingsHost),
            typeof(ChannelSplitterHost),
            typeof(DeviceRoutingHost)
        };
        /// <summary>
        /// Filled only by Start; Dictionary.Add throws on a repeated key, so Start can run only
        /// once per process.
        /// </summary>
        public static Dictionary<Type, CyviTra.Modifiers.ModifierAttribute> ModifierAttributes = new();
        /// <summary>
        /// volatile so the write made in Shutdown is seen by other threads without a lock.
        /// </summary>
        public static volatile bool IsShutdown = false;
        /// <summary>
        /// null marks the sorted order as stale; GetSortedModifiers rebuilds it on demand and
        /// InvalidateModifierCache clears it after an index or folder change.
        /// </summary>
        private static List<Modifier> SortedModifiers = null;

        // Fuction: Start()
        // Class: ModifierRegistry
        public static void Start()
        {
            foreach (Type modifierType in ModifierTypes)
            {
                ModifierAttributes.Add(modifierType, modifierType.GetCustomAttribute<CyviTra.Modifiers.ModifierAttribute>());
            }

            // subscribe to observed midi messages
            MidiDeviceManager.MessageObserved += OnMessageObserved;

            // load folder/modifier data
            SettingsStore.Load();

            // save folder/modifier data
            SettingsStore.Save();
            // An AutoSaveInterval of 30 minutes gives 1,800,000 ms; System.Timers.Timer repeats by
            // default and raises Elapsed on a thread-pool thread, so autosaves can overlap other
            // saves and rely on the lock inside SettingsStore.Save.
            System.Timers.Timer timer = new System.Timers.Timer(SettingsStore.AutoSaveInterval.TotalMilliseconds);
            timer.Elapsed += (s, e) => SettingsStore.Save();
            timer.Start();
        }

        // Fuction: Shutdown()
        // Class: ModifierRegistry
        public static void Shutdown()
        {
            // Saving comes before the flag is raised; Save itself writes nothing unless settings
            // finished loading.
            SettingsStore.Save();
            IsShutdown = true;
        }

        // Fuction: NextFolderId()
        // Class: ModifierRegistry
        public static int NextFolderId()
        {
            FolderIdCounter++;
            return FolderIdCounter;
        }

        // Fuction: NextPanelId()
        // Class: ModifierRegistry
        public static int NextPanelId()
        {
            PanelIdCounter++;
            return PanelIdCounter;
        }

        // Fuction: OnMessageObserved(sender, e)
        // Class: ModifierRegistry
        private static void OnMessageObserved(object sender, EventArgs e)
        {
            // The message travels as the event sender, not in the event args.
            MidiMessage input = sender as MidiMessage;
            if (input.IsHandled) // ignore handled messages
            {
                return;
            }

            // notifyOnChange is false, so the raw input reaches outputs only if some modifier sets
            // NotifyOnChange on a request in the list; a message no modifier touches is not
            // forwarded.
            Dispatch(new ChangeRequest(input, false), GetSortedModifiers());
        }

        // Fuction: Dispatch(request, outputs)
        // Class: ModifierRegistry
        private static void Dispatch(ChangeRequest request, List<Modifier> outputs = null)
        {
            // get modifiers
            if (outputs == null)
                outputs = GetSortedModifiers();

            // main output
            List<ChangeRequest> list1 = new List<ChangeRequest>() { request };
            // list2 collects requests a modifier released by clearing KeepInList: they leave
            // list1, so later modifiers never see them, yet they are appended back at the end and
            // still delivered. Trace: list1 = [r]; modifier A handles it and clears r.KeepInList,
            // so r moves to list2; modifier B gets an empty list1; the final list is [r].
            List<ChangeRequest> list2 = new List<ChangeRequest>();
            // The order comes from GetSortedModifiers, so panel order decides which modifier sees
            // a request first.
            foreach (Modifier output in outputs)
            {
                // Inactive modifiers are skipped without calling TryHandle; TryHandle works on the
                // live list1 and may change the requests and their flags, and only a true result
                // triggers scheduling and the release sweep.
                if (output.IsEffectivelyActive() && output.TryHandle(list1))
                {
                    output.Schedule(0);
                    if (output.GetFolder() != null)
                        output.GetFolder().Schedule(0);

                    // Iterates a copy because removing from list1 inside its own foreach would
                    // throw InvalidOperationException.
                    foreach (ChangeRequest e in new List<ChangeRequest>(list1))
                    {
                        if (e.KeepInList) continue;
                        list2.Add(e);
                        list1.Remove(e);
                    }
                }
            }

            // Requests kept to the end are sent before released ones.
            list1.AddRange(list2);
            foreach (ChangeRequest e in list1)
            {
                if (e.NotifyOnChange) // send message to output devices
                {
                    MidiDeviceManager.SendToOutputs(e.Panel);
                    // RaiseRefresh is only read inside the notify branch, so the recorder sees
                    // only requests that were also sent to outputs.
                    if (e.RaiseRefresh) // pass message to the recorder
                        Recorder.OnMidiEvent(e.Panel, null);
                }
            }
        }

        // Fuction: RefreshPanelIndices()
        // Class: ModifierRegistry
        public static void RefreshPanelIndices()
        {
            // The top level holds every folder plus the modifiers without a folder; while
            // activation is not valid, foldered modifiers are added at the top level too.
            List<object> sortedPanels = new List<object>(ModifierFolder.All);
            foreach (Modifier output in Modifier.All)
            {
                if (output.GetFolder() == null || !LicenseManager.IsActivationValid())
                {
                    sortedPanels.Add(output);
                }
            }
            // Sorting by current index and then numbering from 1 closes gaps and pulls outliers
            // into range: indices int.MinValue, 3 and 7 become 1, 2 and 3, which is how a modifier
            // just moved by MoveToFolder lands first. List.Sort is not stable, so equal indices
            // may come out in any order.
            sortedPanels.Sort((d, e) => GetPanelIndex(d).CompareTo(GetPanelIndex(e)));

            int outputIndex = 0;
            foreach (var item in sortedPanels)
            {
                outputIndex++;
                if (item is ModifierFolder folder)
                {
                    folder.Settings.PanelIndex = outputIndex;

                    List<Modifier> childOutputs = folder.GetModifiers();
                    childOutputs.Sort((d, e) => d.Settings().PanelIndex.CompareTo(e.Settings().PanelIndex));

                    // Children are numbered from 1 within their own folder, independent of the
                    // top-level count.
                    int childIndex = 0;
                    foreach (Modifier output in childOutputs)
                    {
                        childIndex++;
                        output.Settings().PanelIndex = childIndex;
                    }
                }
                else if (item is Modifier output)
                {
                    output.Settings().PanelIndex = outputIndex;
                }
            }
        }

        // Fuction: GetPanelIndex(panel)
        // Class: ModifierRegistry
        public static int GetPanelIndex(object panel)
        {
            // Null and unknown objects get -1, which sorts before any index of 0 or more.
            if (panel == null)
                return -1;
            if (panel is ModifierFolder folder)
                return folder.Settings.PanelIndex;
            if (panel is Modifier output)
                return output.Settings().PanelIndex;
            return -1;
        }

        // Fuction: SetPanelIndex(panel, position)
        // Class: ModifierRegistry
        public static void SetPanelIndex(object panel, int position)
        {
            // The peer set decides whose indices shift: a folder or a modifier without a folder
            // shifts among the modifiers without a folder and all folders, and a foldered modifier
            // shifts only among its folder's modifiers. For any other object the list stays empty
            // and no index changes.
            List<object> items = new();
            if (panel is ModifierFolder)
            {
                items.AddRange(new List<object>(Modifier.All.Where(m => m.GetFolder() == null))); // get all modifiers without a folder
                items.AddRange(new List<object>(ModifierFolder.All)); // get all folders
            }
            else if (panel is Modifier output)
            {
                if (output.GetFolder() == null)
                {
                    items.AddRange(new List<object>(Modifier.All.Where(m => m.GetFolder() == null))); // get all modifiers without a folder
                    items.AddRange(new List<object>(ModifierFolder.All)); // get all folders
                }
                else
                {
                    items.AddRange(new List<object>(output.GetFolder().GetModifiers())); // get all modifiers of the folder
                }
            }

            ShiftPanelIndices(position, panel, items);
            // Dispatch order depends on these indices, so the cached sort must be dropped.
            InvalidateModifierCache();
        }
        private static void ShiftPanelIndices(int position, object panel, List<object> items)
        {
            // position names the slot before the item now there. Moving up, from 5 to 2: items at
            // 2, 3 and 4 shift by +1 to 3, 4 and 5, and the panel takes 2. Moving down, from 2 to
            // 5: offset is -1 and position becomes 4; items at 3 and 4 drop to 2 and 3, and the
            // panel takes 4. The range is half-open, so the item at maxPosition never moves; equal
            // positions change nothing.
            int oldPosition = GetPanelIndex(panel);
            int minPosition = Math.Min(position, oldPosition);
            int maxPosition = Math.Max(position, oldPosition);

            int offset = 1;
            if (position > oldPosition)
            {
                offset = -1;
                position += -1; // adjust specified position
            }

            foreach (var item in items)
            {
                // The reference comparison keeps the moving panel itself out of the shift.
                if (panel != item)
                {
                    // FOLDERS
                    if (item is ModifierFolder folder)
                    {
                        if (folder.Settings.PanelIndex >= minPosition && folder.Settings.PanelIndex < maxPosition)
                        {
                            folder.Settings.PanelIndex += offset;
                        }
                        continue;
                    }

                    // MODIFIERS
                    if (item is Modifier output)
                    {
                        if (output.Settings().PanelIndex >= minPosition && output.Settings().PanelIndex < maxPosition)
                        {
                            output.Settings().PanelIndex += offset;
                        }
                    }
                }
            }

            // FOLDERS
            if (panel is ModifierFolder pFolder)
                pFolder.Settings.PanelIndex = position;

            // MODIFIERS
            if (panel is Modifier pOutput)
                pOutput.Settings().PanelIndex = position;
        }

        // Fuction: MoveToFolder(panel, folder)
        // Class: ModifierRegistry
        public static void MoveToFolder(object panel, ModifierFolder folder)
        {
            // MODIFIERS
            if (panel is Modifier output)
            {
                output.SetFolder(folder);
                // FolderID -1 marks the top level; folders passed as panel are ignored by this
                // method.
                output.Settings().FolderID = folder == null ? -1 : folder.Settings.ID;
                // int.MinValue sorts the modifier first, so the next RefreshPanelIndices gives it
                // index 1 in its new level; until that runs, the value stays int.MinValue.
                output.Settings().PanelIndex = int.MinValue;

                InvalidateModifierCache();
            }
        }

        // Fuction: GetSortedModifiers()
        // Class: ModifierRegistry
        public static List<Modifier> GetSortedModifiers()
        {
            // Callers always get a copy, so Dispatch can iterate while another call clears or
            // rebuilds the cache.
            List<Modifier> cached = SortedModifiers;
            if (cached != null)
                return new List<Modifier>(cached);

            List<Modifier> outputs = new List<Modifier>(Modifier.All);
            outputs.Sort(CompareByFolderIndex);
            SortedModifiers = outputs;
            return new List<Modifier>(outputs);
        }
        /// <summary>
        /// Within one folder, or among top-level modifiers, their own indices decide; across
        /// folders each side uses its folder's index, or its own index if it has no folder, so a
        /// folder's modifiers sort as a block at the folder's position. Example: a folder at 2
        /// holds children 1 and 2 and a top-level modifier sits at 3; each child compares 2 against
        /// 3 and comes first.
        /// </summary>
        private static int CompareByFolderIndex(Modifier d, Modifier e)
        {
            int first = d.Settings().PanelIndex;
            int second = e.Settings().PanelIndex;
            if (d.GetFolder() != e.GetFolder())
            {
                if (d.GetFolder() != null)
                    first = d.GetFolder().Settings.PanelIndex;
                if (e.GetFolder() != null)
                    second = e.GetFolder().Settings.PanelIndex;
            }
            return first.CompareTo(second);
        }
        public static void InvalidateModifierCache()
        {
            SortedModifiers = null;
        }
    }

    // class ChangeRequest
    public class ChangeRequest
    {
        // variables
        public readonly MidiMessage Panel;
        /// <summary>
        /// Checked at the end of Dispatch: only requests with this set go to the output devices.
        /// </summary>
        public bool NotifyOnChange = true;
        public bool RaiseRefresh = true;
        /// <summary>
        /// true keeps the request visible to later modifiers; a modifier that handles it and clears
        /// this takes it out of the rest of the chain, though it is still delivered.
        /// </summary>
        public bool KeepInList = true;

        // constructor
        public ChangeRequest(MidiMessage message, bool notifyOnChange = true)
        {
            // variables
            this.Panel = message;
            // Defaults to true; ModifierRegistry passes false for raw input.
            this.NotifyOnChange = notifyOnChange;
        }
    }
}
