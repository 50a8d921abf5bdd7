using System.Runtime.InteropServices;
using CyviTra.Mac;
using Microsoft.Win32.SafeHandles;

namespace App.Input;

/// <summary>
/// Represents a native dynamic library.
/// </summary>
class DynamicLibraryHandle : SafeHandleZeroOrMinusOneIsInvalid {
    const string LibSystem = "/usr/lib/libSystem.dylib";

    [DllImport(LibSystem, EntryPoint = "dlopen", BestFitMapping = false, ThrowOnUnmappableChar = true)]
    private static extern DynamicLibraryHandle dlopen(string fileName, DLOpenMode mode);

    [DllImport(LibSystem, EntryPoint = "dlsym", BestFitMapping = false, ThrowOnUnmappableChar = true)]
    private static extern IntPtr dlsym(IntPtr handle, string symbol);

    [DllImport(LibSystem, EntryPoint = "dlclose")]
    private static extern int dlclose(IntPtr handle);

    [DllImport(LibSystem, EntryPoint = "dlerror", BestFitMapping = false, ThrowOnUnmappableChar = true)]
    private static extern string dlerror();

    /// <summary>
    /// Loads a native library.
    /// </summary>
    /// <param name="fileName">The path to the native library file.</param>
    /// <param name="mode">One or more flags to control library binding.</param>
    public static DynamicLibraryHandle Open(string fileName, DLOpenMode mode = DLOpenMode.Lazy) {
        return dlopen(fileName, mode);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DynamicLibraryHandle"/> class.
    /// </summary>
    public DynamicLibraryHandle()
        : base(ownsHandle: true) {
    }

    /// <summary>
    /// Gets an exported symbol from the library.
    /// </summary>
    /// <typeparam name="T">The type that derives from <see cref="SafeHandle"/>.</typeparam>
    /// <returns>The exported symbol. If the symbol does not exist, <c>null</c> is returned.</returns>
    public T GetHandleSymbol<T>(string symbolName)
        where T : SafeHandle, new() {
        IntPtr symPtr = dlsym(handle, symbolName);
        if (symPtr == IntPtr.Zero) return default;

        IntPtr cfRefPtr = Marshal.ReadIntPtr(symPtr);
        if (cfRefPtr == IntPtr.Zero) return default;

        var safeHandle = new T();
        Marshal.InitHandle(safeHandle, cfRefPtr);
        return safeHandle;
    }

    /// <typeparamref name="TDelegate"/> should have an appropriate MarshalAs attribute applied to the return type.
    ///
    /// <see href="https://github.com/dotnet/runtime/blob/3cca313861f291b8538c615182ff8e1ad9b54553/src/libraries/System.Private.CoreLib/src/System/Runtime/InteropServices/Marshal.cs#L576" />
    /// <see href="https://github.com/dotnet/runtime/blob/3cca313861f291b8538c615182ff8e1ad9b54553/src/libraries/System.Private.CoreLib/src/System/Runtime/InteropServices/Marshal.cs#L2020" />
    public TDelegate GetDelegate<TDelegate>(string symbolName)
        where TDelegate : Delegate {
        IntPtr funcPtr = dlsym(handle, symbolName);

        return Marshal.GetDelegateForFunctionPointer<TDelegate>(funcPtr);
    }

    /// <summary>
    /// When overridden in a derived class, releases the native resources associated with this instance.
    /// </summary>
    /// <returns><c>true</c> if the handle has been successfully released; otherwise, <c>false</c>.</returns>
    protected override bool ReleaseHandle() {
        return dlclose(handle) == 0;
    }
}
