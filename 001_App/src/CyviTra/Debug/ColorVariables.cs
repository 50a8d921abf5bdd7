/*
 * Resource keys of named colours (the brushes are defined in App.axaml under these keys).
 */
namespace CyviTra.Debug
{
    public static class ColorVariables
    {
        public static string Pulse => nameof(Pulse);
    }
}
