/*
 * Holds a translation folder's persisted state as public fields with defaults: colour components
 * and panel index start at -1, the folder starts active, and its text fields start from
 * ResourceKeys values.
 */
using wa;

#pragma warning disable CS1591, SA1600, SA1602
namespace CyviTra
{
	[System.Reflection.Obfuscation(Exclude = true)]
	public class TranslationFolderSettings
	{
		public int ID;
		public bool IsExpanded;
		public int PanelIndex = -1;
		public int ColorR = -1;
		public int ColorG = -1;
		public int ColorB = -1;
		public bool IsActive = true;
		public string Profile = ResourceKeys.CD();
		public string Name = ResourceKeys.a();
		public string Description = ResourceKeys.a();
	}
}
