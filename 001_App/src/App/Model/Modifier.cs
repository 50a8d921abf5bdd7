/*
 * Base class for modifiers. Each instance adds itself to the static All list on construction and
 * takes its name, description and settings type from its ModifierAttribute. Usage counts are
 * reported to the diagnostics collector whenever the list changes. Folder membership is stored
 * only as FolderID in the settings and is looked up through ModifierFolder on each access, so
 * effective active and expanded state combine the modifier's own flags with its folder's.
 */
using Avalonia.Controls;
using Avalonia.Media;
using App.Views;
using App.Views2;
using CyviTra;
using CyviTra.Modifiers;


namespace App.Model
{
    public abstract class Modifier : ScheduledTask
    {
        public abstract ModifierSettings Settings();

        /// <summary>
        /// Every construction assigns a new ID from ModifierRegistry.NextFolderId, replacing any ID
        /// the settings already had. The concrete type must have an entry in
        /// ModifierRegistry.ModifierAttributes.
        /// </summary>
        public Modifier(ModifierSettings settings)
        {
            ModifierRegistry.InvalidateModifierCache();
            ModifierAttribute attrib = ModifierRegistry.ModifierAttributes[this.GetType()];
            this.name = attrib.Name;
            this.description = attrib.Description;
            this.settingsType = attrib.SettingsType;
            settings.TypeIdentifier = settings.GetType().Name;
            settings.ID = ModifierRegistry.NextFolderId();
            Modifier.All.Add(this);
            Modifier.UpdateCounts();
        }

        /// <summary>
        /// Linear search by settings ID that returns the first match or null.
        /// </summary>
        public static Modifier? Find(int id)
        {
            foreach (Modifier mod in Modifier.All)
            {
                if (mod.Settings().ID == id)
                {
                    return mod;
                }
            }
            return null;
        }

        /// <summary>
        /// Creates the settings through the settings type's parameterless constructor and passes
        /// them to a modType constructor that takes that one argument. Activator throws if either
        /// constructor is missing.
        /// </summary>
        public static Modifier CreateModifier(Type modType)
        {
            ModifierAttribute attrib = ModifierRegistry.ModifierAttributes[modType];
            return (Modifier)Activator.CreateInstance(modType, new object[]
            {
                Activator.CreateInstance(attrib.SettingsType)
            });
        }

        public void Remove()
        {
            Modifier.All.Remove(this);
            ModifierRegistry.InvalidateModifierCache();
            global::Views.ScriptBrowserView.Instance.RebuildItems();
            Modifier.UpdateCounts();
        }

        /// <summary>
        /// Reports the total count, then one metric per distinct GetName() name. For example,
        /// two modifiers named X and one named Y report 3, then X: 2 and Y: 1.
        /// </summary>
        public static void UpdateCounts()
        {
            MainWindow.DiagnosticsCollector.A(new MetricEntry(wa.ResourceKeys.UG(), (double)Modifier.All.Count, false, false, false));
            Dictionary<string, int> modCounts = new Dictionary<string, int>();
            foreach (Modifier mod in Modifier.All)
            {
                if (modCounts.ContainsKey(mod.GetName()))
                {
                    modCounts[mod.GetName()]++;
                }
                else
                {
                    modCounts.Add(mod.GetName(), 1);
                }
            }
            foreach (string key in modCounts.Keys)
            {
                MainWindow.DiagnosticsCollector.A(new MetricEntry(wa.ResourceKeys.Ug() + key.Replace(wa.ResourceKeys.BH(), wa.ResourceKeys.Cb()), (double)modCounts[key], false, false, false));
            }
        }

        /// <summary>
        /// Matches when the device name is null or equal to midi.Panel.Device.GetName(), and InputChannel
        /// is -1 or equal to midi.Panel.Channel. For example, InputChannel 3 with no device name matches
        /// channel 3 from any device.
        /// </summary>
        public bool MatchesMessage(ChangeRequest midi)
        {
            return (this.Settings().InputMIDIDeviceName == null || !(this.Settings().InputMIDIDeviceName != midi.Panel.Device.GetName())) && ((this.Settings().InputChannel == -1 || this.Settings().InputChannel == midi.Panel.Channel) && true);
        }

        /// <summary>
        /// Fades both lines as Progress goes from 0 to 1, so 0.25 gives opacity 0.75. SetUiBinding
        /// must have been called first.
        /// </summary>
        public override void OnFrame(FrameProgress t)
        {
            this.ApplyState(t);
            ((global::Avalonia.Visual)this.GetUiBinding().SideLine).Opacity = 1.0 - t.Progress;
            ((global::Avalonia.Visual)this.GetUiBinding().TrunkLine).Opacity = 1.0 - t.Progress;
        }

        /// <summary>
        /// A FolderID that points at a folder no longer in ModifierFolder.All resolves to null and
        /// counts as no folder, so only the modifier's own flag applies.
        /// </summary>
        public bool IsEffectivelyActive()
        {
            return this.Settings().IsActive && (this.GetFolder() == null || this.GetFolder().Settings.IsActive);
        }

        public bool IsEffectivelyExpanded()
        {
            return this.Settings().IsExpanded && (this.GetFolder() == null || this.GetFolder().Settings.IsExpanded);
        }

        public abstract Control UiControl();

        public abstract bool TryHandle(List<ChangeRequest> p0);

        [global::System.Runtime.CompilerServices.SpecialName]
        public string GetName()
        {
            return this.name;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public string GetDescription()
        {
            return this.description;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public Type GetSettingsType()
        {
            return this.settingsType;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public ModifierEntryView GetUiBinding()
        {
            return this.uiBinding;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public void SetUiBinding(ModifierEntryView value)
        {
            this.uiBinding = value;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public ModifierFolder? GetFolder()
        {
            // The folder is looked up on every call, so removing a folder takes effect without
            // touching its members.
            if (this.Settings().FolderID != -1)
            {
                return ModifierFolder.Find(this.Settings().FolderID);
            }
            return null;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public void SetFolder(ModifierFolder? value)
        {
            this.Settings().FolderID = ((value == null) ? -1 : value.Settings.ID);
        }

        public abstract void SetAccentColor(Color? p0);

        public abstract void ApplyState(FrameProgress p0);

        public static List<Modifier> All = new List<Modifier>();

        private readonly string name;

        private readonly string description;

        private readonly Type settingsType;

        private ModifierEntryView uiBinding;

        public volatile int RefreshVersion = 0;

        public const int DefaultCount = 10;
    }
}
