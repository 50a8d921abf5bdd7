/*
 * Sends simulated keystrokes through SharpHook's EventSimulator, as single presses or releases,
 * timed strokes, or held keys that repeat until told to stop. Every key goes through SimulateKey,
 * which first maps the key to the current keyboard layout when the user setting asks for it, doing
 * that mapping on the UI thread. There are also helpers that parse key names into codes, split
 * modifier keys from normal keys, and turn a combination into a shortcut string. All of these look
 * keys up in KeyCodeInfo, which ResetKeyMap rebuilds.
 */
using SharpHook;
using SharpHook.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyviTra;
using Avalonia.Threading;
using App.Model;

namespace App.Views
{
    /// <summary>
    /// An emulator of key presses.
    /// </summary>
    internal class KeySimulator
    {
        /// <summary>
        /// The event emulator.
        /// </summary>
        public static EventSimulator Simulator = new EventSimulator();

        /// <summary>
        /// Resets the key code map.
        /// </summary>
        public static void ResetKeyMap()
        {
            // KeyCodeInfo.Get and TryParse, used below, read the data that this call initializes.
            KeyCodeInfo.InitializeAll();
        }

        /// <summary>
        /// Emulates a key event.
        /// </summary>
        /// <param name="keys">The key combination to emulate.</param>
        /// <param name="action">The action to take.</param>
        /// <param name="holdDelayMs">Delay between key press and releases (when pressing the key combination)</param>
        /// <param name="strokeDelayMs">Delay between keys pressed or released (when pressing/releasing the whole combination)</param>
        /// <param name="stopCondition">When holding, returns true to stop holding the key combination.</param>
        /// <param name="releaseWhenDone">True to release the keys in key combinations after using and action, other false to not and instead keep to key combination active.</param>
        public static void SendKeys(List<KeyCode> keys, KeyAction action, int holdDelayMs = 50, int strokeDelayMs = 2, Func<bool> stopCondition = null, bool releaseWhenDone = true)
        {
            // The split is computed for every action, but only STROKE uses it. DOWN, UP and HOLD
            // send keys in the order given.
            var keyGroups = SplitModifierKeys(keys);
            switch (action)
            {
                case KeyAction.STROKE:
                    // A stroke runs on a background task, so SendKeys returns before it finishes.
                    // For example, [A, Ctrl] with the default delays sends: press Ctrl, 2 ms,
                    // press A, 2 ms, wait 50 ms, release A, 2 ms, release Ctrl, 2 ms, which is
                    // about 58 ms in total.
                    Task.Factory.StartNew(() =>
                    {
                        var pressedKeys = new List<KeyCode>();

                        foreach (var key in keyGroups.Key)
                        {
                            SimulateKey(key, true);
                            pressedKeys.Add(key);
                            Thread.Sleep(strokeDelayMs);
                        }
                        foreach (var key in keyGroups.Value)
                        {
                            SimulateKey(key, true);
                            pressedKeys.Add(key);
                            Thread.Sleep(strokeDelayMs);
                        }

                        Thread.Sleep(holdDelayMs);

                        // Keys are released in reverse order, so modifiers come up last and the
                        // target never sees the normal key without them.
                        pressedKeys.Reverse();
                        foreach (var key in pressedKeys)
                        {
                            KeySimulator.SimulateKey(key, false);
                            Thread.Sleep(strokeDelayMs);
                        }
                    });
                    break;
                case KeyAction.DOWN:
                    // DOWN runs on the caller's thread, with no delays and no release. The keys
                    // stay held until the caller sends UP.
                    foreach (var key in keys)
                    {
                        KeySimulator.SimulateKey(key, true);
                    }
                    break;
                case KeyAction.UP:
                    // UP releases keys in the given order, not in reverse order.
                    foreach (var key in keys)
                    {
                        KeySimulator.SimulateKey(key, false);
                    }
                    break;
                case KeyAction.HOLD:
                    // HOLD presses every key, waits 500 ms, and then presses the last key again
                    // every 25 ms. This continues until stopCondition returns true or the app
                    // shuts down, so one extra second of holding adds about 40 repeats.
                    // stopCondition must be supplied, because it is called with no null check.
                    Task.Factory.StartNew(async () =>
                    {
                        // keys must be non-empty here, since Last throws on an empty list. Only
                        // the last key repeats, while the other keys stay down from the DOWN call.
                        var lastKey = keys.Last();
                        SendKeys(keys, KeyAction.DOWN);
                        await Task.Delay(500);
                        while (stopCondition() == false && MainWindow.IsShuttingDown == false)
                        {
                            KeySimulator.SimulateKey(lastKey, true);
                            await Task.Delay(25);
                        }
                        // When releaseWhenDone is false, the keys stay held after the loop ends,
                        // and the caller has to release them with UP.
                        if (releaseWhenDone == true)
                        {
                            SendKeys(keys, KeyAction.UP);
                        }
                    });
                    break;
            }
        }

