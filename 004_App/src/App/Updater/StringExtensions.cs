/*
 * String helpers for cutting at a marker, splitting with a cap, joining for display, parsing
 * key/value strings, lowering ASCII letters and stripping invalid file name characters. The
 * parsing helpers build on each other: ParseKeyValuePairs splits with SplitLimited and then cuts
 * each piece with SubstringBefore and SubstringAfter, and SplitTrimmed filters the output of
 * SplitLimited. When the marker is missing, the cutting helpers return the whole input instead of
 * failing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace App.Updater;

public static class StringExtensions
{
    /// <summary>
    /// Cuts a string after a certain substring.
    /// </summary>
    /// <remarks>
    /// E.g. the string "LZDPGC3.50Western Data+Update300411" gives us "LZDPGC3.50Western Data" after providing the substring "+".
    /// </remarks>
    /// <param name="str">String to cut.</param>
    /// <param name="substr">Substring placeholder in the string.</param>
    /// <returns>A substring of the string split at the placeholder location.</returns>
    public static string SubstringBefore(this string str, string substr)
    {
        // This cuts at the first occurrence, not the last. Example: "a+b+c" with "+" gives "a",
        // and a string with no "+" comes back unchanged.
        int lastPlusPos = str.IndexOf(substr);
        if (lastPlusPos < 0)
        {
            return str;
        }
        return str.Substring(0, lastPlusPos);
    }

    /// <summary>
    /// Cuts a string after a certain substring.
    /// </summary>
    /// <remarks>
    /// E.g. the string "LZDPGC3.50Western Data+Update300411" gives us "LZDPGC3.50Western Data" and "Update300411" after providing the substring "+".
    /// </remarks>
    /// <param name="str">String to cut.</param>
    /// <param name="substr">Substring placeholder in the string.</param>
    /// <param name="stringAfter">The result of the split.</param>
    /// <returns>A substring of the string split at the placeholder location.</returns>
    public static string SplitOnceAt(this string str, string substr, out string stringAfter)
    {
        // This splits at the first occurrence, and the marker itself is dropped from both halves.
        // Example: "a+b+c" with "+" returns "a" with stringAfter "b+c"; with no marker,
        // stringAfter is empty and the whole string is returned.
        int lastPlusPos = str.IndexOf(substr);
        if (lastPlusPos < 0)
        {
            stringAfter = "";
            return str;
        }
        stringAfter = str.Substring(lastPlusPos + substr.Length);
        return str.Substring(0, lastPlusPos);
    }

    /// <summary>
    /// Cuts a string before a certain substring.
    /// </summary>
    /// <param name="str">String to cut.</param>
    /// <param name="substr">Substring placeholder in the string.</param>
    /// <returns>A substring of the string split at the placeholder location.</returns>
    public static string SubstringAfter(this string str, string substr)
    {
        // A missing marker returns the whole input, not an empty string, so the caller cannot tell
        // "not found" from "everything comes after the marker".
        int lastPlusPos = str.IndexOf(substr);
        if (lastPlusPos < 0)
        {
            return str;
        }
        return str.Substring(lastPlusPos + substr.Length);
    }

    /// <summary>
    /// Turns a string to lower case.
    /// </summary>
    /// <param name="str">String to transform.</param>
    /// <returns>The same string turned into lower case.</returns>
    public static string ToLowerAscii(this string str)
    {
        // Only the 26 ASCII capitals are changed, whatever the current culture, so letters such as
        // 'Ä' are left as they are.
        char[] charArray = str.ToCharArray();
        for (int i = 0; i < charArray.Length; i++)
        {
            if (charArray[i] >= 'A' && charArray[i] <= 'Z')
                charArray[i] = (char)(charArray[i] - 'A' + 'a');
        }
        return new string(charArray);
    }

    /// <summary>
    /// Joins a list of strings together with a separator for display.
    /// </summary>
    /// <param name="strings">The list to join.</param>
    /// <param name="first">The index of the first element in the list to include.</param>
    public static string JoinList(List<string> strings, int first = 0)
    {
        StringBuilder builder = new();
        // Joining starts at index first, and a first at or past Count returns an empty string.
        // Example: ["a","b","c"] with first 1 gives "b, c".
        for (int i = first; i < strings.Count; i++)
        {
            builder.Append(strings[i]);
            if (i + 1 < strings.Count)
            {
                builder.Append(", ");
            }
        }
        return builder.ToString();
    }

    /// <summary>
    /// Splits the string at each occurence of a character, up to a maximum.
    /// </summary>
    /// <param name="str">The string to split.</param>
    /// <param name="separator">The character to split the string on.</param>
    /// <param name="count">The maximum number of splits. Defaults to a large number, for all splits for all intents and purposes.</param>
    public static string[] SplitLimited(this string str, char separator, int count = int.MaxValue)
    {
        // The first pass counts separators so the output array can be sized exactly. That count is
        // capped at count, so the result has at most count+1 elements. Example: "a,b,c" with ','
        // and count 1 gives ["a", "b,c"]; an empty string gives [""].
        int length = str.Length;
        int seps = 0;
        for (int i = 0; i < length; i++)
        {
            if (str[i] == separator)
            {
                seps++;
            }
        }
        seps = seps > count ? count : seps;
        var output = new string[seps + 1];
        int start = 0, index = 0;
        for (int i = 0; i < length && index < seps; i++)
        {
            if (str[i] == separator)
            {
                output[index++] = str.Substring(start, i - start);
                start = i + 1;
            }
        }
        output[index] = str.Substring(start);
        return output;
    }

    /// <summary>
    /// Joins an array of strings together with a separator for display.
    /// </summary>
    /// <param name="strings">The array to join.</param>
    /// <param name="delim">The separator between each string.</param>
    public static string JoinWith(this string[] strings, string delim)
    {
        // The delimiter is placed only between elements, so an empty array gives an empty string
        // and one element is returned without a delimiter.
        StringBuilder builder = new();
        for (int i = 0; i < strings.Length; i++)
        {
            builder.Append(strings[i]);
            if (i + 1 < strings.Length)
            {
                builder.Append(delim);
            }
        }
        return builder.ToString();
    }

    /// <summary>
    /// Joins a dictionary of strings together with a separator for display.
    /// <para>
    /// For example, without spaces around the separator, a dictionary like { Hello , World } would be displayed as "HelloSeparatorWorld".
    /// </para>
    /// </summary>
    /// <param name="dict">The dictionary to join.</param>
    /// <param name="delim">The joiner to use between each dictionary entry.</param>
    /// <param name="joiner">The separator between the key and its value.</param>
    public static string JoinDictionary(this Dictionary<string, string> dict, string delim, string joiner)
    {
        StringBuilder builder = new();
        int i = 0;
        // Entries come out in the dictionary's enumeration order. Example: {a:1, b:2} with delim
        // ";" and joiner "=" gives "a=1;b=2".
        foreach (var key in dict.Keys)
        {
            builder.Append(key + joiner + dict[key]);
            if (i + 1 < dict.Keys.Count)
            {
                builder.Append(delim);
            }
            i++;
        }
        return builder.ToString();
    }

    /// <summary>
    /// Parses a string holding arguments.
    /// </summary>
    /// <param name="argString">The arg string to parse.</param>
    /// <param name="delim">The delimiter or separator between key and value pairs.</param>
    /// <param name="joiner">The joiner between each key and value pair.</param>
    public static Dictionary<string, string> ParseKeyValuePairs(string argString, char delim, string joiner)
    {
        // Each piece is split at its first joiner only, so "k=a=b" gives key "k" and value "a=b".
        // A piece with no joiner becomes both key and value. A repeated key makes Dictionary.Add
        // throw. Example: "a=1&b=2" with '&' and "=" gives {a:1, b:2}.
        Dictionary<string, string> Args = new();
        string[] extraArgStrs = argString.SplitLimited(delim, int.MaxValue);
        for (int i = 0; i < extraArgStrs.Length; i++)
        {
            Args.Add(extraArgStrs[i].SubstringBefore(joiner), extraArgStrs[i].SubstringAfter(joiner));
        }
        return Args;
    }

    /// <summary>
    /// Splits a string by a delimiter, keeping all non-whitespace-only results and trims them.
    /// </summary>
    /// <param name="str">The string to split.</param>
    /// <param name="delim">The delimiter to use while splitting.</param>
    public static string[] SplitTrimmed(this string str, char delim)
    {
        // Empty and whitespace-only pieces are dropped and the rest are trimmed. Example: " a, ,b
        // " with ',' gives ["a", "b"].
        List<string> splitStr = new(str.SplitLimited(delim, int.MaxValue));
        int count = splitStr.Count;
        List<string> filteredSplitStr = new();
        for (int i = 0; i < count; i++)
        {
            if (!string.IsNullOrWhiteSpace(splitStr[i]))
            {
                filteredSplitStr.Add(splitStr[i].Trim());
            }
        }
        return filteredSplitStr.ToArray();
    }

    /// <summary>
    /// Cuts a string after a certain substring, for the last instance only.
    /// </summary>
    /// <remarks>
    /// E.g. the string "LZDPGC3.50Western Data+Update300411" gives us "LZDPGC3.50Western Data" after providing the substring "+".
    /// </remarks>
    /// <param name="str">String to cut.</param>
    /// <param name="substr">Substring placeholder in the string.</param>
    /// <returns>A substring of the string split at the placeholder location.</returns>
    public static string SubstringBeforeLast(this string str, string substr)
    {
        // Unlike SubstringBefore, this cuts at the last occurrence. Example: "a+b+c" with "+"
        // gives "a+b".
        int lastPlusPos = str.LastIndexOf(substr);
        if (lastPlusPos < 0)
        {
            return str;
        }
        return str.Substring(0, lastPlusPos);
    }

    /// <summary>
    /// Absolutes the string by replacing all '..'s, resolving double slashes and replacing relative directories with the current one.
    /// </summary>
    /// <param name="str">String to absolute.</param>
    /// <returns>The same string made absolute.</returns>
    public static string NormalizePathPrefix(this string str) => (str.StartsWith("../") ? "../" : "") + Regex.Replace(Regex.Replace(str, @"\.\./|~/", ""), @"/+", "/");

    /// <summary>
    /// Advances backwards squashing '..' and '~' components.
    /// </summary>
    /// <param name="str">String to absolute.</param>
    /// <returns>The same string made absolute.</returns>
    public static string NormalizeSeparators(this string str) => (str.StartsWith("../") ? "../" : "") + Regex.Replace(str, @"\.\./|~/", "");

    /// <summary>
    /// Strips Windows invalid characters for file names from the string.
    /// </summary>
    /// <param name="str">String to sanitise.</param>
    /// <returns>The same string with any Windows invalid path string removed.</returns>
    public static string SanitizeFileName(this string str)
    {
        // The character class is built from the running platform's invalid file name characters,
        // so Windows removes more than Unix does. Runs of matching characters are deleted rather
        // than replaced. Example on Windows: "a:b?c" gives "abc".
        var invalidChars = Regex.Escape(new string(Path.GetInvalidFileNameChars()));
        var invalidRegexStr = string.Format(@"[{0}]+", invalidChars);
        return Regex.Replace(str, invalidRegexStr, "");
    }
}
