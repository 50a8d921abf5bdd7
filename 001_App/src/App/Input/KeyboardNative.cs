/*
 * macOS CoreServices: UCKeyTranslate turns a virtual key code and a keyboard layout into the
 * UTF-16 characters the key types. Used by KeyboardLayoutMapper, macOS only.
 */
using System;
using System.Runtime.InteropServices;

namespace App.Input;

internal static class KeyboardNative
{
    [DllImport("/System/Library/Frameworks/CoreServices.framework/CoreServices")]
    public static extern int UCKeyTranslate(IntPtr keyLayoutPtr, ushort virtualKeyCode, ushort keyAction, uint modifierKeyState, uint keyboardType, uint keyTranslateOptions, ref uint deadKeyState, uint maxStringLength, out uint actualStringLength, byte[] unicodeString);
}
