/*
 * Groups modifiers by ID. Each folder adds itself to the static All list on construction and
 * reports folder and coloured-folder counts. Membership is stored on the modifiers as FolderID,
 * not here. Remove removes the folder and rebuilds the browser items, and its
 * modifiers keep their stale FolderID, which then resolves to no folder.
 */
using Avalonia.Media;
using App.Views;
using App.Views2;
using CyviTra;
using CyviTra.Modifiers;

namespace App.Model
{
    public class ModifierFolder : ScheduledTask
    {
        public FolderRowView Binding;

        [global::System.Runtime.CompilerServices.SpecialName]
        public override TimeSpan GetPeriod()
        {
            return TimeSpan.FromSeconds(0.85);
        }

        public static List<ModifierFolder> All = new List<ModifierFolder>();

        public ModifierFolderSettings Settings = new ModifierFolderSettings();

        public volatile int RefreshVersion;

        /// <summary>
        /// Settings is assigned before the FolderRowView receives this folder.
        /// </summary>
        public ModifierFolder(ModifierFolderSettings settings)
        {
            this.Settings = settings;
            this.Binding = new FolderRowView(this);
            ModifierFolder.All.Add(this);
            ModifierFolder.ReportMetrics();
        }

        public ModifierFolder() : this(new ModifierFolderSettings
        {
            ID = ModifierRegistry.NextPanelId()
        }) { }

        /// <summary>
        /// Reports the folder count and how many folders have a FolderColor set.
        /// </summary>
        public static void ReportMetrics()
        {
            MainWindow.DiagnosticsCollector.A(new MetricEntry(wa.ResourceKeys.UH(), (double)ModifierFolder.All.Count, false, false, false));
            int c = 0;
            foreach (ModifierFolder folder in ModifierFolder.All)
            {
                if (folder.Settings.FolderColor != null)
                {
                    c++;
                }
            }
            MainWindow.DiagnosticsCollector.A(new MetricEntry(wa.ResourceKeys.Uh(), (double)c, false, false, false));
        }

        public void Remove()
        {
            ModifierFolder.All.Remove(this);
            ModifierRegistry.InvalidateModifierCache();
            global::Views.ScriptBrowserView.Instance.RebuildItems();
            ModifierFolder.ReportMetrics();
        }

        /// <summary>
        /// Linear search by settings ID that returns the first match or null.
        /// </summary>
        public static ModifierFolder? Find(int id)
        {
            foreach (ModifierFolder folder in ModifierFolder.All)
            {
                if (id == folder.Settings.ID)
                {
                    return folder;
                }
            }
            return null;
        }

        /// <summary>
        /// The num != null check keeps unfoldered modifiers out. For a folder with ID 0, a modifier
        /// with no folder gives null, whose GetValueOrDefault is 0, and that would otherwise match.
        /// </summary>
        public List<Modifier> GetModifiers()
        {
            List<Modifier> ret = new List<Modifier>();
            foreach (Modifier mod in Modifier.All)
            {
                int? num = mod.GetFolder()?.Settings.ID;
                int id = this.Settings.ID;
                if (num.GetValueOrDefault() == id & num != null)
                {
                    ret.Add(mod);
                }
            }
            return ret;
        }

        /// <summary>
        /// Fades both hover lines from opacity 1 to 0 as Progress runs from 0 to 1.
        /// </summary>
        public override void OnFrame(FrameProgress t)
        {
            ((global::Avalonia.Visual)this.Binding.TopHoverLine).Opacity = 1.0 - t.Progress;
            ((global::Avalonia.Visual)this.Binding.BottomHoverLine).Opacity = 1.0 - t.Progress;
        }
    }
}
