/*
 * The licence state handed to other parts as delegates, so each value is read live when asked for.
 * LicenseManager.CreateLicenseSettings fills it.
 */
using System;
using System.Collections.Generic;

namespace A.F
{
    public partial class LicenseSettings
    {
        public Func<bool> IsLicenseEnforced;

        public Func<bool> IsConnectedToServer;

        public Func<string> GetAuthenticationResponseCode;

        public Func<string> GetDeviceID;

        public Func<List<string>> GetDeniedDeviceIDs;

        public Func<string> ReadLicenseFileImmediate;

        /// <summary>
        /// The licence key the stored licence file was issued for.
        /// </summary>
        public Func<string> KeyProvider;
    }
}
