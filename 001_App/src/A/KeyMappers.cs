/*
 * Map a key code, given as the key that types a character on a US layout, to the key that types
 * the same character on the user's current layout; null when there is none. macOS hands on to
 * App.Input.KeyboardLayoutMapper; Windows asks user32 (US layout character, then VkKeyScanEx on
 * the active layout). Only called behind the caller's own OS checks.
 */
using System;
using System.Runtime.InteropServices;

namespace A
{
    public static partial class MacKeyMapper
    {
        public static ushort? A(ushort keyCode) => App.Input.KeyboardLayoutMapper.TranslateKeyCode(keyCode);
    }

    public static partial class WindowsKeyMapper
    {
        public static ushort? A(ushort keyCode)
        {
            IntPtr us = LoadKeyboardLayout("00000409", 0);
            uint ch = MapVirtualKeyEx(keyCode, 2, us);
            if (ch == 0)
            {
                return null;
            }
            short scan = VkKeyScanEx((char)(ch & 0xFFFF), GetKeyboardLayout(0));
            return scan == -1 ? null : (ushort)(scan & 0xFF);
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern IntPtr LoadKeyboardLayout(string id, uint flags);
        [DllImport("user32.dll")] private static extern uint MapVirtualKeyEx(uint code, uint mapType, IntPtr layout);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern short VkKeyScanEx(char ch, IntPtr layout);
        [DllImport("user32.dll")] private static extern IntPtr GetKeyboardLayout(uint thread);
    }
}
