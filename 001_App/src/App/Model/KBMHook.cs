/*
 * Translates enumerated legacy key codes into the global input hook's KeyCode values and tracks
 * which physical mouse buttons the user is holding. KeyCodeConverter is a stateless lookup.
 * ToSharpHookKeys maps a list element by element through ToSharpHookKey, whose switch returns zero
 * for any code without an equivalent. MouseHookMonitor attaches press and release handlers to the
 * shared hook from GlobalHookProvider and keeps static volatile flags that other threads can poll.
 * SubscribeMouse must run before the flags change at all; until then they keep their initial false
 * values.
 */
using System.Collections.Generic;
using CyviTra;
using CyviTra.KBM;
using SharpHook;
using SharpHook.Data;
using MouseButton = SharpHook.Data.MouseButton;

namespace App.Model;

/// <summary>
/// The conversion methods read no fields and keep nothing between calls, so the same legacy code
/// always yields the same KeyCode.
/// </summary>
public class KeyCodeConverter
{
    public static int KeyCodeOffset = 336;

    /// <summary>
    /// Builds a new list with the same length and order as the input and leaves the input
    /// untouched. An empty list gives an empty list. Codes with no mapping appear as zero entries
    /// rather than being dropped, so positions stay aligned with the input. A null list throws as
    /// soon as the foreach starts.
    /// </summary>
    public static List<KeyCode> ToSharpHookKeys(List<KeyCode> keys)
    {
        List<KeyCode> converted = new List<KeyCode>();

        // The loop variable is declared as LegacyKeyCode, so foreach applies an explicit enum
        // conversion to each KeyCode element. That reinterprets the element's underlying number as
        // a legacy code before the switch matches it.
        foreach (LegacyKeyCode key in keys)
        {
            converted.Add(ToSharpHookKey(key));
        }

        return converted;
    }

