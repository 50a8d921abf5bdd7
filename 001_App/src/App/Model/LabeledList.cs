/*
 * A prefix and a list of items, formatted as one line separated by spaces. Index, Indices and
 * IsMarked are left at their defaults by the constructor.
 */
using System.Collections.Generic;

namespace App.Model;

public class LabeledList
{
    public string Prefix;
    public List<object> Items;
    public int? Index;
    public List<int> Indices;
    public bool IsMarked;

    public LabeledList(string prefix,List<object> items)
    {
        Prefix = prefix;
        Items = items;
    }

    /// <summary>
    /// Each item is formatted with its own ToString, so prefix "chord" with items 1 and 2 gives
    /// "chord 1 2".
    /// </summary>
    public override string ToString()
    {
        return Prefix + " " + string.Join(" ", Items);
    }
}
