/*
 * Serialisable folder settings. ID stays -1 until the parameterless ModifierFolder constructor
 * assigns one, and folders start collapsed, unlike modifiers.
 */
using Avalonia.Media;
using Newtonsoft.Json;
using System.Reflection;

namespace CyviTra.Modifiers
{
    [Obfuscation(Exclude = true)]
    public class ModifierFolderSettings
    {
        public int ID = -1;

        public int PanelIndex = -1;

        public string Name = wa.ResourceKeys.rz();

        public string Description = "";

        public bool IsActive = true;

        public bool IsExpanded;

        [JsonConverter(typeof(global::Views.NullableColorJsonConverter))]
        public System.Nullable<global::Avalonia.Media.Color> FolderColor { get; set; }
    }
}
