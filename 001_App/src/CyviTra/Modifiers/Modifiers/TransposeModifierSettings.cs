/*
 * Holds one integer Offset, which stays zero when absent from saved JSON.
 */
using System.Reflection;

namespace CyviTra.Modifiers.Modifiers
{
    // class TransposeModifierSettings
    [Obfuscation(Exclude = true)]
    public class TransposeModifierSettings : ModifierSettings
    {
        public int Offset;
    }
}
