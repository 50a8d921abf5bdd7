/*
 * Dispatches on the first command-line argument: "broadcast" posts the current version's release
 * notes to the webhook named by the DiscordUpdateWebhook process environment variable,
 * "generate_docs" writes the script documentation file, and no argument or any other value writes
 * version.json.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using YamlDotNet.Serialization;

namespace CyviTra.Updater
{
    class Program
    {
        static async Task Main(string[] args)
        {

            var options = (args.Length > 0) ? args[0] : null;
            switch (options)
            {
                case "broadcast":
                    // An unset variable yields null, which is passed on unchecked to
                    // UpdateBroadcaster.
                    var webhookUrl = Environment.GetEnvironmentVariable("DiscordUpdateWebhook", EnvironmentVariableTarget.Process);
                    await new UpdateBroadcaster(VersionInfo.Current, webhookUrl).Broadcast();
                    break;
                case "generate_docs":
                    DocsGenerator.GenerateDocs();
                    break;
                case null:
                default:
                    WriteVersionFile();
                    break;
            }
        }

        /// <summary>
        /// Serializes VersionInfo.Current as JSON-compatible YAML into version.json in the working
        /// directory, replacing any existing file; failures are only printed, so the process still
        /// exits normally.
        /// </summary>
        static void WriteVersionFile()
        {
            ISerializer serializer = new SerializerBuilder().JsonCompatible().Build();
            Console.WriteLine(string.Format("Creating version.json file for {0}", VersionInfo.Current));
            try
            {
                using (var writer = File.CreateText("version.json"))
                {
                    serializer.Serialize(writer, VersionInfo.Current);
                }
                Console.WriteLine("Finished generating version.json file");
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp);
                Console.WriteLine("Failed to generate version.json file due to an exception");
            }
        }
    }
}
