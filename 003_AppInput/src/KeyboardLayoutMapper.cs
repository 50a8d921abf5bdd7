/*
 * Translates a character into the table character whose key, on the current keyboard layout, types
 * what the requested character's key types on the US layout. The static table gives each supported
 * character its US key code. TranslateKeyCode asks UCKeyTranslate which character that code yields
 * on the US layout, then scans the table's key codes on the current layout for one yielding the
 * same character. Results are cached per input source ID.
 */
using System.Text;
namespace App.Input;

public static class KeyboardLayoutMapper
{
    /// <summary>
    /// https://developer.apple.com/library/content/technotes/tn2450/_index.html
    /// </summary>
    private const string _usInputSourceId = "com.apple.keylayout.US";
    // macOS 키코드 테이블 (호환성 위해서만!)
    private readonly static Dictionary<ushort, ushort> _unicodeToKeyCodeTable = new()
    {
        // [A-Z]
        ['A'] = 0x00, ['B'] = 0x0B, ['C'] = 0x08, ['D'] = 0x02, ['E'] = 0x0E,
        ['F'] = 0x03, ['G'] = 0x05, ['H'] = 0x04, ['I'] = 0x22, ['J'] = 0x26,
        ['K'] = 0x28, ['L'] = 0x25, ['M'] = 0x2E, ['N'] = 0x2D, ['O'] = 0x1F,
        ['P'] = 0x23, ['Q'] = 0x0C, ['R'] = 0x0F, ['S'] = 0x01, ['T'] = 0x11,
        ['U'] = 0x20, ['V'] = 0x09, ['W'] = 0x0D, ['X'] = 0x07, ['Y'] = 0x10,
        ['Z'] = 0x06,

        // [0-9]
        ['1'] = 0x12, ['2'] = 0x13, ['3'] = 0x14, ['4'] = 0x15, ['5'] = 0x17,
        ['6'] = 0x16, ['7'] = 0x1A, ['8'] = 0x1C, ['9'] = 0x19, ['0'] = 0x1D,

        // 기호
        ['='] = 0x18, ['-'] = 0x1B, ['\\'] = 0x1E, ['['] = 0x21, [222] = 0x27,
        [';'] = 0x29, [']'] = 0x2A, [','] = 0x2B, ['/'] = 0x2C, ['.'] = 0x2F,
        [192] = 0x32, [110] = 0x41, [106] = 0x43, [107] = 0x45, [12] = 0x47,
        [111] = 0x4B, ['}'] = 0x4C, [109] = 0x4E, ['|'] = 0x51,

        // Num Pad
        [96] = 0x52, [97] = 0x53, [98] = 0x54, [99] = 0x55, [100] = 0x56,
        [101] = 0x57, [102] = 0x58, [103] = 0x59, [104] = 0x5B, [105] = 0x5C,
    };

    /// <summary>
    /// The cache is keyed by input source ID, then by requested character. Only successful matches
    /// are stored, so a miss is recomputed on every call.
    /// </summary>
    private readonly static Dictionary<string, Dictionary<ushort, ushort?>> _keyCodeToUnicodeTable = [];

