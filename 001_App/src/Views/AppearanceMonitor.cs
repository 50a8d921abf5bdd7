/*
 * Tracks whether the system uses dark mode and transparency, and raises ThemeChanged when either
 * value changes. StartThemeCheck runs one check on a background task. On Windows both values stay
 * true, the same as their starting values, so the event never fires there; on macOS they are read
 * from S.b and S.c.
 */
using System;
using System.Threading.Tasks;
using A;
using wa;

namespace Views
{
    public class AppearanceMonitor
    {
        public EventHandler ThemeChanged;

        public void StartThemeCheck()
        {
            Task.Factory.StartNew(CheckTheme);
        }
        
        public bool GetDarkMode() => isDarkMode;

        public bool GetTransparencyEnabled() => isTransparencyEnabled;

        private bool isDarkMode = true;

        private bool isTransparencyEnabled = true;

        private void CheckTheme()
        {
            bool darkMode;
            bool transparencyEnabled;
            if (OperatingSystem.IsWindows())
            {
                darkMode = true;
                transparencyEnabled = true;
            }
            else if (OperatingSystem.IsMacOS())
            {
                darkMode = S.b();
                transparencyEnabled = S.c();
            }
            else
            {
                // This is thrown inside the task started by StartThemeCheck, so that task captures
                // it and the caller never sees it.
                throw new Exception(ResourceKeys.fn());
            }

            var unchanged = this.isDarkMode == darkMode && this.isTransparencyEnabled == transparencyEnabled;
            this.isDarkMode = darkMode;
            this.isTransparencyEnabled = transparencyEnabled;
            if (!unchanged)
            {
                EventHandler handler = this.ThemeChanged;
                handler?.Invoke(this, new EventArgs());
            }
        }
    }
}
