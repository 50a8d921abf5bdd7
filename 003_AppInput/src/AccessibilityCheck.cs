/*
 * Checks whether the process has macOS Accessibility trust through ApplicationServices, either
 * silently or with the option that lets the system prompt the user. The prompt option key is a
 * framework constant read once, in the static constructor. That constructor opens the library with
 * dlopen and takes a retained handle to the CFString stored at the exported symbol.
 * IsProcessTrustedWithPrompt pairs that key with Core Foundation's true value in a temporary
 * dictionary.
 */
using System.Runtime.InteropServices;
using CyviTra.Mac;

namespace App.Input;

static class AccessibilityCheck {
    static AccessibilityCheck() {
        using var library = DynamicLibraryHandle.Open(ApplicationServicesLibrary, DLOpenMode.Lazy);
        PromptOptionKey = library.LoadRetainedSymbol<CFStringHandle>("kAXTrustedCheckOptionPrompt");
    }

    const string ApplicationServicesLibrary = "/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices";

    [DllImport(ApplicationServicesLibrary, EntryPoint = "AXIsProcessTrusted")]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool AXIsProcessTrusted();

    [DllImport(ApplicationServicesLibrary, EntryPoint = "AXIsProcessTrustedWithOptions")]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool AXIsProcessTrustedWithOptions(IntPtr options);

    public static readonly CFStringHandle PromptOptionKey;

    public static bool IsProcessTrusted() {
        return AXIsProcessTrusted();
    }

    /// <summary>
    /// Checks whether the state that calls this method has been granted process trust.
    /// </summary>
    /// <seealso href="https://developer.apple.com/documentation/applicationservices/1459186-axisprocesstrustedwithoptions/"/>
    public static bool IsProcessTrustedWithPrompt() {
        // The dictionary is disposed when the method returns, after the native call has finished
        // with its pointer.
        using var options = CoreFoundationNative.CreateDictionary(
            [PromptOptionKey],
            [CoreFoundationNative.TrueValue]);
        return AXIsProcessTrustedWithOptions(options.DangerousGetHandle());
    }
}
