/*
 * Keeps one OSC output rule's address and argument list in step with two text boxes.
 * RefreshFromModel copies the stored settings into the boxes, and each box's change handler writes
 * the edited value back into the shared settings and saves at once. The isUpdatingFromCode flag is
 * set while code fills the boxes, so the change events that filling raises neither write back nor
 * save.
 */
using Avalonia.Controls;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Platform.Storage;
using Avalonia.Markup.Xaml;

namespace Views;

public partial class OscOutputView : UserControl
{
    private App.Model.Translation catcher;
    private bool isUpdatingFromCode = false;
    public OscOutputView()
    {
        catcher = new App.Model.Translation();
        InitializeComponent();
        if (!Avalonia.Controls.Design.IsDesignMode) {
            // With no model to edit, this constructor only serves the designer; at run time it
            // throws.
            throw new InvalidOperationException(wa.ResourceKeys.eu());
        }
    }

    public OscOutputView(App.Model.Translation parent)
    {
        catcher = parent;
        InitializeComponent();
        RefreshFromModel();
    }

    public void RefreshFromModel()
    {
        isUpdatingFromCode = true;
        
        // Update UI with current settings
        addressBox.Text = catcher.Settings.OutputOscAddress;
        argumentsBox.Text = string.Join(wa.ResourceKeys.BH(), catcher.Settings.OutputOscArguments);
        
        OnSettingsLoaded();
        isUpdatingFromCode = false;
    }

    private void OnOscAddressTextChanged(object sender, Avalonia.Controls.TextChangedEventArgs e)
    {
        if (isUpdatingFromCode) return;
        
        catcher.Settings.OutputOscAddress = addressBox.Text;
        UpdateOVRAndSave();
    }

    private void OnOscArgumentsTextChanged(object sender, Avalonia.Controls.TextChangedEventArgs e)
    {
        if (isUpdatingFromCode) return;
        
        // Parse the separated values and convert to appropriate types
        var args = argumentsBox.Text.Split(wa.ResourceKeys.BH(), StringSplitOptions.None).ToList();
        var parsedArgs = new List<object>();
        
        // Each piece gets the first type that parses, so "3" becomes int 3, "2.5" becomes double
        // 2.5, "true" becomes bool true, and anything else stays text.
        foreach (var arg in args)
        {
            // Try to parse as int first, then double, then float, then bool, otherwise string
            if (int.TryParse(arg, out int intVal))
                parsedArgs.Add(intVal);
            else if (double.TryParse(arg, out double doubleVal))
                parsedArgs.Add(doubleVal);
            else if (float.TryParse(arg, out float floatVal))
                parsedArgs.Add(floatVal);
            else if (bool.TryParse(arg, out bool boolVal))
                parsedArgs.Add(boolVal);
            else
                parsedArgs.Add(arg);
        }
        
        // The whole list is replaced on every keystroke rather than merged with the old one.
        catcher.Settings.OutputOscArguments = parsedArgs;
        UpdateOVRAndSave();
    }

    private void UpdateOVRAndSave()
    {
        SaveSettings();
        OnSettingsLoaded();
    }

    private void SaveSettings()
    {
        // This repeats the handlers' guard, so nothing is saved while a refresh is filling the
        // boxes.
        if (isUpdatingFromCode) return;
        catcher.InputHandler.SaveSettings();
    }

    public void OnSettingsLoaded()
    {
    }
}
