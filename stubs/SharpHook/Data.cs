/*
 * Stand-in for the SharpHook library's data types (namespace SharpHook.Data): the key codes and
 * mouse buttons the program names, and the data carried by hook events. Written from the program's
 * callers; key code numbers are the ones the program's legacy-key table casts to, and codes it only
 * names get distinct numbers of their own. Events travel as text lines (see EventLine.cs):
 *   CYVITRA_HOOK_EVENTS  file or FIFO the global hook reads its key and mouse events from
 *   CYVITRA_HOOK_OUTPUT  file the event simulator appends each simulated event to
 */
namespace SharpHook.Data;

public enum KeyCode : ushort
{
    VcBackspace = 8,
    VcTab = 9,
    VcEnter = 10,
    VcNumPadClear = 12,
    VcEscape = 27,
    VcSpace = 32,
    VcPageUp = 33,
    VcPageDown = 34,
    VcEnd = 35,
    VcHome = 36,
    VcLeft = 37,
    VcUp = 38,
    VcRight = 39,
    VcDown = 40,
    Vc0 = 48, Vc1, Vc2, Vc3, Vc4, Vc5, Vc6, Vc7, Vc8, Vc9,
    VcSemicolon = 59,
    VcA = 65, VcB, VcC, VcD, VcE, VcF, VcG, VcH, VcI, VcJ, VcK, VcL, VcM,
    VcN, VcO, VcP, VcQ, VcR, VcS, VcT, VcU, VcV, VcW, VcX, VcY, VcZ,
    VcNumPad0 = 96, VcNumPad1, VcNumPad2, VcNumPad3, VcNumPad4,
    VcNumPad5, VcNumPad6, VcNumPad7, VcNumPad8, VcNumPad9,
    VcNumPadMultiply = 106,
    VcNumPadAdd = 107,
    VcNumPadSubtract = 109,
    VcNumPadDecimal = 110,
    VcNumPadDivide = 111,
    VcF1 = 112, VcF2, VcF3, VcF4, VcF5, VcF6, VcF7, VcF8, VcF9, VcF10, VcF11, VcF12,
    VcNumPadEquals = 124,
    VcNumPadEnter = 125,
    VcDelete = 127,
    VcNumLock = 144,
    VcPrint = 156,
    VcInsert = 155,
    VcLeftShift = 40976,
    VcLeftControl = 40977,
    VcLeftAlt = 40978,
    VcLeftMeta = 41117,
    VcRightShift = 45072,
    VcRightControl = 45073,
    VcRightAlt = 45074,
    VcRightMeta = 45213,
    VcMediaPrevious = 57360,
    VcMediaNext = 57369,
    VcVolumeMute = 57376,
    VcMediaPlay = 57378,
    VcMediaPause = 57379,
    VcMediaStop = 57380,
    VcApp1 = 57382,
    VcApp2 = 57383,
    VcApp3 = 57384,
    VcApp4 = 57385,
    VcAppBrowser = 57386,
    VcMediaEject = 57388,
    VcVolumeDown = 57390,
    VcVolumeUp = 57392,
    VcBrowserHome = 57394,
    VcBrowserSearch = 57445,
    VcBrowserFavorites = 57446,
    VcBrowserRefresh = 57447,
    VcBrowserStop = 57448,
    VcBrowserForward = 57449,
    VcBrowserBack = 57450,
    VcAppMail = 57452,
    VcMediaSelect = 57453,
    VcF13 = 61440, VcF14, VcF15, VcF16, VcF17, VcF18, VcF19, VcF20, VcF21, VcF22, VcF23, VcF24,
}

public enum MouseButton : ushort
{
    NoButton = 0,
    Button1 = 1,
    Button2 = 2,
    Button3 = 3,
    Button4 = 4,
    Button5 = 5,
}

public struct KeyboardEventData
{
    public KeyCode KeyCode;
}

public struct MouseEventData
{
    public MouseButton Button;
    public short X;
    public short Y;
}