    /// <summary>
    /// US 키보드 레이아웃을 기준으로 Unicode → KeyCode
    /// </summary>
    /// <returns></returns>
    public static ushort? TranslateKeyCode(ushort unicodeChar)
    {
        ushort? maybeUsNormalizedKeyCode = ToUsNormalizedKeyCode(unicodeChar);
        if (!maybeUsNormalizedKeyCode.HasValue) return null;

        var inputSourceRef = InputSourceNative.TISCopyCurrentKeyboardInputSource();
        string currentInputSourceId = GetInputSourceId(inputSourceRef);

        if (_keyCodeToUnicodeTable.ContainsKey(currentInputSourceId))
        {
            var keyCodeTable = _keyCodeToUnicodeTable[currentInputSourceId];

            // Cached values come from GetKeyCode on a table value, which always finds a key, so a
            // hit is never null.
            if (keyCodeTable.ContainsKey(unicodeChar))
            {
                return keyCodeTable[unicodeChar];
            }
        }

        var defaultInputSourceRef = GetDefaultInputSourceRef();

        // US Input Source Mode
        if (defaultInputSourceRef == null) return null;

        string usInputSourceId = GetInputSourceId(defaultInputSourceRef);
        // On the US layout itself, the requested character is returned unchanged, without
        // consulting the table.
        if (currentInputSourceId == usInputSourceId)
        {
            return unicodeChar;
        }

        char? maybeUsChar = GetUnicodeCharacter(maybeUsNormalizedKeyCode.Value, defaultInputSourceRef);
        if (maybeUsChar == null) return null;

        // Table values are walked in enumeration order. The first key code whose character on the
        // current layout equals the US character wins, so duplicates resolve to the earlier entry.
        for (int a = 0; a < _unicodeToKeyCodeTable.Values.Count; a++)
        {
            ushort keycode = _unicodeToKeyCodeTable.Values.ElementAt(a);
            char? maybeCurrentChar = GetUnicodeCharacter(keycode, inputSourceRef);

            if (maybeCurrentChar == maybeUsChar)
            {
                if (!_keyCodeToUnicodeTable.ContainsKey(currentInputSourceId))
                {
                    _keyCodeToUnicodeTable[currentInputSourceId] = [];
                }

                // GetKeyCode maps the matching key code back to its table character. For example,
                // if the match is 0x0C, the stored result is 'Q', since ['Q'] = 0x0C.
                _keyCodeToUnicodeTable[currentInputSourceId][unicodeChar] = GetKeyCode(keycode);
                return _keyCodeToUnicodeTable[currentInputSourceId][unicodeChar];
            }
        }

        return null;
    }

    /// <summary>
    /// US 키보드 레이아웃을 기준으로 Unicode → KeyCode
    /// </summary>
    private static ushort? ToUsNormalizedKeyCode(ushort unicodeChar)
    {
        return _unicodeToKeyCodeTable.ContainsKey(unicodeChar)
            ? _unicodeToKeyCodeTable[unicodeChar] : null;
    }

    /// <summary>
    /// Reverse lookup: returns the first table key whose value equals the given key code, or null.
    /// </summary>
    private static ushort? GetKeyCode(ushort keyUnicode)
    {
        var query = _unicodeToKeyCodeTable.Where(pair => pair.Value == keyUnicode);

        return query.Any() ? query.First().Key : null;
    }

    private static char? GetUnicodeCharacter(ushort keyCode, InputSourceHandle inputSourceRef)
    {
        // Gets a pointer into the source's Unicode key layout data, which UCKeyTranslate reads;
        // the property is borrowed from the input source.
        IntPtr keyboardLayout = CoreFoundationNative.CFDataGetBytePtr(
            InputSourceNative.TISGetInputSourceProperty(inputSourceRef, InputSourceNative.UnicodeLayoutDataKey));

        uint deadKeyState = 0;
        byte[] unicodeString = new byte[255];
        uint realLength;

        int status = KeyboardNative.UCKeyTranslate(
            keyboardLayout,
            keyCode,
            0, // key action
            0, // no modifier
            0,   // Keyboard type
            0,
            ref deadKeyState,
            (uint)unicodeString.Length,
            out realLength,
            unicodeString
        );

        // A nonzero status or zero output length means the key yields no character with these
        // settings.
        if (status != 0 || realLength == 0)
            return null;

        // The buffer is decoded as little-endian UTF-16 and only the first character is kept, so a
        // key producing several characters is reduced to the first.
        string resultString = Encoding.Unicode.GetString(unicodeString, 0, unicodeString.Length);
        return resultString[0];
    }

    private static InputSourceHandle GetDefaultInputSourceRef()
    {
        // The filter dictionary selects the source whose ID is the US layout ID; passing true also
        // includes installed sources that are not enabled.
        CFArrayHandle list = InputSourceNative.TISCreateInputSourceList(
            CoreFoundationNative.CreateDictionary(
                [InputSourceNative.InputSourceIdKey],
                [CoreFoundationNative.CreateCFString(_usInputSourceId)]),
            true);

        if (list == null || CoreFoundationNative.CFArrayGetCount(list) == 0)
        {
            return null;
        }

        // Wrapped without ownership, since the array still owns the element.
        return new InputSourceHandle(CoreFoundationNative.CFArrayGetValueAtIndex(list, 0), false);
    }

    private static string GetInputSourceId(InputSourceHandle inputSourceRef)
    {
        // The property is borrowed (Get rule), so the string handle does not release it.
        return new CFStringHandle(
            InputSourceNative.TISGetInputSourceProperty(inputSourceRef, InputSourceNative.InputSourceIdKey),
            false).ToString();
    }
}
