/*
 * CFRelease-backed handle for text input sources, either owning or wrapping a borrowed pointer.
 */
namespace App.Input;

class InputSourceHandle : NativeHandleBase {
    public InputSourceHandle()
        : base() {
    }

    public InputSourceHandle(nint handle, bool ownsHandle)
    : base(handle, ownsHandle) {
    }
}
