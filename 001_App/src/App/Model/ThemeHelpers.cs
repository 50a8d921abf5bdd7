/*
 * Static helpers for the editor's word handling. They compare words against reserved keys from
 * ResourceKeys, build lower-cased lookup keys with a fixed prefix or suffix, and rank autocomplete
 * candidates against a typed query. The class also offers a fixed palette of preset brushes keyed
 * by hex string.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia.Media;
using wa;

namespace App.Model;

public class ThemeHelpers
{
    public static string GetDefaultValue()
    {
        return ResourceKeys.rl();
    }

    /// <summary>
    /// Plain string equality against seven keys, so the match is case-sensitive and ordinal.
    /// </summary>
    public static bool IsReservedWord(string word)
    {
        return word == ResourceKeys.rM() ||
               word == ResourceKeys.rm() ||
               word == ResourceKeys.rN() ||
               word == ResourceKeys.rP() ||
               word == ResourceKeys.rO() ||
               word == ResourceKeys.ro() ||
               word == ResourceKeys.rn();
    }

    /// <summary>
    /// ToLower uses the current culture, so the same name can give different keys under some
    /// cultures.
    /// </summary>
    public static string CreatePrefixKey(string name)
    {
        return ResourceKeys.rp() + name.ToLower();
    }

    public static string CreateSuffixKey(string name)
    {
        return ResourceKeys.rQ() + name.ToLower();
    }

    /// <summary>
    /// Each candidate goes into the first tier it matches: prefix, suffix, substring, then "query
    /// contains candidate". Tiers are concatenated in that order, and candidates matching none are
    /// dropped. For the query "note" and candidates NoteOn, playnote, denotes, no, volume, the
    /// result is NoteOn, playnote, denotes, no.
    /// </summary>
    public static string[] SortByMatchQuality(string query, string[] candidates)
    {
        // A blank query returns the input array itself, unfiltered and unsorted.
        if(string.IsNullOrWhiteSpace(query))
            return candidates;

        List<string> starting = new List<string>();
        List<string> ending = new List<string>();
        List<string> containing = new List<string>();
        List<string> contained = new List<string>();

        foreach(string candidate in candidates)
        {
            if(candidate.StartsWith(query, true, null))
                starting.Add(candidate);
            else if(candidate.EndsWith(query, true, null))
                ending.Add(candidate);
            else if(candidate.ToLower().Contains(query.ToLower()))
                containing.Add(candidate);
            else if(query.ToLower().Contains(candidate.ToLower()))
                contained.Add(candidate);
        }

        List<string> result = new List<string>();
        // Within a tier, shorter names come first; OrderBy is stable, so equal lengths keep their
        // input order.
        result.AddRange(starting.OrderBy(candidate => candidate.Length));
        result.AddRange(ending.OrderBy(candidate => candidate.Length));
        result.AddRange(containing.OrderBy(candidate => candidate.Length));
        result.AddRange(contained.OrderBy(candidate => candidate.Length));

        return result.ToArray();
    }

    /// <summary>
    /// Each brush is a single shared instance, so changing one affects every user of this
    /// dictionary.
    /// </summary>
    public static readonly Dictionary<string, SolidColorBrush> PresetBrushes =
        new Dictionary<string, SolidColorBrush>(){
            {
                /*White*/ "#ffffff",
                new SolidColorBrush(Color.FromRgb(255, 255, 255))
            },{
                /*Light Blue*/ "#9cdcfe",
                new SolidColorBrush(Color.FromRgb(156, 220, 254))
            }, {
                /*Light Orange*/ "#ffec9c",
                new SolidColorBrush(Color.FromRgb(255, 236, 156))
            }, {
                /*Light Green*/ "#aee19a",
                new SolidColorBrush(Color.FromRgb(174, 225, 154))
            }, {
                /*Light Purple*/ "#d8a0df",
                new SolidColorBrush(Color.FromRgb(216, 160, 223))
            }
        };
}
