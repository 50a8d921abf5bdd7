/*
 * Reads and requests macOS Input Monitoring permission through IOKit's HID access functions, in
 * every case for the listen-event request type.
 */
using System.Runtime.InteropServices;

namespace App.Input
{
    [System.Runtime.Versioning.SupportedOSPlatform("macos10.15")]
    internal static class InputMonitoringAccess
    {
        private const string IOKitLibrary = "/System/Library/Frameworks/IOKit.framework/IOKit";

        // IOHIDCheckAccess(IOHIDRequestType) -> IOHIDAccessType
        // IOHIDRequestAccess(IOHIDRequestType) -> bool
        [DllImport(IOKitLibrary, EntryPoint = "IOHIDCheckAccess")]
        private static extern IOHIDAccessType IOHIDCheckAccess(IOHIDRequestType requestType);

        [DllImport(IOKitLibrary, EntryPoint = "IOHIDRequestAccess")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool IOHIDRequestAccess(IOHIDRequestType requestType);

        // Request types
        private enum IOHIDRequestType : uint
        {
            /// <summary>
            /// These are the values passed as IOHIDRequestType; only ListenEvent is used here.
            /// </summary>
            PostEvent = 0,
            ListenEvent = 1
        }

        internal enum IOHIDAccessType : uint
        {
            /// <summary>
            /// These values are returned as-is from IOHIDCheckAccess, so they must match the native
            /// IOHIDAccessType values.
            /// </summary>
            Granted = 0,
            Denied = 1,
            Unknown = 2
        }

        /// <summary>
        /// Gets the current Input Monitoring (ListenEvent) permission status.
        /// </summary>
        public static IOHIDAccessType CheckListenAccess()
        {
            return IOHIDCheckAccess(IOHIDRequestType.ListenEvent);
        }
        public static bool RequestListenAccess()
        {
            // Returns whether access is granted; the system may ask the user before answering.
            return IOHIDRequestAccess(IOHIDRequestType.ListenEvent);
        }
    }

}
