/*
 * Texts of the file dialogs, and the generated accessor of the views' string resources. Their
 * wording is not part of this source: each returns a placeholder, its own name or key.
 */
using System.Globalization;
using System.Resources;

namespace Views
{
    public static class Text
    {
        public static string EditorMissingFileErrorText => nameof(EditorMissingFileErrorText);
        public static string EditorFileNotFoundErrorText => nameof(EditorFileNotFoundErrorText);
    }

    public static class i18n
    {
        public static ResourceManager ResourceManager { get; } = new KeyResourceManager();

        private class KeyResourceManager : ResourceManager
        {
            public override string GetString(string name) => name;

            public override string GetString(string name, CultureInfo culture) => name;
        }
    }
}
