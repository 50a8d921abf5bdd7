/*
 * Groups the response-code enums for online checks and for license activation; ValidateOnline
 * returns OnlineAuthenticationResponseCode. The program's licence code and views use both under
 * their plain names (the global usings below).
 */
global using OnlineAuthenticationResponseCode = Licensing.LicenseResponses.OnlineAuthenticationResponseCode;
global using LicenseActivationResponseCode = Licensing.LicenseResponses.LicenseActivationResponseCode;
using Newtonsoft.Json;

namespace Licensing
{
    public static class LicenseResponses
    {

        public enum OnlineAuthenticationResponseCode
        {

            Valid,

            Invalid,

            /// <summary>
            /// Also returned when the reply is not a boolean.
            /// </summary>
            NoConnection,

            /// <summary>
            /// What the licence state reads while DeviceMonitor is enabled.
            /// </summary>
            Supersecret,

            /// <summary>
            /// The licence file is missing, unreadable or not for this device; it is then deleted.
            /// </summary>
            InvalidLicenseFile,

        }

        public enum LicenseActivationResponseCode
        {
            Unknown,

            NoResponse,

            InvalidRequest,

            TooManyRequests,

            InvalidLicense,

            TooManyActivations,

            SuccessfulActivation,

            // Raised by the licence manager, or read from the activation server's status text.
            ServerVerificationFailed,

            Cancelled,

            MachineLimitReachedInvalid,

            KeyRefreshed,

            Inactive,

            Expire,

            Generating,

            Activating,

            // The same answers under the names the activation views and the server use.
            Success = SuccessfulActivation,

            Active = SuccessfulActivation,

            NotFound = InvalidLicense,

            NotExist = InvalidLicense,

            MachineLimitReached = TooManyActivations,

            ServerCommunicationError = NoResponse,

            Failure = NoResponse,
        }

    }
}
