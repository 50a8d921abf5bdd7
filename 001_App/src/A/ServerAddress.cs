/*
 * Points the program's server addresses at another server. When the environment variable
 * CYVITRA_SERVER holds a base address (e.g. http://127.0.0.1:5099), a web address keeps its path
 * and query but takes that scheme, host and port; an address that is not a web address (a hidden
 * one showing its placeholder name) becomes a path on that server. Unset, every address stands.
 */
using System;

namespace A
{
    public static partial class ServerAddress
    {
        public static string Resolve(string address)
        {
            string server = Environment.GetEnvironmentVariable("CYVITRA_SERVER");
            if (string.IsNullOrEmpty(server) || address == null)
            {
                return address;
            }
            Uri target = new Uri(server);
            if (Uri.TryCreate(address, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                return new UriBuilder(uri) { Scheme = target.Scheme, Host = target.Host, Port = target.Port }.Uri.ToString();
            }
            return target.GetLeftPart(UriPartial.Authority) + "/" + address.TrimStart('/');
        }
    }
}
