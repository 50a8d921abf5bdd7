/*
 * Builds a single shared release record from string-table entries: it parses the version numbers
 * and fills the change-note, notice and sales lists for each edition. The record is built the
 * first time VersionCatalog is touched, and callers read it through VersionInfo.
 */
using CyviTra.Servers.Common;
using Resources;

namespace App.Updater;

public static class VersionCatalog
{
    /// <summary>
    /// Built once, in the static initializer. If an entry passed to int.Parse is not a plain
    /// integer, the error surfaces as TypeInitializationException on first access. Required is
    /// fixed to false. BetaProNew and BetaNotice are empty collections rather than null. The beta
    /// free entries from GetString123 to GetString125 and GetString126 appear again at the end of
    /// FreeFixed and FreeNew, so the free notes also carry the beta changes.
    /// </summary>
    public static readonly VersionData VersionInfo = new VersionData
    {
        Major = int.Parse(StringTable.GetString114()),
        Minor = int.Parse(StringTable.GetString114()),
        Build = int.Parse(StringTable.GetString115()),
        Revision = StringTable.GetString116(),
        BuildType = StringTable.GetString117(),
        UpdateServerURL = StringTable.GetString118(),
        UpdaterVersionQuery = StringTable.GetString119(),
        UpdaterUpdateAvailableQuery = StringTable.GetString120(),
        UpdaterUpdateQuery = StringTable.GetString121(),
        MarketingDataQuery = StringTable.GetString122(),
        Required = false,
        Message =
            StringTable.GetString3(),
        BetaFreeFixed =
        [
            StringTable.GetString123(),
            StringTable.GetString124(),
            StringTable.GetString125()
        ],
        BetaFreeNew =
        [
            StringTable.GetString126()
        ],
        BetaProFixed =
        [
            StringTable.GetString127()
        ],
        BetaProNew = [],
        BetaNotice = [],
        FreeFixed =
        [
            StringTable.GetString128(),
            StringTable.GetString129(),
            StringTable.GetString130(),
            StringTable.GetString131(),
            StringTable.GetString132(),
            StringTable.GetString133(),
            StringTable.GetString134(),
            StringTable.GetString135(),
            StringTable.GetString136(),
            StringTable.GetString123(),
            StringTable.GetString124(),
            StringTable.GetString125()
        ],
        FreeNew =
        [
            StringTable.GetString137(),
            StringTable.GetString138(),
            StringTable.GetString126()
        ],
        ProFixed =
        [
            StringTable.GetString139()
        ],
        ProNew =
        [
            StringTable.GetString140(),
            StringTable.GetString141()
        ],
        Notice =
        [
            StringTable.GetString142(),
            StringTable.GetString143(),
            StringTable.GetString144()
        ],
        ProSalesPitch =
        [
            StringTable.GetString145(),
            StringTable.GetString146(),
            StringTable.GetString147(),
            StringTable.GetString148()
        ]
    };
}
