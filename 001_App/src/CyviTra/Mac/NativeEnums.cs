/*
 * Values the macOS bindings hand to native calls: dlopen's binding mode and CoreFoundation's
 * string encoding.
 */
namespace CyviTra.Mac
{
    public enum DLOpenMode
    {
        Lazy = 1,
        Now = 2
    }

    public enum CFStringBuiltInEncodings : uint
    {
        kCFStringEncodingUTF8 = 0x08000100
    }
}
