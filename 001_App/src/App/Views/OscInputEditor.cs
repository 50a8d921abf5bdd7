/*
 * Keeps a Translation's OSC input settings and this editor's controls in step both ways.
 * RefreshFromSettings copies the settings into the controls while UpdatingUI is set, so the change
 * events those assignments raise return at once instead of writing back. Each handler writes one
 * setting and then calls UpdateSynchronizedScript. That method calls InputHandler.a() and shows
 * the exact or range grid that matches the current match type. The parameterless constructor
 * serves the designer and throws anywhere else.
 */
using App.Model;
using Avalonia.Controls;
using Avalonia.Interactivity;
using CyviTra;
using System;
using System.Collections.Generic;
using System.Linq;
using wa;

namespace App.Views;

public partial class OscInputEditor : UserControl
{
    private Translation SyncedScript;
    private bool UpdatingUI = false;
    public OscInputEditor()
    {
        SyncedScript = new Translation();

        InitializeComponent();

        // Outside the designer this constructor always throws, so runtime code must pass a
        // Translation.
        if (!Avalonia.Controls.Design.IsDesignMode)
        {
            throw new InvalidOperationException(wa.ResourceKeys.eu());
        }
    }

    public OscInputEditor(Translation script)
    {
        SyncedScript = script;

        InitializeComponent();
        RefreshFromSettings();
    }

    public void RefreshFromSettings()
    {
        UpdatingUI = true;

        AddressBox.Text = SyncedScript.Settings.InputOscAddress;
        // Takes the first match condition, or EXACT when the list is empty, and finds the combo
        // item by that name.
        MatchTypeBox.SelectedItem = ControlExtensions2.FindComboBoxItem(MatchTypeBox, SyncedScript.Settings.InputOscArgumentConditions.FirstOrDefault(OscValueMatchType.EXACT).ToString(), true);
        ArgumentBox.Text = SyncedScript.Settings.InputOscArguments.FirstOrDefault(wa.ResourceKeys.a()).ToString();
        RangeStartInput.SetValue(OscValueConverter.ToNullableDoubles(SyncedScript.Settings.InputOscArguments).FirstOrDefault());
        // Reads the range end stored under key 0, the same key the range-end handler writes, and
        // shows 0 when that key is missing.
        RangeEndInput.SetValue(SyncedScript.Settings.InputOscArgumentRangeEnds.ContainsKey(0) ? SyncedScript.Settings.InputOscArgumentRangeEnds[0] : 0d);
        SilenceCheckBox.IsChecked = SyncedScript.Settings.SilenceOsc;

        UpdateOSCValueMatchTab();

        UpdatingUI = false;
    }

    private void OnInputOscValueMatchTypeChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (UpdatingUI) { return; }

        // Parses the item's Tag without regard to case, and the choice replaces the whole
        // condition list with a single entry.
        OscValueMatchType selectedmatchtype = (OscValueMatchType)Enum.Parse(typeof(OscValueMatchType), ((ComboBoxItem)MatchTypeBox.SelectedItem).Tag?.ToString(), true);
        SyncedScript.Settings.InputOscArgumentConditions = new List<OscValueMatchType>() { selectedmatchtype };
        // The handler gets the same list instance as the settings, not a copy.
        SyncedScript.InputHandler.GO.nX.ActiveOscMatchTypes = SyncedScript.Settings.InputOscArgumentConditions;

        UpdateSynchronizedScript();
    }

    private void OnInputOscAddressChanged(object? sender, TextChangedEventArgs e)
    {
        if (UpdatingUI) { return; }

        SyncedScript.Settings.InputOscAddress = AddressBox.Text;

        UpdateSynchronizedScript();
    }

    private void OnInputOscValueChanged(object? sender, TextChangedEventArgs e)
    {
        if (UpdatingUI) { return; }

        string textBoxString = ArgumentBox.Text;
        int caretIndex = ArgumentBox.CaretIndex;
        object newInput = textBoxString; //A string by default
        // Text ending in that suffix stays a string. Otherwise a number is tried before a boolean,
        // so "1" becomes a double, "true" a bool and "abc" stays a string.
        if (!textBoxString.EndsWith(wa.ResourceKeys.eV()))
        {
            if (double.TryParse(textBoxString, out double result))
            {
                newInput = result; //If the user finished entering a double, cast to double
            }
            else if (bool.TryParse(textBoxString, out bool booleanResult))
            {
                newInput = booleanResult; //If the user finished entering a bool, cast to bool
            }
        }

        SyncedScript.Settings.InputOscArguments = new List<object>() { newInput };
        UpdateSynchronizedScript();
        // Refreshes the controls from the stored value, then puts back the typed text and caret so
        // partly typed numbers such as "1." are kept.
        RefreshFromSettings();
        UpdatingUI = true;
        ArgumentBox.Text = textBoxString;
        ArgumentBox.CaretIndex = caretIndex;
        UpdatingUI = false;
    }

    private void OnInputOscEqualsToValueChanged(object? sender, RoutedEventArgs e)
    {
        if (UpdatingUI) { return; }

        // An empty range start becomes 0, and this single number replaces any string or bool
        // argument typed earlier.
        SyncedScript.Settings.InputOscArguments = new List<object>() { RangeStartInput.GetValue().GetValueOrDefault() };
        UpdateSynchronizedScript();
        RefreshFromSettings();
    }

    private void OnInputOscGreaterThanValueChanged(object? sender, RoutedEventArgs e)
    {
        if (UpdatingUI) { return; }

        // The indexer adds key 0 when it is missing and overwrites it otherwise.
        SyncedScript.Settings.InputOscArgumentRangeEnds[0] = RangeEndInput.GetValue().GetValueOrDefault();
        UpdateSynchronizedScript();
    }

    private void OnSilenceOscToggled(object? sender, RoutedEventArgs e)
    {
        if (UpdatingUI) { return; }

        SyncedScript.Settings.SilenceOsc = SilenceCheckBox.IsChecked.GetValueOrDefault();
        UpdateSynchronizedScript();
    }

    private void UpdateSynchronizedScript()
    {
        SyncedScriptUpdateEifNotUpdating();
        UpdateOSCValueMatchTab();
    }

    private void SyncedScriptUpdateEifNotUpdating()
    {
        // Returns early while RefreshFromSettings is filling the controls.
        if (UpdatingUI) { return; }

        SyncedScript.InputHandler.a();
    }

    private void UpdateOSCValueMatchTab()
    {
        // A null condition list gives null and hides both grids, while an empty list counts as
        // EXACT.
        OscValueMatchType? activescriptmatch = SyncedScript.Settings.InputOscArgumentConditions?.FirstOrDefault(OscValueMatchType.EXACT);

        ExactArgumentGrid.IsVisible = (activescriptmatch == OscValueMatchType.EXACT);
        RangeArgumentGrid.IsVisible = (activescriptmatch == OscValueMatchType.RANGE);
    }
}
