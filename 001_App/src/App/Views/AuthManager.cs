/*
 * Keeps the app's license state and polls for promotional campaigns. ActivateLicense posts a
 * license key and device ID as JSON to the auth server, and on success writes the returned base64
 * license file to the first writable of two paths. IsActivationValid checks that file's single XML
 * signature against the embedded RSA public key and checks that its DeviceID matches this machine,
 * caching the answer. GetAuthenticationStatus separately caches the status code read from the
 * file's Response node. A background loop started by Initialize re-checks both every five seconds,
 * deletes a file whose status reads InvalidLicenseFile and raises LicenseStatusChanged on any
 * change; when enforcement is on and the check fails, it opens the activation window on the UI
 * thread. MarketingCampaign polls a campaign endpoint on its own loop and raises CampaignUpdated
 * or CampaignDisplayed on the UI thread when a campaign starts or ends.
 */
using A;
using A.F;
using App.Model;
using Avalonia.Threading;
using CyviTra;
using CyviTra.Servers.Common;
using DeviceId;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using Views;

namespace App.Views;
public static partial class LicenseManager
{
    /// <summary>
    /// Every activation request is posted to this one endpoint, with no path or query appended.
    /// </summary>
    private const string AuthServerUrl = "https://auth.licensing.example";
    /// <summary>
    /// Initialize registers _onActivationUri with UriRouter under this key, so URIs carrying this
    /// request open the activation window.
    /// </summary>
    private const string ActivationRequestQuery = "request=license_activation";
    /// <summary>
    /// Raised on a worker thread rather than the UI thread, with a boxed
    /// LicenseActivationResponseCode as the sender and null args, so handlers must marshal to the
    /// UI themselves.
    /// </summary>
    public static EventHandler ActivationCompleted;
    /// <summary>
    /// Raised with null sender and args whenever the cached validity flips, either from the polling
    /// loop or after a successful activation.
    /// </summary>
    public static EventHandler LicenseStatusChanged;
    /// <summary>
    /// While this is false, IsLicensed always returns false and RefreshLicenseState never prompts
    /// for activation, but validity is still checked and reported.
    /// </summary>
    public static readonly bool EnforceLicense = false;
    /// <summary>
    /// Shared by all activation posts; the 15-second timeout bounds each blocking request, and
    /// Initialize cancels pending requests on shutdown.
    /// </summary>
    private static HttpClient _client = new()
    {
        Timeout = TimeSpan.FromSeconds(15),
    };
    /// <summary>
    /// Paths are tried in order: the roaming application-data folder first, then the app's own data
    /// directory. Writing stops at the first path that succeeds, reading and loading take the first
    /// file that exists, and deleting clears both.
    /// </summary>
    public static readonly string[] LicenseFilePaths = new string[] {
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "CyviTra", "Authorization", "cyvitra.authentication.lic"),
        Path.Combine(MainWindow.AppDataDirectory.FullName, "Authorization", "cyvitra.authentication.lic"),
    };
    /// <summary>
    /// Public key the license file's signature must verify against; _verifyLicenseFile loads this
    /// XML into an RSA key on every check.
    /// </summary>
    private static string _xmlPublicKey = @"<RSAKeyValue><Modulus>1BeUrQM2diiy/fMj5EWNN7ble7EHSZ5JLX3QI6lnplDBnV8kBhplFup55Vk8B5qS2bM0tYzfNJjkcbTV+UXfGWnr3G7Y0dO6oe8Bc+VaXeBCyGqvjSPlJEEXifmCAfWQkdYsFm9KUs6wwMD7KthXMcBvDTXI7ntdk2zqUEkM5Mk=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
    /// <summary>
    /// Last validity seen by RefreshLicenseState; comparing it with a fresh IsActivationValid
    /// result is how a change worth announcing is detected.
    /// </summary>
    private static bool _isConnectedToServer = false;
    /// <summary>
    /// Volatile so that writes from the polling thread are seen by other threads. It starts as
    /// Supersecret and is replaced on the first GetAuthenticationStatus call, because the timestamp
    /// below starts at MinValue.
    /// </summary>
    private static volatile OnlineAuthenticationResponseCode CachedOnlineAuthenticationResponseCode = OnlineAuthenticationResponseCode.Supersecret;
    private static DateTime _lastTimeCachedOnlineAuthenticationResponseCode = DateTime.MinValue;
    /// <summary>
    /// Together with the timestamp above, this keeps a status code for 35 minutes; ResetCache sets
    /// the timestamp back to MinValue to force a reread.
    /// </summary>
    private static TimeSpan _onlineAuthenticationCacheTimeSpan = TimeSpan.FromMinutes(35);
    /// <summary>
    /// Cached validity result. A false value is never reused from cache, so IsActivationValid
    /// rechecks the file on every call until the result turns true.
    /// </summary>
    private static volatile bool _isConnectedToServerResult = false;
    private static DateTime _lastTimeIsConnectedToServerTested = DateTime.UnixEpoch;
    /// <summary>
    /// A cached true result is reused for at most 120 seconds before the file is verified again.
    /// </summary>
    private static TimeSpan _retestIsConnectedToServerTestTimeSpan = TimeSpan.FromSeconds(120);
    /// <summary>
    /// Call once at startup. It seeds _isConnectedToServer before starting the loop, so the first
    /// poll raises LicenseStatusChanged only on a real change.
    /// </summary>
    public static void Initialize()
    {
        // Cancels in-flight activation posts, so their blocking waits throw and the worker ends
        // during shutdown.
        MainWindow.ShuttingDown += (s, e) => _client.CancelPendingRequests();
        _isConnectedToServer = IsActivationValid();
        UriRouter.RegisterUriHandler(ActivationRequestQuery, _onActivationUri);
        _serverPolling();
    }
    private static void _serverPolling()
    {
        // The returned task is not kept, so nothing waits on or observes this endless loop; each
        // exception is logged and the loop carries on.
        Task.Factory.StartNew(async () =>
        {
            while (true)
            {
                try
                {
                    RefreshLicenseState();

                    await Task.Delay(5000);
                }
                catch (Exception ex)
                {
                    Logger.Log(DebugCategory.Unmarked, "FROM AUTH --> ", ex);
                }
            }
        });
    }
    /// <summary>
    /// Status is read first. An InvalidLicenseFile code deletes the file, which also resets both
    /// caches, so the IsActivationValid calls below see the removal at once.
    /// </summary>
    public static void RefreshLicenseState()
    {
        OnlineAuthenticationResponseCode ResponseCode = GetAuthenticationStatus();
        if (ResponseCode == OnlineAuthenticationResponseCode.InvalidLicenseFile){ _deleteLicenseFile(); }
        if (_isConnectedToServer != IsActivationValid())
        {
            LicenseStatusChanged?.Invoke(null, null);
            _isConnectedToServer = IsActivationValid();
        }
        // RegisterDeviceIds opens nothing when an activation window or dialog is already showing,
        // so repeated five-second polls don't stack windows.
        if (EnforceLicense && !IsActivationValid())
        {
            RegisterDeviceIds();
        }
    }
    /// <summary>
    /// Reads the licenseCode query value (null if absent) and shows the main window plus an
    /// activation window prefilled with that value. The URI is ignored while
    /// DeviceMonitor.IsEnabled() is true.
    /// </summary>
    private static void _onActivationUri(Uri uri)
    {
        if (DeviceMonitor.IsEnabled()) return;
        string? code = HttpUtility.ParseQueryString(uri.Query)?["licenseCode"];
        // Invoke blocks the router's calling thread until both windows have been shown.
        Dispatcher.UIThread.Invoke(() =>
        {
            MainWindow.Instance.ShowAndActivate();
            new LicenseActivationWindow().ShowWindow(code);
        });
    }
    /// <summary>
    /// Runs on a worker thread and reports every outcome only through ActivationCompleted; the
    /// caller gets no return value.
    /// </summary>
    public static void ActivateLicense(string code)
    {
        Task.Factory.StartNew(() =>
        {
            try
            {
                JObject obj = new();
                obj.Add(@"licenseKey", JToken.FromObject(code));
                obj.Add(@"deviceID", JToken.FromObject(_getDeviceID()));
                string result = null;
                JObject resObj;
                LicenseActivationResponseCode licenseActivationResponseCode;
                try
                {
                    Logger.Log(DebugCategory.Unmarked, "--> SENDING POST REQUEST [g29PDl9F] --> ");
                    // Blocking .Result calls keep the exchange synchronous on this worker. A
                    // timeout, cancellation or network failure lands in the catch and is reported
                    // as ServerCommunicationError.
                    result = _client.PostAsync(ServerAddress.Resolve(AuthServerUrl), new StringContent(obj.ToString())).Result.Content.ReadAsStringAsync().Result;
                }
                catch (Exception ex)
                {
                    ActivationCompleted?.Invoke(LicenseActivationResponseCode.ServerCommunicationError, null);
                    Logger.Log(DebugCategory.Unmarked, "--> RESPONSE [g29PDl9F] ERROR <--", ex);
                    return;
                }

                // A body that is not JSON or lacks a status field throws here and reaches the
                // outer catch, which reports ServerVerificationFailed. The status text is matched
                // to the enum name ignoring case, so "success" gives Success.
                resObj = JObject.Parse(result);
                licenseActivationResponseCode = (LicenseActivationResponseCode)Enum.Parse(typeof(LicenseActivationResponseCode), resObj.SelectToken("status").ToString(), true);

                Logger.Log(DebugCategory.Unmarked, "--> RESPONSE [g29PDl9F] --> ", ("code", licenseActivationResponseCode));
                if (licenseActivationResponseCode == LicenseActivationResponseCode.Success)
                {
                    // The licenseFile value is JSON-unescaped and then base64-decoded into the raw
                    // bytes written to disk; ResetCache then forces both caches to reread the new
                    // file.
                    _writeLicenseFile(Convert.FromBase64String(Regex.Unescape(resObj.SelectToken("licenseFile").ToString())));
                    ResetCache();
                    // The written file must pass the same signature and device check used at
                    // startup. If it fails, ServerVerificationFailed is reported instead of
                    // Success and LicenseStatusChanged is not raised.
                    if (!IsActivationValid())
                    {
                        ActivationCompleted?.Invoke(LicenseActivationResponseCode.ServerVerificationFailed, null);
                        Logger.Log(DebugCategory.Unmarked, "--> RESPONSE [u2nNDRvY] <--");
                        return;
                    }
                    _isConnectedToServer = true;
                    LicenseStatusChanged?.Invoke(null, null);
                }
                // Non-success server codes are passed through unchanged; Success only reaches here
                // after the local check has passed.
                ActivationCompleted?.Invoke(licenseActivationResponseCode, null);
                Logger.Log(DebugCategory.Unmarked, "--> RESPONSE [brUlR8wO] --> ", ("code", licenseActivationResponseCode));
            }
            catch (Exception ex)
            {
                ErrorReporter.Log(ex, true);
                Logger.Log(DebugCategory.Unmarked, "--> RESPONSE [hbreY0pO] ERROR <--", ex);
                ActivationCompleted?.Invoke(LicenseActivationResponseCode.ServerVerificationFailed, null);
            }
        });
    }
    /// <summary>
    /// Builds the ID from processor and motherboard on Windows, system drive and platform serial on
    /// macOS, and motherboard and system drive on Linux. When called from a worker thread, it
    /// blocks until the UI thread runs the build.
    /// </summary>
    private static string _getDeviceID()
    {
        return Dispatcher.UIThread.Invoke(() => new DeviceIdBuilder()
            .OnWindows(windows => windows.AddProcessorId().AddMotherboardSerialNumber())
            .OnMac(mac => mac.AddSystemDriveSerialNumber().AddPlatformSerialNumber())
            .OnLinux(linux => linux.AddMotherboardSerialNumber().AddSystemDriveSerialNumber())
            .ToString());
    }
    private static List<string> _getHardwareIDs()
    {
        return Dispatcher.UIThread.Invoke(() => BuildHardwareIds());
    }
    /// <summary>
    /// A DeviceID is accepted if it equals the current composite ID or appears anywhere in the
    /// hardware ID list.
    /// </summary>
    private static bool _isValidDeviceID(string deviceID)
    {
        return _getDeviceID() == deviceID || _getHardwareIDs().Contains(deviceID);
    }
    /// <summary>
    /// Tries each path in order and stops after the first successful write. A failure is reported
    /// and the next path is tried; if every path fails, nothing is written and no error reaches the
    /// caller.
    /// </summary>
    private static void _writeLicenseFile(byte[] metadata)
    {
        foreach (string path in LicenseFilePaths)
        {
            try
            {
                DirectoryInfo dirInfo = (new FileInfo(path)).Directory;
                if (!dirInfo.Exists)
                {
                    dirInfo.Create();
                }
                File.WriteAllBytes(path, metadata);
                Logger.Log(DebugCategory.Unmarked, "Authentication license download successful", ("path", path));
            }
            catch (Exception e)
            {
                ErrorReporter.Log(new Exception("Error writing to location - " + path, e), true);
                Logger.Log(DebugCategory.Unmarked, "Error writing to location - " + path, e);
                continue;
            }
            break;
        }
    }

    /// <summary>
    /// Unlike writing, this removes the file from every path, so the readers cannot pick up a copy
    /// left at a later path; each deletion resets both caches.
    /// </summary>
    private static void _deleteLicenseFile()
    {
        foreach (string path in LicenseFilePaths)
        {
            try
            {
                FileInfo info = new(path);
                if (info.Exists)
                {
                    info.Delete();
                    ResetCache();
                    Logger.Log(DebugCategory.Unmarked, "License file deleted from location", ("path", path));
                }
            }
            catch(Exception e)
            {
                ErrorReporter.Log(new Exception("Error deleting license file at location - " + path, e), true);
                Logger.Log(DebugCategory.Unmarked, "Error deleting license file at location - " + path, e);
            }
        }
    }
    /// <summary>
    /// Returns Supersecret without touching the file while DeviceMonitor.IsEnabled() is true.
    /// Otherwise it rereads the status only after the cache expires: a code read at 10:00 is
    /// returned unchanged until 10:35.
    /// </summary>
    public static OnlineAuthenticationResponseCode GetAuthenticationStatus()
    {
        if (DeviceMonitor.IsEnabled()) { return OnlineAuthenticationResponseCode.Supersecret; }
        if (DateTime.UtcNow.Subtract(_lastTimeCachedOnlineAuthenticationResponseCode) > _onlineAuthenticationCacheTimeSpan)
        {
            CachedOnlineAuthenticationResponseCode = _getAuthenticationResponseCodeFromDocument();
            _lastTimeCachedOnlineAuthenticationResponseCode = DateTime.UtcNow;
        }
        return CachedOnlineAuthenticationResponseCode;
    }
    /// <summary>
    /// A missing file, one that failed to load, or one without License/Response/StatusCode leaves
    /// rc null. The result is then InvalidLicenseFile, which makes RefreshLicenseState delete the
    /// file.
    /// </summary>
    private static OnlineAuthenticationResponseCode _getAuthenticationResponseCodeFromDocument()
    {
        var xmlDocument = _openXmlDocument();
        string rc = _getAuthenticationResponseCode(xmlDocument);
        if (rc == null)
        {
            Logger.Log(DebugCategory.Unmarked, "--> RESPONSE [3vJB7UPB] --> ", ("result", OnlineAuthenticationResponseCode.InvalidLicenseFile));
            return OnlineAuthenticationResponseCode.InvalidLicenseFile;
        }
        // AuthenticationVerifier receives the raw status text, the current device ID, the whole
        // document's XML and the hardware IDs, and computes the final code from them.
        var result = AuthenticationVerifier.GetAuthenticationResponseCode(rc, _getDeviceID(), xmlDocument.OuterXml, _getHardwareIDs());
        Logger.Log(DebugCategory.Unmarked, "--> RESPONSE [0OP5yLFn] --> ", ("result", result));
        return result;
    }
    /// <summary>
    /// Returns false whenever EnforceLicense is false, whatever the file holds.
    /// </summary>
    public static bool IsLicensed()
    {
        return EnforceLicense && IsActivationValid();
    }
    public static bool IsActivationValid()
    {
        if (!_isConnectedToServerResult || DateTime.UtcNow.Subtract(_lastTimeIsConnectedToServerTested) > _retestIsConnectedToServerTestTimeSpan)
        {
            _isConnectedToServerResult = _checkIsConnectedToServer();
            _lastTimeIsConnectedToServerTested = DateTime.UtcNow;
        }
        return _isConnectedToServerResult;
    }
    /// <summary>
    /// Setting both timestamps to MinValue makes the next status call and the next validity call
    /// reread the file.
    /// </summary>
    private static void ResetCache()
    {
        _lastTimeCachedOnlineAuthenticationResponseCode = DateTime.MinValue;
        _lastTimeIsConnectedToServerTested = DateTime.MinValue;
    }
    /// <summary>
    /// When DeviceMonitor.ReadState() returns true, the license counts as valid without reading the
    /// file; otherwise validity rests entirely on _verifyLicenseFile.
    /// </summary>
    private static bool _checkIsConnectedToServer()
    {
        if (DeviceMonitor.ReadState())
        {
            Logger.Log(DebugCategory.Unmarked, "--> _checkIsConnectedToServer UNIT_TESTING", ("result", true), ("source", "override"));
            return true;
        }
        if (_verifyLicenseFile())
        {
            Logger.Log(DebugCategory.Unmarked, "--> _checkIsConnectedToServer UNIT_TESTING", ("result", true), ("source", "license file"));
            return true;
        }
        Logger.Log(DebugCategory.Unmarked, "--> _checkIsConnectedToServer UNIT_TESTING", ("result", false));
        return false;
    }
    /// <summary>
    /// Valid only when a file exists, its single signature checks out against the embedded key, and
    /// License/SignedData/DeviceID matches this device. Any exception, including one from a missing
    /// SignedData node, counts as invalid.
    /// </summary>
    private static bool _verifyLicenseFile()
    {
        try
        {
            if (!HasLicenseFile())
            {
                Logger.Log(DebugCategory.Unmarked, "--> _checkIsConnectedToServer", ("result", false), ("check", "LIC_FILE_DNE_CHECK"));
                return false;
            }
            RSA rsa = RSA.Create();
            rsa.FromXmlString(_xmlPublicKey);
            XmlDocument xmlDoc = _openXmlDocument();
            bool isValidSignature = VerifyXml(xmlDoc, rsa);
            string deviceID = xmlDoc.SelectSingleNode("License/SignedData")["DeviceID"]?.InnerText;
            bool isValidDeviceID = _isValidDeviceID(deviceID);
            // Both operands are already computed above, so the non-short-circuit & gives the same
            // result as &&.
            var result = isValidSignature & isValidDeviceID;
            Logger.Log(DebugCategory.Unmarked, "--> _checkIsConnectedToServer", ("result", result), ("isValidSignature", isValidSignature), ("deviceID", deviceID), ("isValidDeviceID", isValidDeviceID));
            return result;
        }
        catch (Exception e)
        {
            Logger.Log(DebugCategory.Unmarked, "--> _checkIsConnectedToServer", e);
            return false;
        }
    }
    [System.Reflection.Obfuscation(Exclude = true)]
    private static bool VerifyXml(XmlDocument xmlDoc, RSA key)
    {
        // Exactly one Signature element is required; zero, or two or more, fail outright.
        // CheckSignature then validates that one signature against the given key only.
        SignedXml signedXml = new(xmlDoc);
        XmlNodeList nodeList = xmlDoc.GetElementsByTagName("Signature");
        if (nodeList.Count <= 0)
            return false;
        if (nodeList.Count >= 2)
            return false;
        signedXml.LoadXml((XmlElement)nodeList[0]);
        return signedXml.CheckSignature(key);
    }
    /// <summary>
    /// Reports only whether some path holds a file; the contents are not checked.
    /// </summary>
    public static bool HasLicenseFile()
    {
        foreach(string path in LicenseFilePaths)
        {
            FileInfo info = new(path);
            if (info.Exists) { return true; }
        }
        return false;
    }
    /// <summary>
    /// Returns the text of the first existing file, or null if none exists; a read error is logged
    /// and the next path is tried.
    /// </summary>
    public static string? ReadLicenseFile()
    {
        foreach (string path in LicenseFilePaths)
        {
            try
            {
                if (File.Exists(path))
                {
                    return File.ReadAllText(path);
                }
            }
            catch (Exception e)
            {
                ErrorReporter.Log(new Exception("Error accessing file location - "+path, e), true);
                Logger.Log(DebugCategory.Unmarked, "Error accessing file location - " + path, e);
            }
        }
        return null;
    }
    /// <summary>
    /// Whitespace is preserved because signature checking covers the exact text. If no file loads,
    /// an empty document is returned rather than null.
    /// </summary>
    private static XmlDocument _openXmlDocument()
    {
        XmlDocument xmlDocument = new XmlDocument();
        foreach (string path in LicenseFilePaths)
        {
            try
            {
                if (File.Exists(path))
                {
                    xmlDocument.PreserveWhitespace = true;
                    xmlDocument.Load((path));
                    break;
                }
            }
            catch (Exception e)
            {
                ErrorReporter.Log(new Exception("Error accessing file location - " + path, e), true);
                Logger.Log(DebugCategory.Unmarked, "Error accessing file location - " + path, e);
            }
        }

        return xmlDocument;
    }

    /// <summary>
    /// Returns the License/Response/StatusCode text, or null when either node is missing.
    /// </summary>
    private static string _getAuthenticationResponseCode(XmlDocument document)
    {
        XmlNode node = document.SelectSingleNode("License/Response");
        if (node == null) return null;
        return node["StatusCode"]?.InnerText;
    }
    /// <summary>
    /// The document is loaded once here, so GetAuthenticationResponseCode keeps reporting that
    /// snapshot after the file changes, while the other delegates query live state.
    /// </summary>
    public static LicenseSettings CreateLicenseSettings()
    {
        XmlDocument xmlDocument = _openXmlDocument();

        return new()
        {
            IsLicenseEnforced = () => EnforceLicense,
            IsConnectedToServer = IsActivationValid,
            GetAuthenticationResponseCode = () => _getAuthenticationResponseCode(xmlDocument),
            GetDeviceID = _getDeviceID,
            GetDeniedDeviceIDs = _getHardwareIDs,
            ReadLicenseFileImmediate = ReadLicenseFile,
            KeyProvider = () => Licensing.LicenseValidator.ReadLicenseKey(xmlDocument),
        };
    }
    /// <summary>
    /// Marshals to the UI thread and opens at most one window. While DeviceMonitor.IsEnabled() is
    /// true that is DialogView; otherwise it is a LicenseActivationView seeded with the file's
    /// status code, unless an activation view or dialog is already open.
    /// </summary>
    public static void RegisterDeviceIds()
    {
        Dispatcher.UIThread.Invoke(() =>
        {
            if (DeviceMonitor.IsEnabled())
            {
                if (DialogView.Window == null)
                {
                    new DialogView().Show();
                }
            }
            else if (LicenseActivationView.ActivationWindow == null && LicenseActivationWindow.ActiveDialog == null)
            {
                new LicenseActivationView(_getAuthenticationResponseCode(_openXmlDocument())).ShowActivationWindow();
            }
        });
    }
}



