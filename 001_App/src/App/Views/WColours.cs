/*
 * Brushes of the on-screen MIDI keyboard, and the resource key of the corner radius its
 * selected keys use (defined in App.axaml under that key).
 */
using Avalonia.Media;

namespace App.Views
{
    public static class WColours
    {
        public static readonly IBrush AccentColorSolid = new SolidColorBrush(Color.Parse("#FF3B82F6"));
        public static readonly IBrush KeyBlackBackground = new SolidColorBrush(Color.Parse("#FF1E1E1E"));
        public static readonly IBrush KeyWhiteBackground = new SolidColorBrush(Color.Parse("#FFF2F2F2"));
        public static readonly IBrush KeyPointerOverBackground = new SolidColorBrush(Color.Parse("#FF93B8F5"));
        public static readonly IBrush KeySilenceColor = new SolidColorBrush(Color.Parse("#FF8A8A8A"));
    }

    public static class WControlThemeTokenKeys
    {
        public static string UI_BORDER_SELECTED_ACCENT_COLORED_CORNER_RADIUS => nameof(UI_BORDER_SELECTED_ACCENT_COLORED_CORNER_RADIUS);
    }
}
