/*
 * macOS only: shows or hides the program's icon in the dock by switching the application between
 * a regular and an accessory application.
 */
using System;
using System.Runtime.InteropServices;

namespace Views
{
    public static class MacDockHelper
    {
        private const string ObjC = "/usr/lib/libobjc.A.dylib";

        public static void SetDockIconVisible(bool visible)
        {
            IntPtr application = objc_msgSend(objc_getClass("NSApplication"), sel_registerName("sharedApplication"));
            // NSApplicationActivationPolicyRegular is 0, NSApplicationActivationPolicyAccessory 1.
            objc_msgSend_long(application, sel_registerName("setActivationPolicy:"), visible ? 0 : 1);
        }

        [DllImport(ObjC)]
        private static extern IntPtr objc_getClass(string name);

        [DllImport(ObjC)]
        private static extern IntPtr sel_registerName(string name);

        [DllImport(ObjC)]
        private static extern IntPtr objc_msgSend(IntPtr receiver, IntPtr selector);

        [DllImport(ObjC, EntryPoint = "objc_msgSend")]
        private static extern bool objc_msgSend_long(IntPtr receiver, IntPtr selector, long value);
    }
}
