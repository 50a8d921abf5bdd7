/*
 * String helpers for cutting text around separators and for splitting and joining lists and
 * key-value pairs. The substring helpers share one rule: they find the first or last occurrence of
 * the separator and return the input whole when there is none. SplitLimited does the core
 * splitting, SplitToDictionary and SplitTrimmed build on it, and JoinPairs produces the matching
 * joined form.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using StringResources;

namespace Licensing
{
	public static class StringExtensions
	{
		public static string SubstringBefore(this string text, string separator)
		{
			int index = text.IndexOf(separator);
			if (index < 0)
			{
				return text;
			}
			return text.Substring(0, index);
		}
		/// <summary>
		/// Splits at the first separator: "a=b=c" with "=" returns "a" and sets rest to "b=c";
		/// without a match, rest is StringTable.GetString0() and the whole text is returned.
		/// </summary>
		public static string CutAt(this string text, string separator, out string rest)
		{
			int index = text.IndexOf(separator);
			if (index < 0)
			{
				rest = StringTable.GetString0();
				return text;
			}
			rest = text.Substring(index + separator.Length);
			return text.Substring(0, index);
		}
		public static string SubstringAfter(this string text, string separator)
		{
			int index = text.IndexOf(separator);
			if (index < 0)
			{
				return text;
			}
			return text.Substring(index + separator.Length);
		}

		public static string ToLowerAscii(this string text)
		{
			// Only ASCII letters are lowered, independent of the current culture.
			char[] c = text.ToCharArray();
			for (int i = 0; i < c.Length; ++i)
			{
				if (c[i] >= 'A' && c[i] <= 'Z')
				{
					c[i] = (char)(c[i] - 'A' + 'a');
				}
			}
			return new string(c);
		}
		/// <summary>
		/// Joins the items from index start onward with StringTable.GetString24() between them; a
		/// start at or past Count appends nothing.
		/// </summary>
		public static string JoinFrom(List<string> items, int start = 0)
		{
			StringBuilder result = new StringBuilder();
			for (var j = start; j < items.Count; ++j)
			{
				result.Append(items[j]);
				if (j + 1 < items.Count)
				{
					result.Append(StringTable.GetString24());
				}
			}
			return result.ToString();
		}
		/// <summary>
		/// First counts separators to size the array, capped at maxSplits, then cuts at that many
		/// separators and puts the remainder, separators included, in the last slot. "a,b,c" with
		/// ',' and maxSplits 1 gives ["a", "b,c"]; with the default it gives three items, and a
		/// trailing separator yields a final empty item.
		/// </summary>
		public static string[] SplitLimited(this string text, char separator, int maxSplits = 0x7fffffff)
		{
			int item = text.Length;
			int num = 0;
			for (int k = 0; k < item; k++)
			{
				if (text[k] == separator)
				{
					num++;
				}
			}
			num = ((num > maxSplits) ? maxSplits : num);
			string[] array = new string[num + 1];
			int j2 = 0;
			int num2 = 0;
			for (int k = 0; k < item && num2 < num; k++)
			{
				if (text[k] == separator)
				{
					array[num2++] = text.Substring(j2, k - j2);
					j2 = k + 1;
				}
			}
			array[num2] = text.Substring(j2);
			return array;
		}
		public static string JoinArray(this string[] items, string separator)
		{
			var result = new StringBuilder();
			for (int j = 0; j < items.Length; ++j)
			{
				result.Append(items[j]);
				if (j + 1 < items.Length)
				{
					result.Append(separator);
				}
			}
			return result.ToString();
		}
		/// <summary>
		/// Pairs follow the dictionary's enumeration order: {a:1, b:2} with "&amp;" and "=" gives
		/// "a=1&amp;b=2".
		/// </summary>
		public static string JoinPairs(this Dictionary<string, string> pairs, string separator, string keyValueSeparator)
		{
			var result = new StringBuilder();
			int k = 0;
			foreach (string l in pairs.Keys)
			{
				result.Append(l + keyValueSeparator + pairs[l]);
				if (k + 1 < pairs.Keys.Count)
				{
					result.Append(separator);
				}
				++k;
			}
			return result.ToString();
		}
		/// <summary>
		/// Each item is cut at its first keyValueSeparator; an item lacking it becomes both key and
		/// value, so "x=1;y" with ';' and "=" gives x→1 and y→y. A repeated key throws from
		/// Dictionary.Add.
		/// </summary>
		public static Dictionary<string, string> SplitToDictionary(string text, char separator, string keyValueSeparator)
		{
			var result = new Dictionary<string, string>();
			string[] items = (SplitLimited(text, separator));
			for (int k = 0; k < items.Length; ++k)
			{
				result.Add(SubstringBefore(items[k], keyValueSeparator), SubstringAfter(items[k], keyValueSeparator));
			}
			return result;
		}

		/// <summary>
		/// Items that are blank or only whitespace are dropped and the rest are trimmed: " a, ,b "
		/// on ',' gives ["a", "b"].
		/// </summary>
		public static string[] SplitTrimmed(this string text, char separator)
		{
			List<string> items = new List<string>(SplitLimited(text, separator)), ret = new List<string>();
			int count = items.Count;
			for (int j = 0; j < count; ++j)
			{
				if (!string.IsNullOrWhiteSpace(items[j]))
				{
					ret.Add(items[j].Trim());
				}
			}
			return ret.ToArray();
		}
		public static string SubstringBeforeLast(this string text, string separator)
		{
			int lastIndex = text.LastIndexOf(separator);
			if (lastIndex < 0)
			{
				return text;
			}
			return text.Substring(0, lastIndex);
		}

		/// <summary>
		/// The prefix check runs on the original text, and the prefix is put back in front of the
		/// text after both regex replacements.
		/// </summary>
		public static string Sanitize(this string text)
		{
			return (text.StartsWith(StringTable.GetString25()) ? StringTable.GetString25() : StringTable.GetString0()) +
			Regex.Replace(Regex.Replace(text, StringTable.GetString26(), StringTable.GetString0()), StringTable.GetString27(), StringTable.GetString28());
		}
		public static string SanitizeSimple(this string text)
		{
			return (text.StartsWith(StringTable.GetString25()) ? StringTable.GetString25() : StringTable.GetString0()) + 
			Regex.Replace(text, StringTable.GetString29(), StringTable.GetString0());
		}
	}
}
