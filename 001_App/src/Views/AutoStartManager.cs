/*
 * Turns start-with-system on or off for the current executable, through Z on Windows and S on
 * macOS; on other systems it does nothing.
 */
using System;
using A;
using wa;

namespace Views
{
    public static class AutoStartManager
    {
        public static void SetAutoStart(bool enabled)
        {
            if (enabled)
                EnableAutoStart();
            else
                DisableAutoStart();
        }

        /// <summary>
        /// ProcessPath is checked before the platform, so a null path throws ArgumentException even
        /// on systems where nothing would be registered.
        /// </summary>
        public static void EnableAutoStart()
        {
            var path = Environment.ProcessPath;
            if (path == null)
            {
                throw new ArgumentException(ResourceKeys.fO());
            }

            if (OperatingSystem.IsWindows())
            {
                Z.A(path);
            }
            else if (OperatingSystem.IsMacOS())
            {
                S.B(path);
            }
        }

        public static void DisableAutoStart()
        {
            if (OperatingSystem.IsWindows())
            {
                Z.c();
            }
            else if (OperatingSystem.IsMacOS())
            {
                S.B();
            }
        }
    }
}
