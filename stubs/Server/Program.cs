/*
 * Stand-in for the servers the program talks to: the licence server, the update server, telemetry
 * and crash reports, the script hub, the campaign feed and the chat-community sign-in. It listens
 * on 127.0.0.1 at the port in CYVITRA_SERVER_PORT (5099 when unset); the program reaches it when
 * CYVITRA_SERVER names it (A.ServerAddress). Every request is appended, one line each, to the file
 * in CYVITRA_SERVER_LOG (server.log in the working folder when unset), which keeps the telemetry
 * and crash reports. Answers, in the shapes the program's data classes read:
 * - licence activation ({"licenseKey",...}) and online licence checks always refuse;
 * - the update check (UpdateAvailableRequestData) compares the sender's version with version.json
 *   beside this server (the release tool's output) and answers UpdateAvailableResponseData; the
 *   update download gets a zip holding that version.json;
 * - the campaign feed serves campaign.json (MarketingData);
 * - the script hub serves hub/catalogue.json and the script texts hub/<ID>.cmidi;
 * - the sign-in answers with a link to its own page and reports every passphrase as identified;
 * - any other post (e.g. the release tool's webhook) is logged and accepted.
 * The program's hidden addresses reach this server under their placeholder names, the paths below.
 */
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

const string LicenseCheckPath = "/GetString45", SignInLinkPath = "/b", IdentifiedPath = "/e";
const string UpdateCheckQuery = "GetString120", UpdateDownloadQuery = "GetString121";

string port = Environment.GetEnvironmentVariable("CYVITRA_SERVER_PORT") ?? "5099";
string logFile = Environment.GetEnvironmentVariable("CYVITRA_SERVER_LOG") ?? "server.log";
string dataFolder = AppContext.BaseDirectory;
object logLock = new object();

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls("http://127.0.0.1:" + port);
builder.Logging.ClearProviders();
WebApplication app = builder.Build();

app.Map("/{**rest}", async (HttpContext context) =>
{
    HttpRequest request = context.Request;
    string path = request.Path.Value ?? "/";
    string body = await new StreamReader(request.Body).ReadToEndAsync();
    lock (logLock)
    {
        File.AppendAllText(logFile, $"{DateTime.UtcNow:O} {request.Method} {path}{request.QueryString} {body.Replace("\r", "").Replace("\n", "\\n")}{Environment.NewLine}");
    }
    JsonObject sent = null;
    try
    {
        sent = JsonNode.Parse(body) as JsonObject;
    }
    catch (JsonException)
    {
    }

    if (sent != null && sent.ContainsKey("licenseKey"))
    {
        return Results.Json(new { status = "NotFound" });
    }
    if (path == LicenseCheckPath)
    {
        return Results.Text("false");
    }
    if (path.Contains("/api/v2/lms"))
    {
        return Results.Text(File.ReadAllText(Path.Combine(dataFolder, "campaign.json")), "application/json");
    }
    if (path.Contains("/api/v2/scripts"))
    {
        return Hub(path, request.Method);
    }
    if (path.EndsWith(UpdateCheckQuery) && sent != null)
    {
        return UpdateCheck(sent);
    }
    if (path.EndsWith(UpdateDownloadQuery))
    {
        return UpdatePackage();
    }
    if (path == SignInLinkPath)
    {
        return Results.Json(new Dictionary<string, string> { ["C"] = $"http://127.0.0.1:{port}/signin" });
    }
    if (path == IdentifiedPath)
    {
        return Results.Json(new Dictionary<string, bool> { ["F"] = true });
    }
    if (path == "/signin")
    {
        return Results.Text("Signed in to the stand-in server.");
    }
    // Telemetry (/BA), crash reports (/Ba), role updates (/h), identity removal (/K) and webhook
    // posts: logged above.
    return Results.Ok();
});

app.Run();

// The newer of the sender's version and version.json, compared by Major, Minor, Build.
IResult UpdateCheck(JsonObject sent)
{
    JsonNode current = sent["CurrentVersion"];
    JsonObject latest = JsonNode.Parse(File.ReadAllText(Path.Combine(dataFolder, "version.json"))).AsObject();
    (int, int, int) Number(JsonNode version) => (Read(version, "Major"), Read(version, "Minor"), Read(version, "Build"));
    bool newer = Number(latest).CompareTo(Number(current)) > 0;
    return Results.Json(new JsonObject
    {
        ["HasUpdateAvailable"] = newer,
        ["Message"] = Get(latest, "Message")?.DeepClone(),
        ["NewVersion"] = latest.DeepClone(),
    });
}

// A zip holding version.json stands in for the new version's package.
IResult UpdatePackage()
{
    MemoryStream package = new MemoryStream();
    using (ZipArchive zip = new ZipArchive(package, ZipArchiveMode.Create, true))
    {
        zip.CreateEntryFromFile(Path.Combine(dataFolder, "version.json"), "version.json");
    }
    return Results.Bytes(package.ToArray(), "application/zip", "CyviTra-update.zip");
}

// GET .../api/v2/scripts lists the catalogue, GET .../api/v2/scripts/<ID> gives one script with
// its text, POST .../<ID>/download counts a download.
IResult Hub(string path, string method)
{
    string rest = path.Substring(path.IndexOf("/api/v2/scripts") + "/api/v2/scripts".Length).Trim('/');
    JsonArray catalogue = JsonNode.Parse(File.ReadAllText(Path.Combine(dataFolder, "hub", "catalogue.json"))).AsArray();
    if (rest.Length == 0)
    {
        return Results.Json(catalogue);
    }
    string id = Uri.UnescapeDataString(rest.Split('/')[0]);
    JsonObject script = catalogue.Select(entry => entry.AsObject()).FirstOrDefault(entry => (string)entry["ID"] == id);
    if (script == null)
    {
        return Results.NotFound();
    }
    if (method == HttpMethods.Post)
    {
        script["Downloads"] = ((int?)script["Downloads"] ?? 0) + 1;
        File.WriteAllText(Path.Combine(dataFolder, "hub", "catalogue.json"), catalogue.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        return Results.Ok();
    }
    JsonObject full = script.DeepClone().AsObject();
    full["Script"] = File.ReadAllText(Path.Combine(dataFolder, "hub", id + ".cmidi"));
    return Results.Json(full);
}

JsonNode Get(JsonNode node, string name) => node?.AsObject().FirstOrDefault(pair => string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase)).Value;

int Read(JsonNode node, string name)
{
    JsonNode value = Get(node, name);
    return value == null ? 0 : int.Parse(value.ToString());
}
