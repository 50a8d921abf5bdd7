/*
 * Turns a key from Avalonia's keyboard events into the global hook's key code, so keys recorded
 * inside the program's own window match keys seen by the hook. Keys without a counterpart give 0.
 */
using System.Collections.Generic;
using Avalonia.Input;
using SharpHook.Data;

namespace App.Views
{
    public static class AvaloniaKeyConverter
    {
        private static readonly Dictionary<Key, KeyCode> keys = new()
        {
            [Key.Back] = KeyCode.VcBackspace, [Key.Tab] = KeyCode.VcTab, [Key.Enter] = KeyCode.VcEnter,
            [Key.Escape] = KeyCode.VcEscape, [Key.Space] = KeyCode.VcSpace, [Key.PageUp] = KeyCode.VcPageUp,
            [Key.PageDown] = KeyCode.VcPageDown, [Key.End] = KeyCode.VcEnd, [Key.Home] = KeyCode.VcHome,
            [Key.Left] = KeyCode.VcLeft, [Key.Up] = KeyCode.VcUp, [Key.Right] = KeyCode.VcRight,
            [Key.Down] = KeyCode.VcDown, [Key.Insert] = KeyCode.VcInsert, [Key.Delete] = KeyCode.VcDelete,
            [Key.Print] = KeyCode.VcPrint, [Key.OemSemicolon] = KeyCode.VcSemicolon, [Key.NumLock] = KeyCode.VcNumLock,
            [Key.Multiply] = KeyCode.VcNumPadMultiply, [Key.Add] = KeyCode.VcNumPadAdd, [Key.Subtract] = KeyCode.VcNumPadSubtract,
            [Key.Decimal] = KeyCode.VcNumPadDecimal, [Key.Divide] = KeyCode.VcNumPadDivide, [Key.Clear] = KeyCode.VcNumPadClear,
            [Key.LeftShift] = KeyCode.VcLeftShift, [Key.RightShift] = KeyCode.VcRightShift,
            [Key.LeftCtrl] = KeyCode.VcLeftControl, [Key.RightCtrl] = KeyCode.VcRightControl,
            [Key.LeftAlt] = KeyCode.VcLeftAlt, [Key.RightAlt] = KeyCode.VcRightAlt,
            [Key.LWin] = KeyCode.VcLeftMeta, [Key.RWin] = KeyCode.VcRightMeta,
            [Key.MediaPlayPause] = KeyCode.VcMediaPlay, [Key.MediaStop] = KeyCode.VcMediaStop,
            [Key.MediaNextTrack] = KeyCode.VcMediaNext, [Key.MediaPreviousTrack] = KeyCode.VcMediaPrevious,
            [Key.VolumeMute] = KeyCode.VcVolumeMute, [Key.VolumeDown] = KeyCode.VcVolumeDown, [Key.VolumeUp] = KeyCode.VcVolumeUp,
            [Key.BrowserBack] = KeyCode.VcBrowserBack, [Key.BrowserForward] = KeyCode.VcBrowserForward,
            [Key.BrowserRefresh] = KeyCode.VcBrowserRefresh, [Key.BrowserStop] = KeyCode.VcBrowserStop,
            [Key.BrowserSearch] = KeyCode.VcBrowserSearch, [Key.BrowserFavorites] = KeyCode.VcBrowserFavorites,
            [Key.BrowserHome] = KeyCode.VcBrowserHome, [Key.LaunchMail] = KeyCode.VcAppMail,
            [Key.SelectMedia] = KeyCode.VcMediaSelect, [Key.LaunchApplication1] = KeyCode.VcApp1,
            [Key.LaunchApplication2] = KeyCode.VcApp2,
        };

        public static KeyCode ConvertKey(Key key)
        {
            if (key >= Key.A && key <= Key.Z) return (KeyCode)((int)KeyCode.VcA + (key - Key.A));
            if (key >= Key.D0 && key <= Key.D9) return (KeyCode)((int)KeyCode.Vc0 + (key - Key.D0));
            if (key >= Key.NumPad0 && key <= Key.NumPad9) return (KeyCode)((int)KeyCode.VcNumPad0 + (key - Key.NumPad0));
            if (key >= Key.F1 && key <= Key.F12) return (KeyCode)((int)KeyCode.VcF1 + (key - Key.F1));
            if (key >= Key.F13 && key <= Key.F24) return (KeyCode)((int)KeyCode.VcF13 + (key - Key.F13));
            return keys.GetValueOrDefault(key);
        }
    }
}
