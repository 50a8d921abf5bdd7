/*
 * Declares the Core Foundation calls the input code needs: retain and release, array and data
 * access, dictionary and string creation, and C-string conversion. It also loads the
 * kCFBooleanTrue constant when the type is initialized. CreateDictionary turns arrays of handles
 * into raw pointers for CFDictionaryCreate, and CreateCFString builds a string from UTF-16
 * characters. Both return handles that release their object when disposed.
 */
using System.Runtime.InteropServices;
using System.Text;
using CyviTra.Mac;

namespace App.Input;

static class CoreFoundationNative {
    const string CoreFoundationLibrary = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";

    /// <summary>
    /// Retained handle to kCFBooleanTrue, used as a dictionary value for boolean options.
    /// </summary>
    public static readonly CFConstantHandle TrueValue;

    public static readonly CFConstantHandle DefaultValue;

    /// <summary>CFTypes.</summary>
    /// <see href="https://developer.apple.com/documentation/corefoundation/cftype/"/>
    [DllImport(CoreFoundationLibrary, EntryPoint = "CFRetain")]
    internal static extern nint CFRetain(nint cf);

    [DllImport(CoreFoundationLibrary, EntryPoint = "CFRelease")]
    internal static extern void CFRelease(nint cf);

    /// <summary>CFArrays.</summary>
    /// <see href="https://developer.apple.com/documentation/corefoundation/cfarray-rn0/"/>
    [DllImport(CoreFoundationLibrary, EntryPoint = "CFArrayGetCount")]
    internal static extern int CFArrayGetCount(CFArrayHandle array);

    /// <summary>
    /// Returns the element pointer without adding a reference, so the array still owns it.
    /// </summary>
    [DllImport(CoreFoundationLibrary, EntryPoint = "CFArrayGetValueAtIndex")]
    internal static extern nint CFArrayGetValueAtIndex(CFArrayHandle array, nint index);

    /// <summary>CFDictionaries.</summary>
    /// <see href="https://developer.apple.com/documentation/corefoundation/cfdictionary-rt0/"/>
    [DllImport(CoreFoundationLibrary, EntryPoint = "CFDictionaryCreate")]
    private static extern CFDictionaryHandle CFDictionaryCreate(
        nint allocator,
        nint[] keys,
        nint[] values,
        nint numValues,
        nint keyCallBacks,
        nint valueCallBacks);

    /// <summary>CFStrings.</summary>
    /// <see href="https://developer.apple.com/documentation/corefoundation/cfstring/"/>
    [DllImport(CoreFoundationLibrary, EntryPoint = "CFStringCreateWithCharacters", CharSet = CharSet.Unicode)]
    private static extern CFStringHandle CFStringCreateWithCharacters(
        nint alloc,
        [MarshalAs(UnmanagedType.LPWStr)] string chars,
        nint numChars);

    /// <summary>
    /// Writes a NUL-terminated copy in the given encoding and returns false when the buffer is too
    /// small or the text cannot be converted.
    /// </summary>
    [DllImport(CoreFoundationLibrary, EntryPoint = "CFStringGetCString", CharSet = CharSet.Ansi)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool CFStringGetCString(
        CFStringHandle str,
        StringBuilder buffer,
        nint bufferSize,
        CFStringBuiltInEncodings encoding);

    /// <summary>
    /// The pointer addresses the CFData's own bytes and is usable only while that object is alive.
    /// </summary>
    [DllImport(CoreFoundationLibrary, EntryPoint = "CFDataGetBytePtr")]
    public static extern nint CFDataGetBytePtr(nint theData);

    static CoreFoundationNative() {
        // The library handle is closed at the end of this constructor, after the retained
        // constants have been read.
        using var library = DynamicLibraryHandle.Open(CoreFoundationLibrary, DLOpenMode.Lazy);
        TrueValue = library.LoadRetainedSymbol<CFConstantHandle>("kCFBooleanTrue");

        DefaultValue = library.LoadRetainedSymbol<CFConstantHandle>("kCTFontApplicationLanguagesAttribute");
    }

    /// <summary>
    /// Creates an immutable dictionary from the keys and values you provide.
    /// </summary>
    /// <see href="https://developer.apple.com/documentation/corefoundation/1521153-cfdictionarycreate/"/>
    public static CFDictionaryHandle CreateDictionary(NativeHandleBase[] keys, NativeHandleBase[] values) {
        // Keys and values pair by index, so differing lengths are rejected before any native call.
        if (keys.Length != values.Length)
            throw new ArgumentException("Keys and values arrays must have the same length.");

        // Extract native handles
        int count = keys.Length;
        nint[] nativeKeys = new nint[count];
        nint[] nativeValues = new nint[count];

        // Only raw pointers are copied; ownership stays with the caller's handles.
        for (int i = 0; i < count; i++) {
            nativeKeys[i] = keys[i].DangerousGetHandle();
            nativeValues[i] = values[i].DangerousGetHandle();
        }

        // A zero allocator selects the default one. Zero callback pointers make the dictionary
        // store keys and values without retaining them and compare keys by pointer, so the
        // caller's objects must outlive the dictionary. Empty arrays produce an empty dictionary.
        return CFDictionaryCreate(
            IntPtr.Zero,
            nativeKeys,
            nativeValues,
            count,
            IntPtr.Zero,
            IntPtr.Zero
        );
    }

    /// <summary>
    /// Creates an immutable <see cref="CFStringHandle"/> from the characters you provide.
    /// </summary>
    public static CFStringHandle CreateCFString(string value) =>
        CFStringCreateWithCharacters(IntPtr.Zero, value, value.Length);
}
