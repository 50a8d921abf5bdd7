/*
 * Holds OutputDevices as a list of strings, which starts null because no initializer assigns it.
 */
using System.Collections.Generic;
using System.Reflection;

namespace CyviTra.Modifiers.Modifiers
{
    // class DeviceRoutingModifierSettings
    [Obfuscation(Exclude = true)]
    public class DeviceRoutingModifierSettings : ModifierSettings
    {
        public List<string> OutputDevices;
    }
}
