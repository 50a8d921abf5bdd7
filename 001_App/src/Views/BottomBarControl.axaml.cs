/*
 * Edits a Translation's script, sub-script and script parameters, writing each change into
 * data.Settings. UpdateEditors copies the stored settings into the editors under ignoreChanged.
 * Apply and the sub-script handler go the other way and end in RefreshPanels, which rebuilds the
 * parameter controls and then asks data.InputHandler to refresh. A script picked in the hub only
 * reaches the settings once Apply is clicked.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using App.Model;
using App.Views;
using App.Views2;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using CyviTra.Scripting.ScriptParameters;
using CyviTra.Servers.Common.ScriptHub;
using wa;

namespace Views;

public partial class ScriptParametersView : UserControl
{
    private Translation data;
    /// <summary>
    /// While this is set, RefreshHighlightables returns early, so updates made by code do not
    /// trigger the InputHandler refresh.
    /// </summary>
    private bool ignoreChanged = false;

    /// <summary>
    /// Designer-only: outside design mode this throws, so real use needs the Translation overload.
    /// </summary>
    public ScriptParametersView()
    {
        data = new Translation();
        InitializeComponent();
        if (!Design.IsDesignMode)
        {
            throw new InvalidOperationException(ResourceKeys.eu());
        }
    }

    public ScriptParametersView(Translation data)
    {
        this.data = data;
        InitializeComponent();
        UpdateEditors();
    }

    public void UpdateEditors()
    {
        ignoreChanged = true;
        scriptEditor.SelectedScriptPath = data.Settings.Script;
        subscriptEditor.SetText(data.Settings.Script);
        subscriptEditor.SetQuery(data.Settings.Subscript);
        ignoreChanged = false;
    }

    /// <summary>
    /// Calls to this method vanish unless PRO is defined. Each shown parameter starts from its
    /// saved value for ParameterID, or null when none is saved, and its control writes edits back
    /// under that ID.
    /// </summary>
    [Conditional("PRO")]
    private void RefreshParameters()
    {
        ignoreChanged = true;
        parametersPanel.Children.Clear();
        IEnumerable<ScriptParameter> parameters = MainWindow.Current2.ScriptParameterService.Runner.GetParameters(data.Settings.Script, ScriptParameterCondition.Translation);
        foreach (ScriptParameter parameter in parameters.Where(QualifiesForGUI).ToList())
        {
            string? presetValue = data.Settings.ScriptParameters.ContainsKey(parameter.ParameterID)
                ? data.Settings.ScriptParameters[parameter.ParameterID]
                : null;
            Control control = parameter.BuildControl(presetValue, value => data.Settings.ScriptParameters[parameter.ParameterID] = value, HorizontalAlignment.Right);
            parametersPanel.Children.Add(control);
        }
        ignoreChanged = false;
    }
    
    public void OnApplyClicked(object? sender, RoutedEventArgs e)
    {
        data.Settings.Script = scriptEditor.SelectedScriptPath;
        subscriptEditor.SetText(scriptEditor.SelectedScriptPath);
        RefreshPanels();
    }

    public void OnBrowseClicked(object? sender, RoutedEventArgs e)
    {
        ScriptHubView hubWindow = new(OnScriptLoaded);
        ScriptHubScriptData? hubData = ScriptHub2.FindScriptByPath(data.Settings.Script);
        bool hasHubData = hubData != null;
        bool hasScript = data.Settings.Script != null;
        // Runs once the hub window has loaded. With no script set, nothing is preselected.
        // Otherwise a hub script opens the ScriptHub tab and anything else opens the MyScripts tab
        // with the file resolved under ScriptsDirectoryPath, and the options are applied 10 ms
        // later.
        hubWindow.HostWindow.Loaded += (_, _) =>
        {
            if (hasScript)
            {
                hubWindow.SelectTab(hasHubData ? ScriptHubView.HubTab.Browse : ScriptHubView.HubTab.Local);
                ControlExtensions2.RunAfterDelay(10, () => hubWindow.ApplyOptions(hasHubData
                    ? new ScriptSource(hubData!)
                    : new ScriptSource(Path.Combine(MainWindow.ScriptsDirectoryPath, data.Settings.Script!))));
            }
        };
        hubWindow.Show();
    }

    private void OnScriptLoaded(ScriptSource source)
    {
        ScriptHubView.CloseInstance();
        scriptEditor.SelectedScriptPath = source.GetScriptContent();
    }

    public void OnSubscriptChanged(object? sender, RoutedEventArgs e)
    {
        data.Settings.Subscript = subscriptEditor.GetQuery();
        RefreshPanels();
    }

    private void RefreshPanels()
    {
        RefreshParameters();
        RefreshHighlightables();
    }

    private void RefreshHighlightables()
    {
        if (ignoreChanged)
        {
            return;
        }
        data.InputHandler.a();
    }
    
    #region Misc

    /// <summary>
    /// A blank or whitespace subscriptName matches every sub-script; for example, a parameter named
    /// for sub-script "B" shows only while Subscript is "B".
    /// </summary>
    private bool QualifiesForGUI(ScriptParameter param)
    {
        return string.IsNullOrWhiteSpace(param.subscriptName) || param.subscriptName == data.Settings.Subscript;
    }

    #endregion
}