    /// <summary>
    /// A pure lookup with no side effects: every input, including a number outside the legacy enum,
    /// returns some KeyCode instead of throwing.
    /// </summary>
    public static KeyCode ToSharpHookKey(LegacyKeyCode legacyKey)
    {
        // Several rows share a result. SHIFT and LSHIFT give the same value, as do CONTROL with
        // LCONTROL and MENU with LMENU, so a generic modifier maps to its left-hand form while the
        // right-hand forms get values of their own. CLEAR and OEM_CLEAR also share one value. The
        // mouse buttons, keys such as SELECT, PRINT, EXECUTE, PACKET and ZOOM, and the discard arm
        // all return zero. A caller that sees zero therefore cannot tell an explicit no-equivalent
        // row from an unlisted code.
        return legacyKey switch
        {
            LegacyKeyCode.LBUTTON => (KeyCode)0,
            LegacyKeyCode.RBUTTON => (KeyCode)0,
            LegacyKeyCode.CANCEL => (KeyCode)211,
            LegacyKeyCode.MBUTTON => (KeyCode)0,
            LegacyKeyCode.XBUTTON1 => (KeyCode)0,
            LegacyKeyCode.XBUTTON2 => (KeyCode)0,
            LegacyKeyCode.BACK => (KeyCode)8,
            LegacyKeyCode.TAB => (KeyCode)9,
            LegacyKeyCode.CLEAR => (KeyCode)12,
            LegacyKeyCode.RETURN => (KeyCode)10,
            LegacyKeyCode.NUMPAD_RETURN => (KeyCode)125,
            LegacyKeyCode.SHIFT => (KeyCode)40976,
            LegacyKeyCode.CONTROL => (KeyCode)40977,
            LegacyKeyCode.MENU => (KeyCode)40978,
            LegacyKeyCode.PAUSE => (KeyCode)19,
            LegacyKeyCode.CAPITAL => (KeyCode)20,
            LegacyKeyCode.KANA => (KeyCode)21,
            LegacyKeyCode.JUNJA => (KeyCode)232,
            LegacyKeyCode.FINAL => (KeyCode)231,
            LegacyKeyCode.HANJA => (KeyCode)230,
            LegacyKeyCode.ESCAPE => (KeyCode)27,
            LegacyKeyCode.CONVERT => (KeyCode)28,
            LegacyKeyCode.NONCONVERT => (KeyCode)29,
            LegacyKeyCode.ACCEPT => (KeyCode)30,
            LegacyKeyCode.MODECHANGE => (KeyCode)263,
            LegacyKeyCode.SPACE => (KeyCode)32,
            LegacyKeyCode.PRIOR => (KeyCode)33,
            LegacyKeyCode.NEXT => (KeyCode)34,
            LegacyKeyCode.HOME => (KeyCode)36,
            LegacyKeyCode.END => (KeyCode)35,
            LegacyKeyCode.LEFT => (KeyCode)37,
            LegacyKeyCode.RIGHT => (KeyCode)39,
            LegacyKeyCode.UP => (KeyCode)38,
            LegacyKeyCode.DOWN => (KeyCode)40,
            LegacyKeyCode.SELECT => (KeyCode)0,
            LegacyKeyCode.PRINT => (KeyCode)0,
            LegacyKeyCode.EXECUTE => (KeyCode)0,
            LegacyKeyCode.SNAPSHOT => (KeyCode)154,
            LegacyKeyCode.INSERT => (KeyCode)155,
            LegacyKeyCode.DELETE => (KeyCode)127,
            LegacyKeyCode.HELP => (KeyCode)159,
            LegacyKeyCode.VK_0 => (KeyCode)48,
            LegacyKeyCode.VK_1 => (KeyCode)49,
            LegacyKeyCode.VK_2 => (KeyCode)50,
            LegacyKeyCode.VK_3 => (KeyCode)51,
            LegacyKeyCode.VK_4 => (KeyCode)52,
            LegacyKeyCode.VK_5 => (KeyCode)53,
            LegacyKeyCode.VK_6 => (KeyCode)54,
            LegacyKeyCode.VK_7 => (KeyCode)55,
            LegacyKeyCode.VK_8 => (KeyCode)56,
            LegacyKeyCode.VK_9 => (KeyCode)57,
            LegacyKeyCode.VK_A => (KeyCode)65,
            LegacyKeyCode.VK_B => (KeyCode)66,
            LegacyKeyCode.VK_C => (KeyCode)67,
            LegacyKeyCode.VK_D => (KeyCode)68,
            LegacyKeyCode.VK_E => (KeyCode)69,
            LegacyKeyCode.VK_F => (KeyCode)70,
            LegacyKeyCode.VK_G => (KeyCode)71,
            LegacyKeyCode.VK_H => (KeyCode)72,
            LegacyKeyCode.VK_I => (KeyCode)73,
            LegacyKeyCode.VK_J => (KeyCode)74,
            LegacyKeyCode.VK_K => (KeyCode)75,
            LegacyKeyCode.VK_L => (KeyCode)76,
            LegacyKeyCode.VK_M => (KeyCode)77,
            LegacyKeyCode.VK_N => (KeyCode)78,
            LegacyKeyCode.VK_O => (KeyCode)79,
            LegacyKeyCode.VK_P => (KeyCode)80,
            LegacyKeyCode.VK_Q => (KeyCode)81,
            LegacyKeyCode.VK_R => (KeyCode)82,
            LegacyKeyCode.VK_S => (KeyCode)83,
            LegacyKeyCode.VK_T => (KeyCode)84,
            LegacyKeyCode.VK_U => (KeyCode)85,
            LegacyKeyCode.VK_V => (KeyCode)86,
            LegacyKeyCode.VK_W => (KeyCode)87,
            LegacyKeyCode.VK_X => (KeyCode)88,
            LegacyKeyCode.VK_Y => (KeyCode)89,
            LegacyKeyCode.VK_Z => (KeyCode)90,
            LegacyKeyCode.LWIN => (KeyCode)41117,
            LegacyKeyCode.RWIN => (KeyCode)45213,
            LegacyKeyCode.APPS => (KeyCode)525,
            LegacyKeyCode.SLEEP => (KeyCode)57439,
            LegacyKeyCode.NUMPAD0 => (KeyCode)96,
            LegacyKeyCode.NUMPAD1 => (KeyCode)97,
            LegacyKeyCode.NUMPAD2 => (KeyCode)98,
            LegacyKeyCode.NUMPAD3 => (KeyCode)99,
            LegacyKeyCode.NUMPAD4 => (KeyCode)100,
            LegacyKeyCode.NUMPAD5 => (KeyCode)101,
            LegacyKeyCode.NUMPAD6 => (KeyCode)102,
            LegacyKeyCode.NUMPAD7 => (KeyCode)103,
            LegacyKeyCode.NUMPAD8 => (KeyCode)104,
            LegacyKeyCode.NUMPAD9 => (KeyCode)105,
            LegacyKeyCode.MULTIPLY => (KeyCode)106,
            LegacyKeyCode.ADD => (KeyCode)107,
            LegacyKeyCode.SEPARATOR => (KeyCode)108,
            LegacyKeyCode.SUBTRACT => (KeyCode)109,
            LegacyKeyCode.DECIMAL => (KeyCode)110,
            LegacyKeyCode.DIVIDE => (KeyCode)111,
            LegacyKeyCode.F1 => (KeyCode)112,
            LegacyKeyCode.F2 => (KeyCode)113,
            LegacyKeyCode.F3 => (KeyCode)114,
            LegacyKeyCode.F4 => (KeyCode)115,
            LegacyKeyCode.F5 => (KeyCode)116,
            LegacyKeyCode.F6 => (KeyCode)117,
            LegacyKeyCode.F7 => (KeyCode)118,
            LegacyKeyCode.F8 => (KeyCode)119,
            LegacyKeyCode.F9 => (KeyCode)120,
            LegacyKeyCode.F10 => (KeyCode)121,
            LegacyKeyCode.F11 => (KeyCode)122,
            LegacyKeyCode.F12 => (KeyCode)123,
            LegacyKeyCode.F13 => (KeyCode)61440,
            LegacyKeyCode.F14 => (KeyCode)61441,
            LegacyKeyCode.F15 => (KeyCode)61442,
            LegacyKeyCode.F16 => (KeyCode)61443,
            LegacyKeyCode.F17 => (KeyCode)61444,
            LegacyKeyCode.F18 => (KeyCode)61445,
            LegacyKeyCode.F19 => (KeyCode)61446,
            LegacyKeyCode.F20 => (KeyCode)61447,
            LegacyKeyCode.F21 => (KeyCode)61448,
            LegacyKeyCode.F22 => (KeyCode)61449,
            LegacyKeyCode.F23 => (KeyCode)61450,
            LegacyKeyCode.F24 => (KeyCode)61451,
            LegacyKeyCode.NUMLOCK => (KeyCode)144,
            LegacyKeyCode.SCROLL => (KeyCode)145,
            LegacyKeyCode.LSHIFT => (KeyCode)40976,
            LegacyKeyCode.RSHIFT => (KeyCode)45072,
            LegacyKeyCode.LCONTROL => (KeyCode)40977,
            LegacyKeyCode.RCONTROL => (KeyCode)45073,
            LegacyKeyCode.LMENU => (KeyCode)40978,
            LegacyKeyCode.RMENU => (KeyCode)45074,
            LegacyKeyCode.BROWSER_BACK => (KeyCode)57450,
            LegacyKeyCode.BROWSER_FORWARD => (KeyCode)57449,
            LegacyKeyCode.BROWSER_REFRESH => (KeyCode)57447,
            LegacyKeyCode.BROWSER_STOP => (KeyCode)57448,
            LegacyKeyCode.BROWSER_HOME => (KeyCode)57394,
            LegacyKeyCode.VOLUME_MUTE => (KeyCode)57376,
            LegacyKeyCode.VOLUME_DOWN => (KeyCode)57390,
            LegacyKeyCode.VOLUME_UP => (KeyCode)57392,
            LegacyKeyCode.MEDIA_NEXT_TRACK => (KeyCode)57369,
            LegacyKeyCode.MEDIA_PREV_TRACK => (KeyCode)57360,
            LegacyKeyCode.MEDIA_STOP => (KeyCode)57380,
            LegacyKeyCode.MEDIA_PLAY_PAUSE => (KeyCode)57378,
            LegacyKeyCode.LAUNCH_MAIL => (KeyCode)57452,
            LegacyKeyCode.LAUNCH_MEDIA_SELECT => (KeyCode)57453,
            LegacyKeyCode.LAUNCH_APP1 => (KeyCode)57382,
            LegacyKeyCode.LAUNCH_APP2 => (KeyCode)57383,
            LegacyKeyCode.OEM_1 => (KeyCode)59,
            LegacyKeyCode.OEM_PLUS => (KeyCode)61,
            LegacyKeyCode.OEM_COMMA => (KeyCode)44,
            LegacyKeyCode.OEM_MINUS => (KeyCode)45,
            LegacyKeyCode.OEM_PERIOD => (KeyCode)46,
            LegacyKeyCode.OEM_2 => (KeyCode)47,
            LegacyKeyCode.OEM_3 => (KeyCode)192,
            LegacyKeyCode.OEM_4 => (KeyCode)91,
            LegacyKeyCode.OEM_5 => (KeyCode)92,
            LegacyKeyCode.OEM_6 => (KeyCode)93,
            LegacyKeyCode.OEM_7 => (KeyCode)222,
            LegacyKeyCode.OEM_8 => (KeyCode)3585,
            LegacyKeyCode.OEM_102 => (KeyCode)153,
            LegacyKeyCode.PROCESSKEY => (KeyCode)261,
            LegacyKeyCode.PACKET => (KeyCode)0,
            LegacyKeyCode.CRSEL => (KeyCode)0,
            LegacyKeyCode.EXSEL => (KeyCode)0,
            LegacyKeyCode.EREOF => (KeyCode)0,
            LegacyKeyCode.PLAY => (KeyCode)0,
            LegacyKeyCode.ZOOM => (KeyCode)0,
            LegacyKeyCode.NONAME => (KeyCode)0,
            LegacyKeyCode.OEM_CLEAR => (KeyCode)12,
            _ => (KeyCode)0
        };
    }
}

