/*
 * Small string helpers: normalising a name for comparison, joining and splitting lists, reading
 * "key<sep>value" pairs, cutting a base path or a suffix off a text, and making a path relative
 * to a folder (with a leading separator, which callers drop).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace A
{
    public static partial class NameNormalizer
    {
        /// <summary>
        /// Lower case without surrounding blanks, so names compare alike however they were typed.
        /// </summary>
        public static string A(string name) => name?.Trim().ToLowerInvariant();

        public static string Normalize(string name) => A(name);

        /// <summary>
        /// The name with the base path cut off its start, without leading separators.
        /// </summary>
        public static string A(string name, string basePath)
        {
            if (name == null || string.IsNullOrEmpty(basePath) || !name.StartsWith(basePath))
            {
                return name;
            }
            return name.Substring(basePath.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        public static string A(IEnumerable<string> items, string separator) => items == null ? string.Empty : string.Join(separator, items);

        public static string Join(string[] items, string separator) => A(items, separator);

        public static string Convert(string[] items, string separator) => A(items, separator);

        /// <summary>
        /// Splits into at most count trimmed pieces, leaving out empty ones.
        /// </summary>
        public static string[] A(string text, char separator, int count = int.MaxValue)
        {
            if (string.IsNullOrEmpty(text))
            {
                return Array.Empty<string>();
            }
            return text.Split(separator, count, StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Reads entries split by the entry separator, each holding a key and a value split by the
        /// pair separator. A repeated key keeps its last value.
        /// </summary>
        public static Dictionary<string, string> A(string text, char entrySeparator, string pairSeparator)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (string entry in A(text, entrySeparator))
            {
                int index = entry.IndexOf(pairSeparator, StringComparison.Ordinal);
                if (index > 0)
                {
                    result[entry.Substring(0, index)] = entry.Substring(index + pairSeparator.Length);
                }
            }
            return result;
        }

        /// <summary>
        /// The text without the first occurrence of part; null stays null.
        /// </summary>
        public static string a(string text, string part)
        {
            if (text == null || string.IsNullOrEmpty(part))
            {
                return text;
            }
            int index = text.IndexOf(part, StringComparison.Ordinal);
            return index < 0 ? text : text.Remove(index, part.Length);
        }

        public static string a(string text) => text?.Trim();

        /// <summary>
        /// The text before the last separator, or the whole text when it has none.
        /// </summary>
        public static string RemoveSuffix(string text, string separator)
        {
            int index = string.IsNullOrEmpty(separator) ? -1 : text.LastIndexOf(separator, StringComparison.Ordinal);
            return index < 0 ? text : text.Substring(0, index);
        }

        /// <summary>
        /// The path relative to the folder, starting with a separator, e.g. "/sub/a.txt".
        /// </summary>
        public static string MakeRelativePath(string path, string folder) => Path.DirectorySeparatorChar + Path.GetRelativePath(folder, path);
    }
}
