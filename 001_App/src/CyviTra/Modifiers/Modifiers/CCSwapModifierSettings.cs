/*
 * Holds input and output controller numbers as nullable ints, so either may be unset.
 */
using System.Reflection;

namespace CyviTra.Modifiers.Modifiers
{
    // class CCSwapModifierSettings
    [Obfuscation(Exclude = true)]
    public class CCSwapModifierSettings : ModifierSettings
    {
        public int? InputCCNumber;
        public int? OutputCCNumber;
    }
}
