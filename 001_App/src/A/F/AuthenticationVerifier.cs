/*
 * Turns the status code stored in a licence file into the licence state. The stored code must name
 * a state and the file must have been issued for this device (its DeviceID is the device ID or one
 * of the hardware IDs); a valid stored state is then confirmed online through LicenseValidator.
 * Anything else reads as InvalidLicenseFile.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Licensing;

namespace A.F
{
    public static partial class AuthenticationVerifier
    {
        public static OnlineAuthenticationResponseCode GetAuthenticationResponseCode(string statusText, string deviceId, string licenseXml, List<string> hardwareIds)
        {
            if (!Enum.TryParse(statusText, true, out OnlineAuthenticationResponseCode status))
            {
                return OnlineAuthenticationResponseCode.InvalidLicenseFile;
            }
            XmlDocument document = LicenseValidator.ParseXml(licenseXml);
            string licensedDevice = document?.SelectSingleNode("License/SignedData")?["DeviceID"]?.InnerText;
            if (licensedDevice == null || (licensedDevice != deviceId && !hardwareIds.Contains(licensedDevice)))
            {
                return OnlineAuthenticationResponseCode.InvalidLicenseFile;
            }
            return status == OnlineAuthenticationResponseCode.Valid ? LicenseValidator.ValidateLicenseXml(licenseXml) : status;
        }
    }
}
