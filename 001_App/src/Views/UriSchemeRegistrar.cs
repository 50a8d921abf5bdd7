/*
 * Windows only: registers the program as the handler of its link scheme for the current user, so
 * the system starts it with the link as its first argument.
 */
using System.Runtime.Versioning;
using Microsoft.Win32;

namespace Views
{
    [SupportedOSPlatform("windows")]
    public static class UriSchemeRegistrar
    {
        public static void Register(string scheme, string exePath)
        {
            using RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + scheme);
            key.SetValue(string.Empty, "URL:" + scheme);
            key.SetValue("URL Protocol", string.Empty);
            using RegistryKey command = key.CreateSubKey(@"shell\open\command");
            command.SetValue(string.Empty, "\"" + exePath + "\" \"%1\"");
        }
    }
}
