/*
 * The support page's install button (Windows): installs the offered build through the server
 * client. A finished download of it is installed at once; otherwise its download starts (from the
 * beta channel when beta) and the update button installs it once it is ready.
 */
using A.j;
using CyviTra.Servers.Common;

namespace A
{
    public static partial class Updater
    {
        public static void Install(int build, bool beta)
        {
            ServerClient client = App.Views.MainWindow.Instance.ServerClient;
            if (client.CurrentUpdateStatus == UpdateStatus.ReadyToInstall && client.UpdateInfo?.NewVersion.Build == build)
            {
                client.ApplyUpdate(true);
                return;
            }
            client.StartUpdate(beta ? ClientBuildType.Beta : null);
        }
    }
}
