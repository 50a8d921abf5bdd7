/*
 * Builds a grouped pop-up key picker and supplies the lookup tables around it. KeyCodeAliases
 * folds many alternate modifier and Enter names onto single SharpHook key codes, and
 * CategoriesByKeyCode gives each listed key code one of eight groups. BuildContextMenu creates one
 * submenu per group, then walks KeyCodeInfo.GetAll and files every entry under the submenu that
 * matches its Category. It wires each leaf so that a click hands that entry to the caller's
 * callback. KeyCodeToLabel separately turns a key code's enum name into display text. The tables
 * are static and shared, so any change to them is seen by every later caller.
 */
using System;
using System.Collections.Generic;
using App.Views;
using Avalonia.Controls;
using SharpHook.Data;

namespace App.Model;

/// <summary>
/// Holds only static members, so it is used without creating an instance and keeps no per-instance
/// state.
/// </summary>
public class KeyCodeMenu
{
    /// <summary>
    /// Each member is resolved through KeyCodeAliases, so a member added here without a matching
    /// dictionary entry makes an indexer lookup throw KeyNotFoundException.
    /// </summary>
    public enum KeyCodeAlias
    {
        VcNUMPADRETURN,
        VcRETURN,
        VcCONTROL,
        Ctrl,
        LeftCtrl,
        RightCtrl,
        VcSHIFT,
        VcLSHIFT,
        VcRSHIFT,
        Alt,
        VcLALT,
        VcRALT,
        VcMENU,
        VcLMENU,
        VcRMENU,
        VcWIN,
        VcLWIN,
        VcRWIN,
        VcMETA,
        VcLMETA,
        VcRMETA
    }
    /// <summary>
    /// The menu order comes from the order in which BuildContextMenu creates its submenus, not from
    /// this enum, so navigation appears before function keys in the menu even though it comes after
    /// them here.
    /// </summary>
    public enum KeyCodeCategory { MODIFIERS, ALPHANUMERIC, NUMPAD, FUNCTION_KEYS, NAVIGATION, MEDIA, APPLICATION, OTHER }

    /// <summary>
    /// Names without a side resolve to the left-hand key: Ctrl, VcCONTROL and LeftCtrl all give
    /// VcLeftControl, while only RightCtrl gives VcRightControl. The MENU names map onto Alt and
    /// the WIN names onto Meta, so several aliases share one target and the mapping cannot be
    /// reversed to a single alias.
    /// </summary>
    public static Dictionary<KeyCodeAlias, KeyCode> KeyCodeAliases = new()
    {
        [KeyCodeAlias.VcNUMPADRETURN] = KeyCode.VcNumPadEnter,
        [KeyCodeAlias.VcRETURN] = KeyCode.VcEnter,
        [KeyCodeAlias.VcCONTROL] = KeyCode.VcLeftControl,
        [KeyCodeAlias.Ctrl] = KeyCode.VcLeftControl,
        [KeyCodeAlias.LeftCtrl] = KeyCode.VcLeftControl,
        [KeyCodeAlias.RightCtrl] = KeyCode.VcRightControl,
        [KeyCodeAlias.VcSHIFT] = KeyCode.VcLeftShift,
        [KeyCodeAlias.VcLSHIFT] = KeyCode.VcLeftShift,
        [KeyCodeAlias.VcRSHIFT] = KeyCode.VcRightShift,
        [KeyCodeAlias.Alt] = KeyCode.VcLeftAlt,
        [KeyCodeAlias.VcLALT] = KeyCode.VcLeftAlt,
        [KeyCodeAlias.VcRALT] = KeyCode.VcRightAlt,
        [KeyCodeAlias.VcMENU] = KeyCode.VcLeftAlt,
        [KeyCodeAlias.VcLMENU] = KeyCode.VcLeftAlt,
        [KeyCodeAlias.VcRMENU] = KeyCode.VcRightAlt,
        [KeyCodeAlias.VcWIN] = KeyCode.VcLeftMeta,
        [KeyCodeAlias.VcLWIN] = KeyCode.VcLeftMeta,
        [KeyCodeAlias.VcRWIN] = KeyCode.VcRightMeta,
        [KeyCodeAlias.VcMETA] = KeyCode.VcLeftMeta,
        [KeyCodeAlias.VcLMETA] = KeyCode.VcLeftMeta,
        [KeyCodeAlias.VcRMETA] = KeyCode.VcRightMeta,
    };

