/*
 * Groups the response-code enums for online checks and for license activation; ValidateOnline
 * returns OnlineAuthenticationResponseCode.
 */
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
        }

    }
}
