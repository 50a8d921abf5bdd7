/*
 * Settings object for a translation profile, holding just its name.
 */
using System.Reflection;

namespace CyviTra.Translations
{
	[Obfuscation(Exclude = true)]
	public class TranslationProfileSettings
	{
		public string Name;
	}
}
