/*
 * Base SafeHandle for Core Foundation references: zero and minus one count as invalid, and
 * releasing an owning handle calls CFRelease. Retain adds one reference and stores CFRetain's
 * return, so a borrowed object balances that later release.
 */
using Microsoft.Win32.SafeHandles;

namespace App.Input;

abstract class NativeHandleBase : SafeHandleZeroOrMinusOneIsInvalid {
    public NativeHandleBase() : base(true) {
    }

    public NativeHandleBase(
        nint handle,
        bool ownsHandle) : base(ownsHandle) {
        SetHandle(handle);
    }

    public void Retain() {
        handle = CoreFoundationNative.CFRetain(handle);
    }

    protected override bool ReleaseHandle() {
        CoreFoundationNative.CFRelease(handle);
        return true;
    }
}

class CFArrayHandle : NativeHandleBase {
    public CFArrayHandle() : base() {
    }
}
