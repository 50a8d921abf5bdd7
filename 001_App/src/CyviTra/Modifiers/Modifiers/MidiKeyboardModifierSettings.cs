/*
 * Keeps the keyboard-play options and a note-to-key map; the instance fields are saved through
 * SettingsStore, while the static DefaultValues table is shared and is not serialised by
 * Newtonsoft.
 */
using SharpHook.Data;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace CyviTra.Modifiers.Modifiers
{
    // class MidiKeyboardModifierSettings
    [Obfuscation(Exclude = true)]
    public class MidiKeyboardModifierSettings : ModifierSettings
    {
        // control options
        public bool SilenceMIDI = true;

        // playable keys
        public bool HoldMode = true; // hold notes instead of ring-mode
        /// <summary>
        /// Defaults to -1, outside the 0-1 range noted for it.
        /// </summary>
        public double ScrollOffset = -1; // 0-1
        /// <summary>
        /// Maps note number to SharpHook key code, with null allowed; it starts empty and a saved
        /// map replaces it, and the concurrent type allows access from several threads.
        /// </summary>
        public ConcurrentDictionary<int, KeyCode?> KeyValues = new();

        /// <summary>
        /// Covers notes 60 to 76: white keys sit on the A-to-semicolon row and black keys on the
        /// row above, e.g. 61 maps to W and 63 to E.
        /// </summary>
        public static Dictionary<int, KeyCode> DefaultValues = new Dictionary<int, KeyCode>()
        {
            // C4 - E5
            [60] = KeyCode.VcA,
            [61] = KeyCode.VcW,
            [62] = KeyCode.VcS,
            [63] = KeyCode.VcE,
            [64] = KeyCode.VcD,
            [65] = KeyCode.VcF,
            [66] = KeyCode.VcT,
            [67] = KeyCode.VcG,
            [68] = KeyCode.VcY,
            [69] = KeyCode.VcH,
            [70] = KeyCode.VcU,
            [71] = KeyCode.VcJ,
            [72] = KeyCode.VcK, // 72
            [73] = KeyCode.VcO,
            [74] = KeyCode.VcL,
            [75] = KeyCode.VcP,
            [76] = KeyCode.VcSemicolon,
        };
    }
}
