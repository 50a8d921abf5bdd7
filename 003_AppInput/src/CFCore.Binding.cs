/*
 * Typed Core Foundation handles for constants, strings and dictionaries, all released through
 * CFRelease by the shared base. The string handle can also wrap a borrowed pointer, and it
 * converts itself to a .NET string through a UTF-8 C-string copy.
 */
using CyviTra.Mac;

namespace App.Input;

class CFConstantHandle : NativeHandleBase {
    public CFConstantHandle() : base() {
    }
}

class CFStringHandle : NativeHandleBase {
    public CFStringHandle() : base() {
    }

    public CFStringHandle(
        nint handle,
        bool ownsHandle) : base(handle, ownsHandle) {
    }

    /// <summary>
    /// Creates a string representation of the string.
    /// </summary>
    /// <returns>A string representation of the source string property, or <c>null</c> if it cannot be converted to system encoding.</returns>
    public override string ToString() {
        // An invalid handle (zero or minus one) yields an empty string, not null.
        if (IsInvalid) return string.Empty;

        // CFStringGetMaximumSizeForEncoding gives an upper byte bound for the UTF-8 form, and one
        // more byte holds the terminating NUL. Capacity is at least 64, so a bound of 30 gives 64
        // and a bound of 100 gives 101.
        var maxSize = CFStringGetMaximumSizeForEncoding(CFStringGetLength(this), (uint)CFStringBuiltInEncodings.kCFStringEncodingUTF8);
        var buffer = new System.Text.StringBuilder(System.Math.Max(64, (int)maxSize + 1));
        return CoreFoundationNative.CFStringGetCString(this, buffer, buffer.Capacity, CFStringBuiltInEncodings.kCFStringEncodingUTF8)
            ? buffer.ToString() : null;
    }

    [System.Runtime.InteropServices.DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
    private static extern nint CFStringGetLength(CFStringHandle theString);

    [System.Runtime.InteropServices.DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
    private static extern nint CFStringGetMaximumSizeForEncoding(nint length, uint encoding);
}

class CFDictionaryHandle : NativeHandleBase {
    public CFDictionaryHandle() : base() {
    }
}
