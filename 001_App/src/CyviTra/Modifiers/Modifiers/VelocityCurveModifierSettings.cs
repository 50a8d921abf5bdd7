/*
 * Maps integer keys to integer values; the starting map comes from CurveModifier.b(), and a saved
 * map replaces it whole.
 */
using System.Collections.Generic;
using System.Reflection;

namespace CyviTra.Modifiers.Modifiers
{
    // class VelocityCurveModifierSettings
    [Obfuscation(Exclude = true)]
    public class VelocityCurveModifierSettings : ModifierSettings
    {
        public Dictionary<int, int> Curve = c.CurveModifier.b();
    }
}
