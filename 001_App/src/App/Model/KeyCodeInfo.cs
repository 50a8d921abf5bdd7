/*
 * The key-name table: one entry per named hook key code, with its display name (from
 * KeyCodeMenu.KeyCodeToLabel), its menu category and whether it is a modifier. Names parse back
 * to key codes without regard to case, and the alias names of KeyCodeMenu.KeyCodeAliases parse to
 * the keys they stand for. InitializeAll rebuilds the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpHook.Data;

namespace App.Model;

public class KeyCodeInfo
{
    public KeyCode KeyCode;
    public string Name;
    public KeyCodeMenu.KeyCodeCategory Category;
    public bool IsModifier => Category == KeyCodeMenu.KeyCodeCategory.MODIFIERS;

    private static Dictionary<KeyCode, KeyCodeInfo> byKeyCode = new();

    static KeyCodeInfo()
    {
        InitializeAll();
    }

    private KeyCodeInfo(KeyCode keyCode, string name)
    {
        KeyCode = keyCode;
        Name = name;
        Category = KeyCodeMenu.CategoriesByKeyCode.GetValueOrDefault(keyCode, KeyCodeMenu.KeyCodeCategory.OTHER);
    }

    public static void InitializeAll()
    {
        byKeyCode = Enum.GetValues<KeyCode>().Distinct().ToDictionary(k => k, k => new KeyCodeInfo(k, KeyCodeMenu.KeyCodeToLabel(k)));
    }

    public static IEnumerable<KeyCodeInfo> GetAll() => byKeyCode.Values;

    /// <summary>
    /// A code without a name gets an entry named by its number.
    /// </summary>
    public static KeyCodeInfo Get(KeyCode keyCode) => byKeyCode.GetValueOrDefault(keyCode) ?? new KeyCodeInfo(keyCode, ((ushort)keyCode).ToString());

    public static bool TryParse(string name, out KeyCodeInfo info)
    {
        info = byKeyCode.Values.FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
        if (info == null && Enum.TryParse(name, true, out KeyCodeMenu.KeyCodeAlias alias) && !int.TryParse(name, out _))
        {
            info = Get(KeyCodeMenu.KeyCodeAliases[alias]);
        }
        return info != null;
    }
}