/// <summary>
/// Copies the user's own mouse button state from the shared global hook into static flags, so any
/// thread can check whether a button is held without subscribing to hook events itself.
/// </summary>
public class MouseHookMonitor
{
    /// <summary>
    /// Marked volatile because the hook handlers write these flags on the hook's worker threads
    /// while readers run elsewhere; volatile makes each read see the latest write without a lock.
    /// </summary>
    public static volatile bool OtherButtonPressed = false;
    public static volatile bool LeftPressed = false;
    public static volatile bool ExtraButtonPressed = false;

    /// <summary>
    /// Each call adds another pair of handlers to the same hook instance, so a second call would
    /// make every click run the updates and the Logger.A call twice. Call it once.
    /// </summary>
    public static void SubscribeMouse()
    {
        TaskPoolGlobalHook hook = GlobalHookProvider.GetGlobalHook();

        hook.MousePressed += (sender, e) =>
        {
            // Events produced by any input simulator, this process included, are skipped, so
            // clicks generated from music input never change the tracked state or reach the
            // Logger.A call. Only physical presses count.
            if (e.IsEventSimulated)
            {
                return;
            }

            // Buttons other than the three listed change no flag but still reach the Logger.A call
            // after the switch.
            switch (e.Data.Button)
            {
                case MouseButton.Button1:
                    LeftPressed = true;
                    break;
                // Button2 and Button3 set the same flag and there is no count, so the flag
                // reflects only the latest press or release of either one.
                case MouseButton.Button2:
                    OtherButtonPressed = true;
                    break;
                case MouseButton.Button3:
                    OtherButtonPressed = true;
                    break;
            }

            Logger.A(DebugCategory.INFO, ResourceKeys.US(), (ResourceKeys.bv(), e.Data.Button), (ResourceKeys.bl(), KeyAction.DOWN));
        };

        hook.MouseReleased += (sender, e) =>
        {
            if (e.IsEventSimulated)
            {
                return;
            }

            // Mirrors the press handler: each listed button clears the flag its press set, and
            // unlisted buttons change nothing.
            switch (e.Data.Button)
            {
                case MouseButton.Button1:
                    LeftPressed = false;
                    break;
                case MouseButton.Button2:
                    OtherButtonPressed = false;
                    break;
                case MouseButton.Button3:
                    OtherButtonPressed = false;
                    break;
            }

            Logger.A(DebugCategory.INFO, ResourceKeys.US(), (ResourceKeys.bv(), e.Data.Button), (ResourceKeys.bl(), KeyAction.UP));
        };
    }
}