/// <summary>
/// Polls for a campaign every 69 minutes, after a five-second start delay, and keeps the latest
/// result in ActiveCampaign.
/// </summary>
public static class MarketingCampaign
{
    public static EventHandler CampaignUpdated;
    public static EventHandler CampaignDisplayed;
    private static TimeSpan DataUpdateTimeSpan = TimeSpan.FromMinutes(69.0);
    private static HttpClient _httpClient = new HttpClient();
    /// <summary>
    /// Written by poll tasks and read elsewhere without locking. It is replaced only by a non-null
    /// fetch, so a failed poll keeps the previous campaign.
    /// </summary>
    public static MarketingData ActiveCampaign = null;
    /// <summary>
    /// Time of the previous poll. A start or end time counts as crossed when it falls between this
    /// value and now.
    /// </summary>
    private static DateTime LastTimeChecked = DateTime.MinValue;
    public static void StartMarketingRefresh()
    {
        Task.Factory.StartNew(_marketingLoop);
    }
    /// <summary>
    /// Each pass starts a separate poll task without awaiting it, so a slow poll doesn't shift the
    /// 69-minute schedule. The loop ends at the first check after shutdown begins.
    /// </summary>
    static async Task _marketingLoop()
    {
        await Task.Delay(5000);
        while (!MainWindow.IsShuttingDown)
        {
            _startIdlePolling();
            await Task.Delay(DataUpdateTimeSpan);
        }
    }
    private static void _startIdlePolling()
    {
        Task.Factory.StartNew(_idlePolling);
    }
    static void _idlePolling()
    {
        // Raises CampaignDisplayed for the stored campaign when its end time passed since the last
        // poll; this happens before any new data is fetched.
        if (ActiveCampaign != null && _marketingDataEndTime(ActiveCampaign))
        {
            Dispatcher.UIThread.Invoke(_orderMarketingData);
        }
        MarketingData data = null, lastData;

        try
        {
            // Blocking fetch. A network or JSON error is logged and leaves data null, so the
            // stored campaign stays as it was.
            var content = _httpClient.GetAsync(_generateCMSURL()).Result.Content.ReadAsStringAsync().Result;
            data = JsonConvert.DeserializeObject<MarketingData>(content);
        }
        catch (Exception ex) { Logger.Log(DebugCategory.Unmarked, "Error polling for marketing data", ex); }

        Logger.Log(DebugCategory.Unmarked, "Done polling for marketing data");
        lastData = ActiveCampaign;
        if (data != null && data != lastData)
        {
            ActiveCampaign = data;
        }
        bool shown = false;
        if (data != null)
        {
            // A campaign is announced when its ID differs from the previous one or when its start
            // time passed since the last poll. Example: last poll 09:00, start 09:30, poll at
            // 10:09, so it is announced even with the same ID.
            if (data.ID != lastData?.ID || _marketingDataStartTime(data))
            {
                // It must also not be the dismissed ID, must be inside its start-to-end window
                // now, and must pass all conditions.
                if (SettingsManager.CurrentSettings.DismissedMarketingMessageID != data.ID && data.StartTime < DateTime.UtcNow && DateTime.UtcNow < data.EndTime && AreConditionsMet(data))
                {
                    Dispatcher.UIThread.Invoke(() =>
                    {
                        CampaignUpdated?.Invoke(data, new EventArgs());
                        Logger.Log(DebugCategory.Unmarked, "New marketing data received.");
                    });
                    shown = true;
                }
            }
        }
        if (!shown)
        {
            Logger.Log(DebugCategory.Unmarked, "Dismissed this ||or|| expired ||or|| is not active!!!");
        }
        LastTimeChecked = DateTime.UtcNow;
    }
    static void _orderMarketingData()
    {
        CampaignDisplayed?.Invoke(ActiveCampaign, new EventArgs());
        Logger.Log(DebugCategory.Unmarked, "New marketing data emitted.");
    }
    /// <summary>
    /// Joins the build's server URL, a fixed API path and the build's marketing query, appended as
    /// is.
    /// </summary>
    static string _generateCMSURL()
    {
        return ServerAddress.Resolve(AppInfo.BuildInfo.UpdateServerURL + "/api/v2/lms" + AppInfo.BuildInfo.MarketingDataQuery);
    }
    /// <summary>
    /// True only when the start time lies after the previous poll and before now, that is, it was
    /// crossed between polls.
    /// </summary>
    private static bool _marketingDataStartTime(MarketingData data)
    {
        return LastTimeChecked < data.StartTime && data.StartTime < DateTime.UtcNow;
    }
    private static bool _marketingDataEndTime(MarketingData data)
    {
        return LastTimeChecked < data.EndTime && data.EndTime < DateTime.UtcNow;
    }
    /// <summary>
    /// Every condition must pass; an empty list passes.
    /// </summary>
    public static bool AreConditionsMet(MarketingData data)
    {
        foreach (var expression in data.Conditions)
        {
            if (_parseExpression(expression) == false) return false;
        }
        return true;
    }
    /// <summary>
    /// Only "ALL" is understood, and it holds only for build types all, open_source or open in any
    /// letter case. Any other expression fails, which makes the campaign ineligible.
    /// </summary>
    private static bool _parseExpression(string expression)
    {
        if (expression == "ALL")
        {
            var buildType = AppInfo.BuildInfo.BuildType.ToLower();
            return buildType == "all" || buildType == "open_source" || buildType == "open";
        }
        return false;
    }
    /// <summary>
    /// Checks the stored campaign against the current time and conditions without polling, and
    /// ignores the dismissed ID.
    /// </summary>
    public static bool IsCampaignActive()
    {
        return ActiveCampaign != null && ActiveCampaign.StartTime < DateTime.UtcNow && ActiveCampaign.EndTime > DateTime.UtcNow && AreConditionsMet(ActiveCampaign);
    }
}
