using System.Runtime.InteropServices;
using CyviTra.Mac;

namespace App.Input;

static class InputSourceNative {
    const string HIToolboxLibrary = "/System/Library/Frameworks/Carbon.framework/Frameworks/HIToolbox.framework/HIToolbox";

    static InputSourceNative() {
        using var library = DynamicLibraryHandle.Open(HIToolboxLibrary, DLOpenMode.Lazy);

        InputSourceIdKey = library.LoadRetainedSymbol<CFStringHandle>("kTISPropertyInputSourceID");
        UnicodeLayoutDataKey = library.LoadRetainedSymbol<CFStringHandle>("kTISPropertyUnicodeKeyLayoutData");
    }

    /// <summary>Creates an input source object for the current keyboard input source.</summary>
    /// <see href="https://developer.apple.com/documentation/carbon/1535537-tiscopycurrentkeyboardinputsourc"/>
    [DllImport(HIToolboxLibrary, EntryPoint = "TISCopyCurrentKeyboardInputSource")]
    public static extern InputSourceHandle TISCopyCurrentKeyboardInputSource();

    /// <summary>Obtains a property of a text input source.</summary>
    /// <see href="https://developer.apple.com/documentation/carbon/1537015-tisgetinputsourceproperty"/>
    [DllImport(HIToolboxLibrary, EntryPoint = "TISGetInputSourceProperty")]
    public static extern nint TISGetInputSourceProperty(InputSourceHandle inputSource, CFStringHandle propertyKey);

    /// <summary>Provides a snapshot of the available input sources.</summary>
    /// <see href="https://developer.apple.com/documentation/carbon/1537016-tiscreateinputsourcelist"/>
    [DllImport(HIToolboxLibrary, EntryPoint = "TISCreateInputSourceList")]
    public static extern CFArrayHandle TISCreateInputSourceList(CFDictionaryHandle properties, bool includeAllInstalled);

    /// <summary>
    /// A unique identifier for a text input source. Corresponds to the property <c>kTISPropertyInputSourceID</c>.
    /// </summary>
    /// <see href="https://developer.apple.com/documentation/carbon/1562005-tis-input-source-property-keys"/>
    public static readonly CFStringHandle InputSourceIdKey;

    /// <summary>
    /// The keyboard layout data for a text input source. Corresponds to the property <c>kTISPropertyUnicodeKeyLayoutData</c>.
    /// </summary>
    /// <see href="https://developer.apple.com/documentation/carbon/1562005-tis-input-source-property-keys"/>
    public static readonly CFStringHandle UnicodeLayoutDataKey;
}
