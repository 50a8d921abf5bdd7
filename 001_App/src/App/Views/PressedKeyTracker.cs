/*
 * Keeps the set of keys the user is holding, fed by the shared global hook, and raises
 * KeyPressedEvent when a key goes down and KeyReleasedEvent when it comes up. Simulated events are
 * skipped, so keys the program sends itself never count as held, and a key that repeats while
 * held is reported once. Events are raised on the hook's thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyviTra.KBM;
using SharpHook;
using SharpHook.Data;

namespace App.Views
{
    public static class PressedKeyTracker
    {
        public class KeyStateEventArgs : EventArgs
        {
            public KeyCode KeyCode;
        }

        public static event EventHandler KeyPressedEvent;
        public static event EventHandler KeyReleasedEvent;

        private static readonly HashSet<KeyCode> pressedKeys = new();

        static PressedKeyTracker()
        {
            TaskPoolGlobalHook hook = GlobalHookProvider.GetGlobalHook();
            hook.KeyPressed += (_, e) => Update(e, true);
            hook.KeyReleased += (_, e) => Update(e, false);
        }

        private static void Update(KeyboardHookEventArgs e, bool down)
        {
            if (e.IsEventSimulated)
            {
                return;
            }
            bool changed;
            lock (pressedKeys)
            {
                changed = down ? pressedKeys.Add(e.Data.KeyCode) : pressedKeys.Remove(e.Data.KeyCode);
            }
            if (changed)
            {
                (down ? KeyPressedEvent : KeyReleasedEvent)?.Invoke(null, new KeyStateEventArgs { KeyCode = e.Data.KeyCode });
            }
        }

        public static List<KeyCode> GetPressedKeys()
        {
            lock (pressedKeys)
            {
                return pressedKeys.ToList();
            }
        }

        public static bool IsPressed(KeyCode key)
        {
            lock (pressedKeys)
            {
                return pressedKeys.Contains(key);
            }
        }

        public static bool AreAllPressed(List<KeyCode> keys)
        {
            lock (pressedKeys)
            {
                return keys.All(pressedKeys.Contains);
            }
        }
    }
}
