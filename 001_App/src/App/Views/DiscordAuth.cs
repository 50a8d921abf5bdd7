/*
 * Links the app to a chat-community account through a server, keyed by a passphrase stored in the
 * current settings. StartSession creates that passphrase if needed and opens the sign-in link the
 * server returns. It then polls for up to ten minutes before sending build and licence details.
 * StartSyncLoop runs a single background pass shortly after it is called: it turns syncing off
 * when there is no passphrase, drops the passphrase when the server says the user is not
 * identified, asks the server to destroy the identity when syncing is off, and otherwise resends
 * the details. Every request goes through one shared HttpClient and starts from the object
 * CreatePayload builds.
 */
using System.Net.Http;
using System.Threading.Tasks;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyviTra;
using A;
using Views;

namespace App.Views
{
    public class DiscordAuth
    {
        /// <summary>
        /// One client instance is reused for every request.
        /// </summary>
        private static HttpClient Client = new HttpClient();
        private const string MakeOAuth2Request = "?request=make_oauth2";
        private const string IsIdentifiedRequest = "?request=is_identified";
        private const string UpdateRolesRequest = "?request=update_roles";
        private const string DestroyIdentityRequest = "?request=destroy_identity";
        private const string BaseUrl = "https://discordbot.example/";

        public static void StartSyncLoop()
        {
            // Runs once on a background task, not repeatedly.
            Task.Factory.StartNew(async () =>
            {
                Logger.A(DebugCategory.DISCORD, wa.ResourceKeys.Us());

                if (SettingsManager.CurrentSettings.DiscordPassphrase == null)
                {
                    // Cancel synchronization if user is no longer logged in.
                    SettingsManager.CurrentSettings.SyncWithDiscord = false;

                    // Settings changed on a background thread must be shown through the UI thread.
                    RefreshSettingsView();
                    Logger.A(DebugCategory.DISCORD, wa.ResourceKeys.UT());
                    return;
                }

                // Waits eight seconds before asking the server anything.
                await Task.Delay(8000);

                // If after connecting to Discord the client is no longer known, make it unknown locally by discarding the passphrase.
                if (IsIdentified() is bool b && b == false)
                {
                    SettingsManager.CurrentSettings.DiscordPassphrase = null;
                    SettingsManager.CurrentSettings.SyncWithDiscord = false;

                    RefreshSettingsView();
                    Logger.A(DebugCategory.DISCORD, wa.ResourceKeys.Ut());
                    return;
                }

                // If not synchronized with discord, remove the identity from the server.
                if (!SettingsManager.CurrentSettings.SyncWithDiscord && SettingsManager.CurrentSettings.DiscordPassphrase != null)
                {
                    DestroyIdentity();
                    Logger.A(DebugCategory.DISCORD, wa.ResourceKeys.UU());
                    return;
                }

                // Update the server with the latest roles if a link with discord still exists.
                if (SettingsManager.CurrentSettings.SyncWithDiscord)
                {
                    UpdateRoles();
                }
            });
        }

        private static void RefreshSettingsView()
        {
            // Invoke blocks this background task until the refresh has run on the UI thread.
            Avalonia.Threading.Dispatcher.UIThread.Invoke(() =>
            {
                SettingsView.Instance.RefreshToggleStates();
            });
        }

        public static void StartSession()
        {
            Logger.A(DebugCategory.DISCORD, wa.ResourceKeys.A());
            // The link comes from RequestOAuthLink, which also makes sure a passphrase exists
            // before the polling starts.
            var link = RequestOAuthLink();
            if (link == null)
            {
                return;
            }
            ProcessHelper.StartProcess(link, wa.ResourceKeys.a());

            Task.Factory.StartNew(async () =>
            {
                await WaitForIdentification(TimeSpan.FromMinutes(10));

                // Runs whether or not identification succeeded. UpdateRoles returns early only
                // when the passphrase is null.
                UpdateRoles();
            });
        }

