/*
 * Jobs I1..I5 and J1..J2 (licence, update check and install, telemetry and crash reports,
 * campaigns, account link; the release tool and its update rule), each against a local server on
 * 127.0.0.1 that CYVITRA_SERVER points the program at, and the rules they rest on. J3 (the
 * platform parts) is checked by the build.
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using App.Views;
using App.Views2;
using Newtonsoft.Json.Linq;
using Xunit;
using wa;
using MainWindow = App.Views.MainWindow;
using static CyviTra.Tests.ViewActions;
using LicenseActivationResponseCode = Licensing.LicenseResponses.LicenseActivationResponseCode;
using UpdateStatus = A.j.UpdateStatus;
using Tool = CyviTra.Updater;

namespace CyviTra.Tests
{
    public class ServerTests
    {
        private static readonly string Key = "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY-Z1234";

        [AvaloniaFact]
        public void ActivationIsRefusedAndTheFreeLimitsStay()
        {
            using var server = new Server(_ => "{\"status\":\"NotFound\"}");
            var view = new global::Views.LicenseActivationWindow();
            view.LicenseKeyBox.Text = Key;
            Click(view.ActivateButton);
            Assert.True(Until(() => view.StatusMessage.Text == ResourceKeys.tO()));
            Assert.Contains(server.Requests, r => r.Path == "/" && r.Body.Contains(Key));
            Assert.Equal(LicenseActivationResponseCode.NotFound, global::Views.LicenseActivationWindow.LastActivationResult);
            Assert.False(LicenseManager.IsActivationValid());
            Assert.False(LicenseManager.IsLicensed());
            Assert.True(view.ActivateButton.IsVisible);
            Assert.False(view.ContentGrid.IsVisible);
        }

        [AvaloniaFact]
        public void AKeyOfTheWrongLengthIsRejectedBeforeAnyRequest()
        {
            using var server = new Server(_ => "{\"status\":\"NotFound\"}");
            var view = new global::Views.LicenseActivationWindow();
            foreach (string key in new[] { "", new string(' ', 35), Key[1..], Key + "5" })
            {
                view.StatusMessage.Text = "";
                view.LicenseKeyBox.Text = key;
                Click(view.ActivateButton);
                Assert.Equal(ResourceKeys.lh(), view.StatusMessage.Text);
            }
            Until(() => false, 300);
            Assert.DoesNotContain(server.Requests, r => r.Path == "/");
        }

        [AvaloniaFact]
        public void AnUnsignedLicenceFromTheServerDoesNotPass()
        {
            string licence = Convert.ToBase64String(Encoding.UTF8.GetBytes("<License><SignedData><DeviceID>x</DeviceID></SignedData><Response><StatusCode>Valid</StatusCode></Response></License>"));
            using var server = new Server(_ => "{\"status\":\"Success\",\"licenseFile\":\"" + licence + "\"}");
            object result = null;
            EventHandler done = (s, e) => result = s;
            LicenseManager.ActivationCompleted += done;
            try
            {
                LicenseManager.ActivateLicense(Key);
                Assert.True(Until(() => result != null));
                Assert.Equal(LicenseActivationResponseCode.ServerVerificationFailed, result);
                Assert.False(LicenseManager.IsActivationValid());
                // The next poll finds the file is not for this device and deletes it.
                LicenseManager.RefreshLicenseState();
                Assert.False(LicenseManager.HasLicenseFile());
            }
            finally
            {
                LicenseManager.ActivationCompleted -= done;
                foreach (string path in LicenseManager.LicenseFilePaths.Where(File.Exists))
                {
                    File.Delete(path);
                }
            }
        }

        [AvaloniaFact]
        public void AnUpdateIsFoundDownloadedAndInstalled()
        {
            MainWindow window = Window();
            using var server = new Server(path => path.EndsWith(A.AppInfo.BuildInfo.UpdaterUpdateAvailableQuery) ? Answer(true) : null, Package());
            bool autoUpdate = SettingsManager.CurrentSettings.AutoUpdate;
            SettingsManager.CurrentSettings.AutoUpdate = false;
            var settings = global::Views.SettingsView.Instance;
            Button indicator = window.TitleBar.valuePanel.StatusButton;
            window.ServerClient.CheckForUpdates();
            Assert.True(Until(() => indicator.IsVisible && Equals(settings.UpdateButton.Content, ResourceKeys.mN())));
            Assert.Equal(UpdateStatus.UpdateAvailable, window.ServerClient.CurrentUpdateStatus);
            // The title bar's button starts the download, as the settings tab's would.
            Click(indicator);
            Assert.True(Until(() => Equals(settings.UpdateButton.Content, ResourceKeys.dA())));
            Assert.Contains(server.Requests, r => r.Path.EndsWith(A.AppInfo.BuildInfo.UpdaterUpdateQuery));
            window.ServerClient.ApplyUpdate(false);
            Assert.Equal(UpdateStatus.Completed, window.ServerClient.CurrentUpdateStatus);
            Assert.True(File.Exists(Path.Combine(MainWindow.AppDataDirectory.FullName, "update", "setup.txt")));
            SettingsManager.CurrentSettings.AutoUpdate = autoUpdate;
        }

        [AvaloniaFact]
        public void AClientThatIsCurrentIsToldSo()
        {
            MainWindow window = Window();
            using var server = new Server(path => path.EndsWith(A.AppInfo.BuildInfo.UpdaterUpdateAvailableQuery) ? Answer(false) : null);
            window.ServerClient.CheckForUpdates();
            Assert.True(Until(() => Equals(global::Views.SettingsView.Instance.UpdateButton.Content, ResourceKeys.mp())));
            Assert.Equal(UpdateStatus.UpToDate, window.ServerClient.CurrentUpdateStatus);
            Assert.False(window.TitleBar.valuePanel.StatusButton.IsVisible);
            JObject sent = JObject.Parse(server.Requests.Last(r => r.Path.EndsWith(A.AppInfo.BuildInfo.UpdaterUpdateAvailableQuery)).Body);
            Assert.False((bool)sent["ProClient"]);
        }

        [AvaloniaFact]
        public void TelemetryPostsTheQueuedMetrics()
        {
            using var server = new Server(_ => "");
            var client = new TelemetryClient { IsEnabled = true };
            client.A(new MetricEntry("ServerTestMetric", 2, true, false));
            client.Record(new MetricEntry("ServerTestMetric", 3, true, false));
            // Queuing runs on pool threads: send until both values have been added.
            Assert.True(Until(() =>
            {
                client.OnAppExit(null, EventArgs.Empty);
                return server.Requests.Any(r => r.Path == "/" + ResourceKeys.BA() && r.Body.Contains(ResourceKeys.aZ() + "servertestmetric" + ResourceKeys.az() + "5"));
            }, 5000, 50));
        }

        [AvaloniaFact]
        public void AnUnhandledExceptionSendsACrashReport()
        {
            MainWindow.DiagnosticsCollector ??= new TelemetryClient();
            SettingsManager.CurrentSettings.ShareAppData = true;
            using var server = new Server(_ => "");
            // What Program.Main does with an exception that escapes the application.
            ErrorReporter.Log(new InvalidOperationException("servers-test crash"));
            JObject report = JObject.Parse(server.Requests.Single(r => r.Path == "/" + ResourceKeys.Ba()).Body);
            Assert.Contains("servers-test crash", (string)report["Message"]);
            Assert.False((bool)report["Pro"]);
        }

        [AvaloniaFact]
        public void TheCampaignBannerShowsAndDismisses()
        {
            MainWindow window = Window();
            string id = "servers-" + Guid.NewGuid();
            using var server = new Server(path => path.Contains("/api/v2/lms") ? Campaign(id) : null);
            MarketingCampaign.StartMarketingRefresh();
            MarketingPanel panel = null;
            Assert.True(Until(() => (panel = Banner(window, id)) != null, 10000));
            Click(panel.dismissButton);
            Assert.Null(Banner(window, id));
            Assert.Equal(id, SettingsManager.CurrentSettings.DismissedMarketingMessageID);
        }

        [AvaloniaFact]
        public void ADismissedCampaignIsNotShownAgain()
        {
            MainWindow window = Window();
            string id = "servers-" + Guid.NewGuid();
            SettingsManager.CurrentSettings.DismissedMarketingMessageID = id;
            using var server = new Server(path => path.Contains("/api/v2/lms") ? Campaign(id) : null);
            MarketingCampaign.StartMarketingRefresh();
            Assert.True(Until(() => MarketingCampaign.ActiveCampaign?.ID == id, 10000));
            Until(() => false, 300);
            Assert.Null(Banner(window, id));
        }

        [AvaloniaFact]
        public void TheAccountLinkSignsInAndIsRemoved()
        {
            Window();
            using var server = new Server(path =>
                path == "/" + ResourceKeys.b() ? new JObject { [ResourceKeys.C()] = "http://127.0.0.1/signin" }.ToString()
                : path == "/" + ResourceKeys.e() ? new JObject { [ResourceKeys.F()] = true }.ToString() : null);
            CheckBox box = global::Views.SettingsView.Instance.SyncWithDiscordCheckBox;
            box.IsChecked = true;
            Click(box);
            Assert.True(Until(() => server.Requests.Any(r => r.Path == "/" + ResourceKeys.h())));
            string passphrase = SettingsManager.CurrentSettings.DiscordPassphrase;
            Assert.NotNull(passphrase);
            Assert.Equal(new[] { ResourceKeys.b(), ResourceKeys.e(), ResourceKeys.h() }, server.Requests.Select(r => r.Path[1..]).Where(p => p.Length == 1));
            box.IsChecked = false;
            Click(box);
            Assert.True(Until(() => server.Requests.Any(r => r.Path == "/" + ResourceKeys.K() && r.Body.Contains(passphrase))));
            Assert.Null(SettingsManager.CurrentSettings.DiscordPassphrase);
            Assert.False(SettingsManager.CurrentSettings.SyncWithDiscord);
        }

        [Fact]
        public void ReleaseToolWritesVersionJson()
        {
            string folder = Directory.CreateTempSubdirectory().FullName, before = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            try
            {
                Assert.Null(RunTool().Error);
            }
            finally
            {
                Environment.CurrentDirectory = before;
            }
            JObject version = JObject.Parse(File.ReadAllText(Path.Combine(folder, "version.json")));
            Assert.Equal((Tool.VersionInfo.CurrentMajor, Tool.VersionInfo.CurrentMinor, Tool.VersionInfo.CurrentBuild, Tool.VersionInfo.CurrentBuildType),
                ((int)version["Major"], (int)version["Minor"], (int)version["Build"], (string)version["BuildType"]));
        }

        [Fact]
        public void ReleaseToolBroadcastsTheNotesToTheWebhook()
        {
            using var server = new Server(_ => "");
            string before = Environment.GetEnvironmentVariable("DiscordUpdateWebhook");
            Environment.SetEnvironmentVariable("DiscordUpdateWebhook", server.Address + "webhook");
            try
            {
                Assert.Null(RunTool("broadcast").Error);
            }
            finally
            {
                Environment.SetEnvironmentVariable("DiscordUpdateWebhook", before);
            }
            var post = server.Requests.Single(r => r.Path == "/webhook");
            Assert.Contains("name=payload_json", post.Body);
            Assert.Contains(Tool.VersionInfo.Current.FreeFixed[0], post.Body);
            Assert.Contains(Tool.VersionInfo.Current.Notice[0], post.Body);
        }

        [Fact]
        public void ReleaseToolNamesTheMissingAssemblyForDocs()
        {
            var (output, error) = RunTool("generate_docs");
            Assert.Equal("Unable to locate CyviTra DLL to generate docs with!", error?.Message);
            Assert.Contains(Path.Combine("CyviTra", "bin", "Pro", "win-x86", "CyviTra.dll"), output);
        }

        [Fact]
        public void ReleaseToolUpdatesOnlyToAnotherVersion()
        {
            var current = Tool.VersionInfo.Current;
            var next = new Tool.VersionInfo { Major = current.Major, Minor = current.Minor, Build = current.Build + 1, BuildType = current.BuildType };
            var same = new Tool.VersionInfo { Major = current.Major, Minor = current.Minor, Build = current.Build, BuildType = current.BuildType };
            Assert.True(Tool.UpdateHandler.ShouldUpdate(next));
            Assert.False(Tool.UpdateHandler.ShouldUpdate(same));
            Assert.False(Tool.UpdateHandler.ShouldUpdate(null));
        }

        private static MainWindow Window()
        {
            if (MainWindow.Instance == null)
            {
                new MainWindow().Show();
            }
            return MainWindow.Instance;
        }

        private static bool Until(Func<bool> done, int milliseconds = 5000, int step = 10) => WaitFor(done, milliseconds, step);

        private static MarketingPanel Banner(MainWindow window, string id) =>
            window.NoticePanel.Children.OfType<MarketingPanel>().FirstOrDefault(panel => panel.GetMarketingData()?.ID == id);

        private static string Campaign(string id) => new JObject
        {
            ["ID"] = id, ["LongMessage"] = "long", ["ShortMessage"] = "short", ["URL"] = "http://127.0.0.1/",
            ["StartTime"] = DateTime.UtcNow.AddDays(-1), ["EndTime"] = DateTime.UtcNow.AddDays(1), ["Conditions"] = new JArray(),
        }.ToString();

        private static string Answer(bool newer) => new JObject
        {
            ["HasUpdateAvailable"] = newer, ["Message"] = "",
            ["NewVersion"] = new JObject { ["Major"] = 9, ["Minor"] = 0, ["Build"] = newer ? 999 : 0 },
        }.ToString();

        private static byte[] Package()
        {
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                using var writer = new StreamWriter(archive.CreateEntry("setup.txt").Open());
                writer.Write("setup");
            }
            return zip.ToArray();
        }

        private static (string Output, Exception Error) RunTool(params string[] args)
        {
            var output = new StringWriter();
            TextWriter before = Console.Out;
            Console.SetOut(output);
            try
            {
                typeof(Tool.UpdateBroadcaster).Assembly.EntryPoint.Invoke(null, new object[] { args });
                return (output.ToString(), null);
            }
            catch (TargetInvocationException e)
            {
                return (output.ToString(), e.InnerException);
            }
            finally
            {
                Console.SetOut(before);
            }
        }

        /*
         * A server on a free 127.0.0.1 port that CYVITRA_SERVER names while it lives: it keeps each
         * request (path, body) and answers the text given for the path, or else the package.
         */
        private sealed class Server : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            private readonly string before = Environment.GetEnvironmentVariable("CYVITRA_SERVER");
            private readonly Func<string, string> answer;
            private readonly byte[] package;
            public readonly ConcurrentQueue<(string Path, string Body)> Requests = new();
            public readonly string Address;

            public Server(Func<string, string> answer, byte[] package = null)
            {
                this.answer = answer;
                this.package = package ?? Array.Empty<byte>();
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Address = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
                probe.Stop();
                listener.Prefixes.Add(Address);
                listener.Start();
                Environment.SetEnvironmentVariable("CYVITRA_SERVER", Address.TrimEnd('/'));
                Task.Run(Serve);
            }

            private async Task Serve()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    string path = context.Request.Url!.AbsolutePath;
                    Requests.Enqueue((path, new StreamReader(context.Request.InputStream).ReadToEnd()));
                    string text = answer(path);
                    byte[] body = text == null ? package : Encoding.UTF8.GetBytes(text);
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body);
                    context.Response.Close();
                }
            }

            public void Dispose()
            {
                listener.Stop();
                Environment.SetEnvironmentVariable("CYVITRA_SERVER", before);
            }
        }
    }
}
