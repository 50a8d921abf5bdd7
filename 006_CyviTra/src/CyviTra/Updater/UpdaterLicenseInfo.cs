/*
 * Carries an immutable snapshot of license state to the updater, which obtains one through
 * GetLicenseInfo from a delegate the host stores in RequestInfo.
 */
using System;

namespace CyviTra.Updater
{
    public class UpdaterLicenseInfo
    {
        public static Func<UpdaterLicenseInfo> RequestInfo;

        public readonly bool IsProClient;
        public readonly bool IsProActivated;
        public readonly OnlineAuthenticationStatus OnlineAuthentication;
        public readonly string LicenseKey;
        public readonly string HardwareID;
        public readonly string LicenseFile;
        public UpdaterLicenseInfo(bool isProClient, bool isProActivated, OnlineAuthenticationStatus onlineAuthentication, string licenseKey, string hardwareID, string licenseFile)
        {
            IsProClient = isProClient;
            IsProActivated = isProActivated;
            OnlineAuthentication = onlineAuthentication;
            LicenseKey = licenseKey;
            HardwareID = hardwareID;
            LicenseFile = licenseFile;
        }

        /// <summary>
        /// Returns null until RequestInfo is assigned; otherwise invokes the delegate on every
        /// call, so each caller gets whatever it currently returns.
        /// </summary>
        public static UpdaterLicenseInfo GetLicenseInfo()
        {
            if (RequestInfo == null) return null;
            return RequestInfo();
        }

        public enum OnlineAuthenticationStatus
        {
            Valid, Invalid, NoConnection
        }
    }
}
