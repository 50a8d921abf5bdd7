/*
 * macOS helpers: dark mode and transparency from the user defaults, start at login through a
 * launch agent, the frontmost application and waiting for a process to end. macOS only.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using wa;

namespace A
{
    public static partial class S
    {
        private const string ObjC = "/usr/lib/libobjc.A.dylib";

        private static FileInfo LaunchAgent => new FileInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "LaunchAgents", ResourceKeys.M() + ".plist"));

        /// <summary>
        /// Whether the system appearance is dark.
        /// </summary>
        public static bool b() => ReadDefault("-g AppleInterfaceStyle") == "Dark";

        /// <summary>
        /// Whether transparency is on, that is not reduced in the accessibility settings.
        /// </summary>
        public static bool c() => ReadDefault("com.apple.universalaccess reduceTransparency") != "1";

        /// <summary>
        /// Starts the executable at login through a launch agent.
        /// </summary>
        public static void B(string exePath)
        {
            LaunchAgent.Directory.Create();
            File.WriteAllText(LaunchAgent.FullName,
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
                "<!DOCTYPE plist PUBLIC \"-//Apple//DTD PLIST 1.0//EN\" \"http://www.apple.com/DTDs/PropertyList-1.0.dtd\">\n" +
                "<plist version=\"1.0\"><dict>" +
                "<key>Label</key><string>" + SecurityElement.Escape(ResourceKeys.M()) + "</string>" +
                "<key>ProgramArguments</key><array><string>" + SecurityElement.Escape(exePath) + "</string></array>" +
                "<key>RunAtLoad</key><true/>" +
                "</dict></plist>\n");
        }

        /// <summary>
        /// Stops starting at login.
        /// </summary>
        public static void B()
        {
            if (LaunchAgent.Exists)
            {
                LaunchAgent.Delete();
            }
        }

        /// <summary>
        /// On macOS a process is its own platform process.
        /// </summary>
        public static Process a(Process process) => process;

        /// <summary>
        /// The frontmost application's process, or null.
        /// </summary>
        public static Process a()
        {
            IntPtr workspace = objc_msgSend(objc_getClass("NSWorkspace"), sel_registerName("sharedWorkspace"));
            IntPtr application = objc_msgSend(workspace, sel_registerName("frontmostApplication"));
            if (application == IntPtr.Zero)
            {
                return null;
            }
            try
            {
                return Process.GetProcessById(objc_msgSend_int(application, sel_registerName("processIdentifier")));
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Waits until the process has ended.
        /// </summary>
        public static void A(Process process) => process.WaitForExit();

        private static string ReadDefault(string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo("defaults", "read " + arguments) { RedirectStandardOutput = true, RedirectStandardError = true };
            using Process process = Process.Start(start);
            string value = process.StandardOutput.ReadToEnd().Trim();
            process.WaitForExit();
            return value;
        }

        [DllImport(ObjC)]
        private static extern IntPtr objc_getClass(string name);

        [DllImport(ObjC)]
        private static extern IntPtr sel_registerName(string name);

        [DllImport(ObjC)]
        private static extern IntPtr objc_msgSend(IntPtr receiver, IntPtr selector);

        [DllImport(ObjC, EntryPoint = "objc_msgSend")]
        private static extern int objc_msgSend_int(IntPtr receiver, IntPtr selector);
    }
}
