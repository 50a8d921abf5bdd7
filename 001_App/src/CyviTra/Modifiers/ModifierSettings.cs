/*
 * Serialisable settings for one modifier, where -1 and null mark a value as unset.
 */
using Avalonia.Media;
using Newtonsoft.Json;
using System.Reflection;

namespace CyviTra.Modifiers
{
    [Obfuscation(Exclude = true)]
    public class ModifierSettings
    {
        /// <summary>
        /// The Modifier constructor overwrites this with a fresh ID.
        /// </summary>
        public int ID = -1;

        /// <summary>
        /// -1 means no folder, as checked in Modifier.GetFolder.
        /// </summary>
        public int FolderID = -1;

        public int PanelIndex = -1;

        public bool IsExpanded = true;

        /// <summary>
        /// Null matches any device in MatchesMessage.
        /// </summary>
        public string? InputMIDIDeviceName;

        public string Name = "";

        public string Description = "";

        public bool IsActive = true;

        /// <summary>
        /// -1 matches every channel in MatchesMessage.
        /// </summary>
        public int InputChannel = -1;

        public bool PassThroughGeneratedMidi = true;

        public bool RecordGeneratedMidi;

        /// <summary>
        /// The Modifier constructor sets this to the settings class name.
        /// </summary>
        public string? TypeIdentifier;

        [JsonConverter(typeof(global::Views.NullableColorJsonConverter))]
        public System.Nullable<global::Avalonia.Media.Color> AccentColor { get; set; }
    }
}