    /// <summary>
    /// Every code appears once here, and because the initializer uses the indexer, a repeated key
    /// would silently overwrite the earlier category rather than throw. Keys are grouped by role,
    /// not by keyboard position: Enter, Space, Delete, Backspace and Print are NAVIGATION, while
    /// NumPadEnter and NumLock are NUMPAD. No entry maps to OTHER, and an indexer lookup of a code
    /// with no entry throws KeyNotFoundException.
    /// </summary>
    public static Dictionary<KeyCode, KeyCodeCategory> CategoriesByKeyCode = new()
    {
        [KeyCode.VcLeftControl] = KeyCodeCategory.MODIFIERS,
        [KeyCode.VcRightControl] = KeyCodeCategory.MODIFIERS,
        [KeyCode.VcLeftShift] = KeyCodeCategory.MODIFIERS,
        [KeyCode.VcRightShift] = KeyCodeCategory.MODIFIERS,
        [KeyCode.VcLeftAlt] = KeyCodeCategory.MODIFIERS,
        [KeyCode.VcRightAlt] = KeyCodeCategory.MODIFIERS,
        [KeyCode.VcLeftMeta] = KeyCodeCategory.MODIFIERS,
        [KeyCode.VcRightMeta] = KeyCodeCategory.MODIFIERS,

        // Alphanumeric
        [KeyCode.VcA] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.VcB] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.VcC] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.VcD] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.VcE] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.VcF] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.VcG] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.VcH] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.VcI] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.VcJ] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.VcK] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.VcL] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.VcM] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.VcN] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.VcO] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.VcP] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.VcQ] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.VcR] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.VcS] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.VcT] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.VcU] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.VcV] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.VcW] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.VcX] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.VcY] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.VcZ] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.Vc0] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.Vc1] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.Vc2] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.Vc3] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.Vc4] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.Vc5] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.Vc6] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.Vc7] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.Vc8] = KeyCodeCategory.ALPHANUMERIC,
        [KeyCode.Vc9] = KeyCodeCategory.ALPHANUMERIC,

        // NumPad
        [KeyCode.VcNumPad0] = KeyCodeCategory.NUMPAD,
        [KeyCode.VcNumPad1] = KeyCodeCategory.NUMPAD,
        [KeyCode.VcNumPad2] = KeyCodeCategory.NUMPAD,
        [KeyCode.VcNumPad3] = KeyCodeCategory.NUMPAD,
        [KeyCode.VcNumPad4] = KeyCodeCategory.NUMPAD,
        [KeyCode.VcNumPad5] = KeyCodeCategory.NUMPAD,
        [KeyCode.VcNumPad6] = KeyCodeCategory.NUMPAD,
        [KeyCode.VcNumPad7] = KeyCodeCategory.NUMPAD,
        [KeyCode.VcNumPad8] = KeyCodeCategory.NUMPAD,
        [KeyCode.VcNumPad9] = KeyCodeCategory.NUMPAD,
        [KeyCode.VcNumPadEnter] = KeyCodeCategory.NUMPAD,
        [KeyCode.VcNumPadDivide] = KeyCodeCategory.NUMPAD,
        [KeyCode.VcNumPadMultiply] = KeyCodeCategory.NUMPAD,
        [KeyCode.VcNumPadSubtract] = KeyCodeCategory.NUMPAD,
        [KeyCode.VcNumPadAdd] = KeyCodeCategory.NUMPAD,
        [KeyCode.VcNumPadDecimal] = KeyCodeCategory.NUMPAD,
        [KeyCode.VcNumPadClear] = KeyCodeCategory.NUMPAD,
        [KeyCode.VcNumPadEquals] = KeyCodeCategory.NUMPAD,
        [KeyCode.VcNumLock] = KeyCodeCategory.NUMPAD,

        // Navigation
        [KeyCode.VcUp] = KeyCodeCategory.NAVIGATION,
        [KeyCode.VcDown] = KeyCodeCategory.NAVIGATION,
        [KeyCode.VcLeft] = KeyCodeCategory.NAVIGATION,
        [KeyCode.VcRight] = KeyCodeCategory.NAVIGATION,
        [KeyCode.VcHome] = KeyCodeCategory.NAVIGATION,
        [KeyCode.VcEnd] = KeyCodeCategory.NAVIGATION,
        [KeyCode.VcDelete] = KeyCodeCategory.NAVIGATION,
        [KeyCode.VcBackspace] = KeyCodeCategory.NAVIGATION,
        [KeyCode.VcEnter] = KeyCodeCategory.NAVIGATION,
        [KeyCode.VcTab] = KeyCodeCategory.NAVIGATION,
        [KeyCode.VcEscape] = KeyCodeCategory.NAVIGATION,
        [KeyCode.VcInsert] = KeyCodeCategory.NAVIGATION,
        [KeyCode.VcPageUp] = KeyCodeCategory.NAVIGATION,
        [KeyCode.VcPageDown] = KeyCodeCategory.NAVIGATION,
        [KeyCode.VcSpace] = KeyCodeCategory.NAVIGATION,
        [KeyCode.VcPrint] = KeyCodeCategory.NAVIGATION,

        // Function Keys
        [KeyCode.VcF1] = KeyCodeCategory.FUNCTION_KEYS,
        [KeyCode.VcF2] = KeyCodeCategory.FUNCTION_KEYS,
        [KeyCode.VcF3] = KeyCodeCategory.FUNCTION_KEYS,
        [KeyCode.VcF4] = KeyCodeCategory.FUNCTION_KEYS,
        [KeyCode.VcF5] = KeyCodeCategory.FUNCTION_KEYS,
        [KeyCode.VcF6] = KeyCodeCategory.FUNCTION_KEYS,
        [KeyCode.VcF7] = KeyCodeCategory.FUNCTION_KEYS,
        [KeyCode.VcF8] = KeyCodeCategory.FUNCTION_KEYS,
        [KeyCode.VcF9] = KeyCodeCategory.FUNCTION_KEYS,
        [KeyCode.VcF10] = KeyCodeCategory.FUNCTION_KEYS,
        [KeyCode.VcF11] = KeyCodeCategory.FUNCTION_KEYS,
        [KeyCode.VcF12] = KeyCodeCategory.FUNCTION_KEYS,
        [KeyCode.VcF13] = KeyCodeCategory.FUNCTION_KEYS,
        [KeyCode.VcF14] = KeyCodeCategory.FUNCTION_KEYS,
        [KeyCode.VcF15] = KeyCodeCategory.FUNCTION_KEYS,
        [KeyCode.VcF16] = KeyCodeCategory.FUNCTION_KEYS,
        [KeyCode.VcF17] = KeyCodeCategory.FUNCTION_KEYS,
        [KeyCode.VcF18] = KeyCodeCategory.FUNCTION_KEYS,
        [KeyCode.VcF19] = KeyCodeCategory.FUNCTION_KEYS,
        [KeyCode.VcF20] = KeyCodeCategory.FUNCTION_KEYS,
        [KeyCode.VcF21] = KeyCodeCategory.FUNCTION_KEYS,
        [KeyCode.VcF22] = KeyCodeCategory.FUNCTION_KEYS,
        [KeyCode.VcF23] = KeyCodeCategory.FUNCTION_KEYS,
        [KeyCode.VcF24] = KeyCodeCategory.FUNCTION_KEYS,

        // Media Keys
        [KeyCode.VcMediaPlay] = KeyCodeCategory.MEDIA,
        [KeyCode.VcMediaSelect] = KeyCodeCategory.MEDIA,
        [KeyCode.VcMediaNext] = KeyCodeCategory.MEDIA,
        [KeyCode.VcMediaPrevious] = KeyCodeCategory.MEDIA,
        [KeyCode.VcVolumeUp] = KeyCodeCategory.MEDIA,
        [KeyCode.VcVolumeDown] = KeyCodeCategory.MEDIA,
        [KeyCode.VcVolumeMute] = KeyCodeCategory.MEDIA,
        [KeyCode.VcMediaEject] = KeyCodeCategory.MEDIA,
        [KeyCode.VcMediaStop] = KeyCodeCategory.MEDIA,

        // Applications
        [KeyCode.VcBrowserBack] = KeyCodeCategory.APPLICATION,
        [KeyCode.VcBrowserFavorites] = KeyCodeCategory.APPLICATION,
        [KeyCode.VcBrowserForward] = KeyCodeCategory.APPLICATION,
        [KeyCode.VcBrowserHome] = KeyCodeCategory.APPLICATION,
        [KeyCode.VcBrowserRefresh] = KeyCodeCategory.APPLICATION,
        [KeyCode.VcBrowserSearch] = KeyCodeCategory.APPLICATION,
        [KeyCode.VcBrowserStop] = KeyCodeCategory.APPLICATION,
        [KeyCode.VcAppMail] = KeyCodeCategory.APPLICATION,
        [KeyCode.VcApp1] = KeyCodeCategory.APPLICATION,
        [KeyCode.VcApp2] = KeyCodeCategory.APPLICATION,
        [KeyCode.VcApp3] = KeyCodeCategory.APPLICATION,
        [KeyCode.VcApp4] = KeyCodeCategory.APPLICATION,
        [KeyCode.VcAppBrowser] = KeyCodeCategory.APPLICATION,
    };

    public static Dictionary<KeyCode, string[]> LabelsByKeyCode = new();

    /// <summary>
    /// Works from the enum name. For example, ToString gives "VcLeftShift", the [2..] slice drops
    /// the first two characters to leave "LeftShift", and ToUpper, which uses the current culture,
    /// yields "LEFTSHIFT". Nine Replace calls then run in sequence, each on the previous result,
    /// with search and replacement strings taken from wa.ResourceKeys, so their order matters when
    /// one replacement produces text that a later one matches. A value with no enum name formats as
    /// digits, so 12345 becomes "345". A one-character result, such as an unnamed value below 10,
    /// makes the slice throw ArgumentOutOfRangeException.
    /// </summary>
    public static string KeyCodeToLabel(KeyCode d) { return (d).ToString()[2..].ToUpper().Replace(wa.ResourceKeys.SY(), wa.ResourceKeys.Sy()).Replace(wa.ResourceKeys.SZ(), wa.ResourceKeys.Sz()).Replace(wa.ResourceKeys.sA(), wa.ResourceKeys.sa()).Replace(wa.ResourceKeys.sB(), wa.ResourceKeys.sb()).Replace(wa.ResourceKeys.sC(), wa.ResourceKeys.sc()).Replace(wa.ResourceKeys.sD(), wa.ResourceKeys.sd()).Replace(wa.ResourceKeys.sE(), wa.ResourceKeys.se()).Replace(wa.ResourceKeys.sF(), wa.ResourceKeys.sf()).Replace(wa.ResourceKeys.sG(), wa.ResourceKeys.sg()); }

    /// <summary>
    /// Returns a new menu on each call. d receives the KeyCodeInfo of whichever leaf is clicked; if
    /// d is null, clicks do nothing. The method reads MainWindow.Instance.Foreground, so that
    /// instance must exist before the call.
    /// </summary>
    public static ContextMenu BuildContextMenu(Action<KeyCodeInfo> d)
    {
        ContextMenu cm = new();
        // The groups are created first and always in this order, so the top level shows all eight
        // submenus, including any group that ends up with no keys.
        MenuItem
        modifiersMenu = ControlExtensions2.AddMenuItem(cm, wa.ResourceKeys.DV(), null),
        alphaNumericMenu = ControlExtensions2.AddMenuItem(cm, wa.ResourceKeys.sH(), null),
        numPadMenu = ControlExtensions2.AddMenuItem(cm, wa.ResourceKeys.sh(), null),
        navigationMenu = ControlExtensions2.AddMenuItem(cm, wa.ResourceKeys.sI(), null),
        functionKeysMenu = ControlExtensions2.AddMenuItem(cm, wa.ResourceKeys.si(), null),
        mediaMenu = ControlExtensions2.AddMenuItem(cm, wa.ResourceKeys.sJ(), null),
        applicationsMenu = ControlExtensions2.AddMenuItem(cm, wa.ResourceKeys.sj(), null),
        otherMenu = ControlExtensions2.AddMenuItem(cm, wa.ResourceKeys.sK(), null);
        // Runs before any leaf is added, so it colors only the eight group items; each leaf gets
        // the same brush when it is created below.
        foreach (MenuItem i in cm.Items) { i.Foreground = MainWindow.Instance.Foreground; }
        // Within each group, the leaves keep the order in which GetAll yields them.
        foreach (KeyCodeInfo j in KeyCodeInfo.GetAll())
        {
            // The discard arm catches OTHER and any value outside the listed cases, so every entry
            // lands in some submenu.
            MenuItem mi = (j.Category) switch
            {
                KeyCodeCategory.MODIFIERS => ControlExtensions2.AddMenuItem(modifiersMenu, j.Name, null),
                KeyCodeCategory.ALPHANUMERIC => ControlExtensions2.AddMenuItem(alphaNumericMenu, j.Name, null),
                KeyCodeCategory.NUMPAD => ControlExtensions2.AddMenuItem(numPadMenu, j.Name, null),
                KeyCodeCategory.NAVIGATION => ControlExtensions2.AddMenuItem(navigationMenu, j.Name, null),
                KeyCodeCategory.FUNCTION_KEYS => ControlExtensions2.AddMenuItem(functionKeysMenu, j.Name, null),
                KeyCodeCategory.MEDIA => ControlExtensions2.AddMenuItem(mediaMenu, j.Name, null),
                KeyCodeCategory.APPLICATION => ControlExtensions2.AddMenuItem(applicationsMenu, j.Name, null),
                _ => ControlExtensions2.AddMenuItem(otherMenu, j.Name, null),
            };
            mi.Foreground = MainWindow.Instance.Foreground;
            // A C# foreach variable is fresh on each iteration, so each handler reports its own
            // entry and not the last one. Handlers are never removed and live as long as the menu
            // item.
            mi.Click += (o, e) =>
            {
                d?.Invoke(j);
            };
        }
        // The menu is returned without being attached to any control, so the caller decides where
        // and when it is shown.
        return cm;
    }
}
