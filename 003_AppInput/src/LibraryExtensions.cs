namespace App.Input;

static class LibraryExtensions {
    /// <summary>
    /// Loads the value stored at an exported symbol of the native library
    /// into a handle and retains it.
    /// </summary>
    /// <returns>A retained handle for the exported value.</returns>
    /// <param name="library">The native library to load the symbol from.</param>
    /// <param name="symbolName">The name of the symbol to obtain.</param>
    /// <typeparam name="THandle">
    /// The type of the handle that will be constructed and returned.
    /// </typeparam>
    public static THandle LoadRetainedSymbol<THandle>(
        this DynamicLibraryHandle library,
        string symbolName)
        where THandle : NativeHandleBase, new() {
        THandle handle = library.GetHandleSymbol<THandle>(symbolName);

        handle.Retain();
        return handle;
    }
}
