/*
 * The running build's version record: number, build type, release notes and server queries.
 */
using App.Updater;
using CyviTra.Servers.Common;

namespace A
{
    public static partial class AppInfo
    {
        public static VersionData BuildInfo => VersionCatalog.VersionInfo;
    }
}
