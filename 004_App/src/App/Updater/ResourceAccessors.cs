/*
 * Holds caller-supplied delegates that report updater settings and build details on demand. Each
 * field stays null until a caller assigns it, and invoking an unassigned one throws
 * NullReferenceException.
 */
using CyviTra.Servers.Common;

namespace App.Updater;

public class VersionQueryProvider
{
    public Func<bool> IsUpdaterEnabled;
    public Func<bool> IsBetaEnabled;
    public Func<string> GetServerUrl;
    public Func<string> GetUpdaterVersion;
    public Func<List<string>> GetNoticeLines;
    public Func<string> GetMarketingData;
}

public class ClientBuildProvider
{
    public Func<ClientBuildType> GetBuildType;
    public Func<bool> IsRequired;
    public Func<bool> IsBetaChannel;
    public Func<string> GetMessage;
    public Func<bool> IsFreeEdition;
}
