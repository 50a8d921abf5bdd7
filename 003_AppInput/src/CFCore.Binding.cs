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
        if (IsInvalid) return string.Empty;

        var buffer = new System.Text.StringBuilder(64);
        return CoreFoundationNative.CFStringGetCString(this, buffer, buffer.Capacity, CFStringBuiltInEncodings.kCFStringEncodingUTF8)
            ? buffer.ToString() : null;
    }
}

class CFDictionaryHandle : NativeHandleBase {
    public CFDictionaryHandle() : base() {
    }
}
