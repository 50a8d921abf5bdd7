/*
 * The categories a log line is filed under. The debug log window lists every value and lets the
 * user pick which of them it shows.
 */
namespace CyviTra
{
    public enum DebugCategory
    {
        Unmarked,
        General,
        INFO,
        VERBOSE,
        SETTINGS,
        TRANSLATIONS,
        MIDI,
        MidiInput,
        MidiOutput,
        CMS,
        CMSIn,
        Recording,
        DISCORD,
        UriScheme,
        P
    }
}