        /// <summary>
        /// Emulates a key being pressed or released.
        /// </summary>
        /// <param name="key">The key to be pressed/released.</param>
        /// <param name="press">If true pressing, if false releasing.</param>
        private static void SimulateKey(KeyCode key, bool press)
        {
            // CurrentSettings is read with no null check. It is set by every load branch in
            // SettingsManager, so Initialize must have run first. Mapping happens on every press
            // and every release.
            if (SettingsManager.CurrentSettings.ResolveInputLayout)
            {
                key = ResolveLayoutKey(key);
            }
            if (press == true)
            {
                A.Logger.A(DebugCategory.MIDI, wa.ResourceKeys.bk(), (wa.ResourceKeys.bL(), key), (wa.ResourceKeys.bl(), wa.ResourceKeys.bM()));
                Simulator.SimulateKeyPress(key);
            }
            else
            {
                A.Logger.A(DebugCategory.MIDI, wa.ResourceKeys.bk(), (wa.ResourceKeys.bL(), key), (wa.ResourceKeys.bl(), wa.ResourceKeys.bm()));
                Simulator.SimulateKeyRelease(key);
            }
        }

        /// <summary>
        /// Converts a list of key names to a list of key codes.
        /// </summary>
        /// <param name="names">The list of key names.</param>
        /// <returns>The list of key codes for the combination.</returns>
        public static List<KeyCode> ParseKeyNames(List<string> names)
        {
            // Names that don't parse are dropped without notice, so the result can be shorter than
            // the input or empty. An empty result passed to KeyComboTrigger would make its
            // constructor throw.
            var keys = new List<KeyCode>();
            foreach (var name in names)
            {
                if (KeyCodeInfo.TryParse(name, out var info) == true)
                {
                    keys.Add(info.KeyCode);
                }
            }
            return keys;
        }

        /// <summary>
        /// Splits a list of keys into modifier and normal keys.
        /// </summary>
        /// <param name="keys">The keys to split.</param>
        /// <returns>Splitting the group of keys.</returns>
        public static KeyValuePair<List<KeyCode>, List<KeyCode>> SplitModifierKeys(List<KeyCode> keys)
        {
            // Each group keeps the input order. The returned pair's Key holds the modifiers and
            // its Value holds the normal keys, which is the order that STROKE presses them in.
            var modifierKeys = new List<KeyCode>();
            var normalKeys = new List<KeyCode>();
            foreach (var key in keys)
            {
                if (KeyCodeInfo.Get(key).IsModifier)
                {
                    modifierKeys.Add(key);
                }
                else
                {
                    normalKeys.Add(key);
                }
            }
            return new KeyValuePair<List<KeyCode>, List<KeyCode>>(modifierKeys, normalKeys);
        }

        /// <summary>
        /// Converts a list of KeyCode objects to a code name for scripting.
        /// </summary>
        /// <param name="keys">The list of KeyCode objects.</param>
        /// <param name="action">The action to use for the key combination.</param>
        /// <param name="shownActions">Optional list of KeyAction where the action code name should be included.</param>
        /// <returns>The code name representing the list of key objects.</returns>
        public static string FormatShortcut(List<KeyCode> keys, KeyAction action = KeyAction.STROKE, KeyAction[] shownActions = null)
        {
            // Key names are joined with a separator, and an action suffix may be added. With
            // shownActions null, the suffix appears for every action except STROKE. With an array,
            // it appears only for the actions listed, STROKE included. For example, two keys with
            // HOLD and no array give first name, separator, second name, then "HOLD" in its
            // brackets.
            var shortcut = wa.ResourceKeys.a();
            var count = 0;
            foreach (var key in keys)
            {
                count++;
                var info = KeyCodeInfo.Get(key);
                // The separator comes before every name except the first, so n keys produce n-1
                // separators. An empty list returns only the starting value plus any suffix.
                if (count > 1)
                {
                    shortcut += wa.ResourceKeys.bN() + info.Name;
                }
                else
                {
                    shortcut += info.Name;
                }
            }
            if ((shownActions != null && shownActions.Contains(action) == true) || (shownActions == null && action != KeyAction.STROKE))
            {
                shortcut += wa.ResourceKeys.BK() + action.ToString().ToUpper() + wa.ResourceKeys.BL();
            }
            return shortcut;
        }

        /// <summary>
        /// Returns the key code for the current keyboard layout.
        /// </summary>
        /// <param name="key">The key code.</param>
        /// <returns>The correct key code for the keyboard layout.</returns>
        public static KeyCode ResolveLayoutKey(KeyCode key)
        {
            // Invoke blocks the caller until the mapping runs on the UI thread. A STROKE therefore
            // waits on the UI thread once for each press and each release.
            return Dispatcher.UIThread.Invoke(() =>
            {
                ushort? mapped = null;
                // On platforms other than macOS and Windows, mapped stays null and the key is
                // returned unchanged.
                if (OperatingSystem.IsMacOS())
                {
                    // The key's numeric value is passed as a ushort, and a mapped result is cast
                    // back to KeyCode.
                    mapped = A.MacKeyMapper.A((ushort)key);
                }
                else if (OperatingSystem.IsWindows())
                {
                    mapped = A.WindowsKeyMapper.A((ushort)key);
                }
                // Both a null result and the enum's default value are treated as no mapping, so
                // the original key is kept.
                var resolved = mapped.HasValue ? (KeyCode)mapped.Value : key;
                if (resolved == default(KeyCode))
                {
                    resolved = key;
                }
                A.Logger.A(DebugCategory.MIDI, wa.ResourceKeys.TC(), (wa.ResourceKeys.Tc(), key), (wa.ResourceKeys.TD(), resolved));
                return resolved;
            });
        }
    }
}
