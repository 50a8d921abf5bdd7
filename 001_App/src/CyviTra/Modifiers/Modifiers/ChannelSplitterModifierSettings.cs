/*
 * Maps integer keys to flags; the starting map comes from ChannelSplitterHost.b(), and a saved map
 * replaces it whole.
 */
using System.Collections.Generic;
using System.Reflection;
using App.Model;

namespace CyviTra.Modifiers.Modifiers
{
    // class ChannelSplitterModifierSettings
    [Obfuscation(Exclude = true)]
    public class ChannelSplitterModifierSettings : ModifierSettings
    {
        public Dictionary<int, bool> OutputChannels = ChannelSplitterHost.b();
    }
}
