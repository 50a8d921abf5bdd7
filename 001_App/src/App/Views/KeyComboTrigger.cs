/*
 * Runs app shortcuts when their key combinations are held down, by checking every registered
 * combination against the tracked pressed keys on each key press and key release. Each instance
 * adds itself to a shared static list, and the first instance subscribes two handlers to
 * PressedKeyTracker; those handlers are never removed. A per-instance isPressed flag makes each
 * callback fire once per full press, and the combination is armed again as soon as it stops
 * matching.
 */
using SharpHook;
using SharpHook.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using Melanchall.DryWetMidi.Common;
using Avalonia.Threading;
using CyviTra;
using App.Model;

namespace App.Views
{
    /// <summary>
    /// An app key combination invoker.
    /// </summary>
    internal class KeyComboTrigger
    {
        /// <summary>
        /// A listing of all active key combinations.
        /// </summary>
        private static List<KeyComboTrigger> ActiveCombos = new();
        /// <summary>
        /// A listing of the keys involved in this key combination.
        /// </summary>
        private List<KeyCode> keys;
        /// <summary>
        /// The callback to invoke.
        /// </summary>
        private Action callback;
        /// <summary>
        /// True if the key combination is already pressed.
        /// </summary>
        private bool isPressed;
        /// <summary>
        /// True if the key pressed event has been bound to handle key events.
        /// </summary>
        private static volatile bool isBound = false;

        /// <summary>
        /// Handles creating a key combination for the app.
        /// <exception cref="InvalidOperationException">Thrown if the key combination is empty.</exception>
        /// </summary>
        /// <param name="keys">The keys in the combination.</param>
        /// <param name="callback">The callback to invoke.</param>
        public KeyComboTrigger(List<KeyCode> keys, Action callback)
        {
            // An empty list is rejected before registration, so ActiveCombos never holds a
            // combination with no keys.
            if (keys.Count == 0)
            {
                throw new InvalidOperationException();
            }
            // The caller's list is kept by reference, so if the caller changes it later, what this
            // combination matches changes too.
            this.keys = keys;
            this.callback = callback;
            // The instance stays in the static list, and its callback stays reachable, until
            // Unregister is called.
            ActiveCombos.Add(this);
            BindKeyEvents();
        }

        /// <summary>
        /// Handles removing the key combination from the app.
        /// </summary>
        public void Unregister()
        {
            // Removing an instance that isn't registered does nothing. Because the handlers loop
            // over a copy, this is allowed from inside a callback.
            ActiveCombos.Remove(this);
        }

        /// <summary>
        /// Binds to key press events if needed.
        /// </summary>
        private static void BindKeyEvents()
        {
            if (KeyComboTrigger.isBound == true)
            {
                return;
            }
            // Every constructor call reaches this point, but only the first one subscribes, which
            // keeps each callback from firing once per instance.
            KeyComboTrigger.isBound = true;
            PressedKeyTracker.KeyPressedEvent += (sender, args) =>
            {
                var pressedKeys = PressedKeyTracker.GetPressedKeys().ToArray();
                // The loop walks a copy, so a callback that calls Unregister or constructs a new
                // combination doesn't change the list being enumerated, which would throw.
                foreach (var combo in new List<KeyComboTrigger>(KeyComboTrigger.ActiveCombos))
                {
                    // If fewer keys are held than the combination needs, it can't match. For
                    // example, two keys held against a three-key combination resets isPressed,
                    // which re-arms it.
                    if (combo.keys.Count > pressedKeys.Length)
                    {
                        if (combo.isPressed == true)
                        {
                            combo.isPressed = false;
                        }
                        continue;
                    }
                    else if (PressedKeyTracker.AreAllPressed(combo.keys) == true)
                    {
                        // The callback fires only when a combination goes from not matched to
                        // matched. Repeated press events while all its keys stay down leave
                        // isPressed true, so it doesn't fire again.
                        if (combo.isPressed == false)
                        {
                            combo.isPressed = true;
                            combo.callback();
                        }
                    }
                    else
                    {
                        combo.isPressed = false;
                    }
                }
            };
            // This handler runs the same checks on release. In practice a release mostly drops a
            // combination below its key count or out of match, which re-arms it for the next
            // press.
            PressedKeyTracker.KeyReleasedEvent += (sender, args) =>
            {
                var pressedKeys = PressedKeyTracker.GetPressedKeys().ToArray();
                foreach (var combo in new List<KeyComboTrigger>(KeyComboTrigger.ActiveCombos))
                {
                    if (combo.keys.Count > pressedKeys.Length)
                    {
                        if (combo.isPressed == true)
                        {
                            combo.isPressed = false;
                        }
                        continue;
                    }
                    else if (PressedKeyTracker.AreAllPressed(combo.keys) == true)
                    {
                        if (combo.isPressed == false)
                        {
                            combo.isPressed = true;
                            combo.callback();
                        }
                    }
                    else
                    {
                        combo.isPressed = false;
                    }
                }
            };
        }
    }
}