        private static string? RequestOAuthLink()
        {
            // Keeps an existing passphrase, so a repeated sign-in reuses the same identity.
            SettingsManager.CurrentSettings.DiscordPassphrase ??= Guid.NewGuid().ToString();

            Logger.A(DebugCategory.DISCORD, wa.ResourceKeys.B());

            try
            {
                var task = Client.PostAsync(ServerAddress.Resolve(wa.ResourceKeys.b()), new StringContent(CreatePayload().ToString()));

                // Blocks on Result for both the response and its body.
                return JObject.Parse(task.Result.Content.ReadAsStringAsync().Result)[wa.ResourceKeys.C()]!.ToString();
            }
            catch (Exception e)
            {
                // Any failure discards the new or existing passphrase, so the next attempt
                // generates a fresh one.
                SettingsManager.CurrentSettings.DiscordPassphrase = null;

                Logger.A(DebugCategory.DISCORD, wa.ResourceKeys.c(), e);

                return null;
            }
        }

        private static async Task WaitForIdentification(TimeSpan time)
        {
            DateTime now = DateTime.Now;

            // With 30-second waits, ten minutes allows about twenty checks, plus the time each
            // request takes. Both false and null keep the loop waiting.
            while ((DateTime.Now - now) < time)
            {
                if (IsIdentified() is bool b && b)
                {
                    break;
                }

                await Task.Delay(TimeSpan.FromSeconds(30));
            }
        }

        /// <summary>
        /// Returns true or false from the server, false without a request when there is no
        /// passphrase, and null when the request, parsing or key lookup throws.
        /// </summary>
        private static bool? IsIdentified()
        {
            if (SettingsManager.CurrentSettings.DiscordPassphrase == null)
            {
                Logger.A(DebugCategory.DISCORD, wa.ResourceKeys.D(), (wa.ResourceKeys.d(), wa.ResourceKeys.E()));

                return false;
            }

            try
            {
                var task = Client.PostAsync(ServerAddress.Resolve(wa.ResourceKeys.e()), new StringContent(CreatePayload().ToString()));

                // The server's value is turned into text and parsed, so a value that is not a
                // boolean throws and ends up as null.
                bool identified = bool.Parse(JObject.Parse(task.Result.Content.ReadAsStringAsync().Result)[wa.ResourceKeys.F()]!.ToString());

                Logger.A(DebugCategory.DISCORD, wa.ResourceKeys.f(), (wa.ResourceKeys.d(), identified));

                return identified;
            }
            catch (Exception e)
            {
                Logger.A(DebugCategory.DISCORD, wa.ResourceKeys.G(), e);

                return null;
            }
        }

        private static void UpdateRoles()
        {
            if (SettingsManager.CurrentSettings.DiscordPassphrase == null)
            {
                return;
            }

            // Adds the serialized build info and the licence file contents to the passphrase
            // payload.
            var jo = CreatePayload();
            jo.Add(wa.ResourceKeys.g(), JsonConvert.SerializeObject(AppInfo.BuildInfo));
            jo.Add(wa.ResourceKeys.H(), LicenseManager.ReadLicenseFile()!);

            try
            {
                // The post is not awaited, so this returns before the server replies.
                Client.PostAsync(ServerAddress.Resolve(wa.ResourceKeys.h()), new StringContent(jo.ToString()));

                Logger.A(DebugCategory.DISCORD, wa.ResourceKeys.I());
            }
            catch (Exception e)
            {
                Logger.A(DebugCategory.DISCORD, wa.ResourceKeys.i(), e);
            }
        }

        public static void DestroyIdentity()
        {
            Logger.A(DebugCategory.DISCORD, wa.ResourceKeys.J());

            if (SettingsManager.CurrentSettings.DiscordPassphrase == null)
            {
                Logger.A(DebugCategory.DISCORD, wa.ResourceKeys.j());

                return;
            }

            try
            {
                Client.PostAsync(ServerAddress.Resolve(wa.ResourceKeys.K()), new StringContent(CreatePayload().ToString()));
                // The passphrase is cleared as soon as the request is started, without waiting for
                // the server's answer.
                SettingsManager.CurrentSettings.DiscordPassphrase = null;

                Logger.A(DebugCategory.DISCORD, wa.ResourceKeys.k());
            }
            catch (Exception e)
            {
                Logger.A(DebugCategory.DISCORD, wa.ResourceKeys.L(), e);
            }
        }

        private static JObject CreatePayload()
        {
            // The passphrase is the only field. Callers check it for null first, or set it just
            // before, as RequestOAuthLink does.
            return new JObject
            {
                { wa.ResourceKeys.l(), SettingsManager.CurrentSettings.DiscordPassphrase! }
            };
        }
    }
}
