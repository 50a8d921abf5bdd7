/*
 * Checks a license online. ValidateLicenseXml parses the license XML, reads the name and key from
 * one node, then passes them with the raw text to ValidateOnline. ValidateOnline builds a JSON
 * body whose keys come from StringTable, posts it, and maps the reply text to a response code. Any
 * exception, or any reply that is not a boolean, ends as NoConnection, while XML that will not
 * parse ends as Invalid.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Xml;
using CyviTra.Servers.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StringResources;
using static Licensing.LicenseResponses;

namespace Licensing
{
    public static class LicenseValidator
    {

        /// <summary>
        /// Runs client online authentication and returns the result as an enum.
        /// </summary>
        /// <param name="name">The name the license is registered to.</param>
        /// <param name="licenseKey">The license key.</param>
        /// <param name="license">The license data.</param>
        /// <param name="pingedLicenses">An optional list of additional product licenses to check besides the one entered by the user.</param>
        public static OnlineAuthenticationResponseCode ValidateOnline(string name, string licenseKey, string license, List<string>? pingedLicenses)
        {
            HttpClient client = new();
            // A null pingedLicenses is sent as an empty JSON array, so all four keys are always
            // present.
            JObject reqObject = new()
            {
                [StringTable.GetString41()] = name,
                [StringTable.GetString42()] = licenseKey,
                [StringTable.GetString43()] = license,
                [StringTable.GetString44()] = pingedLicenses != null ? JArray.FromObject(pingedLicenses) : new JArray(),
            };
            try
            {
                HttpResponseMessage res = client.PostAsync(A.ServerAddress.Resolve(StringTable.GetString45()), new StringContent(reqObject.ToString())).Result;
                // The body must parse as a boolean, such as true or False. Any other body,
                // including an error page from a failed status code, maps to NoConnection rather
                // than Invalid.
                return !bool.TryParse(res.Content.ReadAsStringAsync().Result, out bool valid) ? 
                    OnlineAuthenticationResponseCode.NoConnection : 
                    valid ? OnlineAuthenticationResponseCode.Valid : OnlineAuthenticationResponseCode.Invalid;
            }
            catch
            {
                // Network errors and faults raised through the blocking Result calls end here.
                return OnlineAuthenticationResponseCode.NoConnection;
            }
        }

        /// <summary>
        /// Runs client online authentication and returns the result as an enum.
        /// </summary>
        /// <param name="result">The license XML to validate.</param>
        public static OnlineAuthenticationResponseCode ValidateLicenseXml(string result)
        {
            XmlDocument? keyXMLDoc = ParseXml(result);
            return keyXMLDoc == null ? 
                OnlineAuthenticationResponseCode.Invalid :
                ValidateOnline(ReadLicenseName(keyXMLDoc), ReadLicenseKey(keyXMLDoc), result, null);
        }

        public static string? ReadLicenseName(XmlDocument xmlDocument)
        {
            XmlNode? licNode = xmlDocument.SelectSingleNode(StringTable.GetString46());
            if (licNode == null) return null;
            // Returns null when the node has no child element of that name.
            return licNode[StringTable.GetString47()]?.InnerText;
        }

        public static string? ReadLicenseKey(XmlDocument xmlDocument)
        {
            // Selects the same node as ReadLicenseName and differs only in the child element it
            // reads.
            XmlNode? licNode = xmlDocument.SelectSingleNode(StringTable.GetString46());
            if (licNode == null) return null;
            return licNode[StringTable.GetString42()]?.InnerText;
        }

        public static XmlDocument? ParseXml(string licenseData)
        {
            try
            {
                XmlDocument doc = new();
                // With no resolver, LoadXml does not fetch external resources the document refers
                // to.
                doc.XmlResolver = null;
                doc.LoadXml(licenseData);
                return doc;
            }
            catch
            {
                // Malformed input yields null, which ValidateLicenseXml turns into Invalid.
                return null;
            }
        }

    }

}
