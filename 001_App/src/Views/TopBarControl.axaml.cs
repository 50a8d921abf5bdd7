/*
 * Edits a Translation's scroll delta through a numeric input. UpdateEditor loads the stored value
 * under ignoreChanged, and TranspositionChanged writes the input back to data.Settings.ScrollDelta
 * and asks data.InputHandler to refresh.
 */
using System;
using App.Model;
using Avalonia.Controls;
using Avalonia.Interactivity;
using wa;

namespace Views;

public partial class ScrollDeltaView : UserControl
{
    private Translation data;
    private bool ignoreChanged = false;

    public ScrollDeltaView()
    {
        data = new Translation();
        InitializeComponent();
        if (!Design.IsDesignMode)
        {
            throw new InvalidOperationException(ResourceKeys.eu());
        }
    }

    public ScrollDeltaView(Translation data)
    {
        this.data = data;
        InitializeComponent();
        UpdateEditor();
    }

    public void UpdateEditor()
    {
        ignoreChanged = true;
        // The stored delta is cast to int for the input; ignoreChanged is held across this load so
        // that a change event it raises does not refresh the InputHandler.
        scrollDeltaInput.SetValue((int) data.Settings.ScrollDelta);
        OnSettingsChanged();
        ignoreChanged = false;
    }

    private void TranspositionChanged(object? sender, RoutedEventArgs e)
    {
        data.Settings.ScrollDelta = (int)scrollDeltaInput.GetValue()!.Value;
        RefreshPanels();
    }

    #region Misc

    private void RefreshPanels()
    {
        RefreshHighlightables();
        OnSettingsChanged();
    }
    
    private void RefreshHighlightables()
    {
        if (ignoreChanged)
        {
            return;
        }
        data.InputHandler.a();
    }

    /// <summary>
    /// Empty hook, called after each load and after each user change.
    /// </summary>
    public void OnSettingsChanged()
    {
    }
    #endregion
}
