/*
 * Edits one translation rule in a single card. The constructor loads the rule's Profile and
 * Settings into child panels. The input and execution panels then report recorded triggers through
 * handlers that write into the shared Settings object and call RefreshPreview. RebuildPreview puts
 * a fresh TranslationEditor in the advanced panel, and the isLoading flag keeps that editor from
 * being refreshed while controls are being filled from the model. Label, colour and description
 * edits go through a ColorPickerDialog whose handlers write straight to Settings, and most user
 * actions call BindingHelper.AdvanceStep so tutorial progress moves on.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Media;
using CyviTra;
using CyviTra.UI.Generic;
using Rectangle = Avalonia.Controls.Shapes.Rectangle;
using Point = Avalonia.Point;
using Rect = Avalonia.Rect;
using Avalonia.Media.Transformation;
using App.Model;
using App.Views2;
using Views;

namespace App.Views;

public partial class TranslationEditorControl : UserControl
{
    public Translation Profile;
    /// <summary>
    /// Holds the same object as Profile.Settings, so writes here change the rule itself;
    /// reassigning Profile without updating this would split them.
    /// </summary>
    public TranslationSettings Settings;
    /// <summary>
    /// Set by RebuildPreview; RefreshPreview dereferences it without a null check, so
    /// RebuildPreview must run first, as the main constructor does.
    /// </summary>
    private TranslationEditor? configPanel;
    /// <summary>
    /// True only inside RebuildPreview and LoadSettingsIntoControls; RefreshPreview reads it to
    /// skip refreshing the editors during those steps.
    /// </summary>
    private bool isLoading = false;

    public bool IsAdvancedOpen = false;

    public TranslationEditorControl()
    {
        // This parameterless constructor is for the designer, so it throws when the app is really
        // running.
        if (!Design.IsDesignMode)
            throw new InvalidOperationException(ResourceKeys.DesignTimeOnlyMessage());

        Profile = new Translation();
        Settings = Profile.Settings;
        InitializeComponent();

        BindingHelper.Tutorial(Profile);
    }
    
    public TranslationEditorControl(Translation ct)
    {
        Profile = ct;
        Settings = Profile.Settings;
        InitializeComponent();
        // The card's recorders only record; matching is the rule's own job (Translation), so they
        // must not claim the messages they would detect.
        InputPanel.SetDetectTriggers(false);
        ExecutionPanel.SetDetectTriggers(false);

        BindingHelper.Tutorial(Profile);
        // The editor is built before the controls are loaded, so configPanel exists when any later
        // handler calls RefreshPreview.
        RebuildPreview();
        LoadSettingsIntoControls();
        // Passing false never calls RefreshPreview; it only hides the panel and sets the closed
        // icon.
        SetAdvancedVisible(false);
        SetControlsVisible(false);
        
        DragDrop.SetAllowDrop(this, true);
        AddHandler(DragDrop.DropEvent, DragFrom, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        AddHandler(DragDrop.DragEnterEvent, DragEnter, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        AddHandler(DragDrop.DragLeaveEvent, DragLeave, RoutingStrategies.Direct | RoutingStrategies.Bubble);
    }

    public void RebuildPreview()
    {
        isLoading = true;
        // A new editor replaces the old one each time, so the panel ends up with exactly one
        // child.
        configPanel = new TranslationEditor(Profile);
        
        AdvancedPanel.Children.Clear();
        AdvancedPanel.Children.Add(configPanel);
        UpdateIndicatorTooltip();
        
        isLoading = false;
    }
    public void LoadSettingsIntoControls()
    {
        isLoading = true;
        // The badge's hidden flag follows IsActive directly, so an active rule hides the badge.
        StatusBadge.SetIsHidden(Settings.IsActive);
        ActiveCheckBox.IsChecked = Settings.IsActive;
        StatusBadge.SetTitle(Settings.Name);
        UpdateIndicatorTooltip();
        ApplyColor();
        InputPanel.LoadTranslation(Profile);
        // Only KEY, MIDI and OSC map to an input type; any other execution type leaves the
        // execution panel with null.
        ExecutionPanel.Settings.InputType = Profile.Settings.ExecutionType switch
        {
            TranslationExecutionType.KEY => TranslationInputType.KEY,
            TranslationExecutionType.MIDI => TranslationInputType.MIDI,
            TranslationExecutionType.OSC => TranslationInputType.OSC,
            _ => null
        };
        ExecutionPanel.SetOverrideText(Profile.GetDescription());
        isLoading = false;
    }

    /// <summary>
    /// The names the editors and other views call the card by. a() (also Reload, SaveSettings and
    /// PreviewEffect) follows a settings edit made in an editor: it reloads the panels the rule
    /// matches with, and leaves the editors as they are, so a box being typed in keeps its text.
    /// GO is the input panel; IsActive tells whether the advanced editor is open.
    /// </summary>
    public InputRecorderControl GO => InputPanel;
    public bool IsActive => IsAdvancedOpen;

    public void a()
    {
        LoadSettingsIntoControls();
        BindingHelper.AdvanceStep();
    }

    public void Reload() => a();
    public void SaveSettings() => a();
    public void PreviewEffect() => a();
    public void SetHighlighted(bool turnOn) => SetBorderHighlight(turnOn);
    public void ToggleBlockHiddenCheck() => ActiveToggle(null, null);
    public void UpdateBlockColors() => LoadSettingsIntoControls();

    public void UpdateIndicatorTooltip()
    {
        // For a rule named Kick with description Snare, the text is Kick, a blank line, Snare, a
        // blank line, then the hint. A blank description puts the empty-description text after the
        // name instead, and only the description branch adds the two newlines before the hint.
        ControlExtensions2.SetTooltipText(StatusBadge,
            Settings.Name + Environment.NewLine + Environment.NewLine +
            (string.IsNullOrWhiteSpace(Settings.Description) ? ResourceKeys.EmptyDescriptionText() : 
                Settings.Description + Environment.NewLine + Environment.NewLine) +
            ControlExtensions2.FindThemeResourceString(ResourceKeys.LabelTooltipHintKey()));
    }

    public void RefreshPreview()
    {
        if (!isLoading)
            configPanel!.RefreshEditors();

        // The tutorial step advances even while loading, because only the editor refresh is
        // guarded.
        BindingHelper.AdvanceStep();
    }

    public void ApplyColor(Color? clr = null)
    {
        // A null argument falls back to the rule's stored colour. If that is also null, the
        // default swatch brush is used and the badge colour is cleared.
        clr ??= Profile.GetColor();

        if (clr != null)
        {
            SolidColorBrush brush = new SolidColorBrush(clr.Value);
            ColorSwatch.Fill = brush;
            StatusBadge.SetSelectedColor(brush.Color);
        }
        else
        {
            ColorSwatch.Fill = ControlExtensions2.GetBrushResource(ResourceKeys.DefaultSwatchBrushKey());
            StatusBadge.SetSelectedColor(null);
        }
    }

    public void OnEditLabelClicked(object? sender, RoutedEventArgs e)
    {
        ShowLabelEditor();
        // The flag is set before AdvanceStep, so the tutorial sees the label settings as opened
        // when it moves on.
        Profile.Settings.OpenedLabelSettings = true;
        BindingHelper.AdvanceStep();
    }

    public void ShowLabelEditor()
    {
        var editor = new ColorPickerDialog(ResourceKeys.LabelEditorTitle());
        var hackyColor = Profile.GetColor();
        if (hackyColor != null)
            editor.SetColor(hackyColor.Value);
        editor.HexInput.Text = Settings.Name;
        editor.DescriptionInput.Text = Settings.Description;
        editor.AddColorChangedHandler((o, args) =>
        {
            // The stored channels come from the dialog's colour, and the swatch is then updated
            // with that same colour.
            Color color = (o as ColorPickerDialog)!.GetColor();
            Settings.ColorR = color.R;
            Settings.ColorG = color.G;
            Settings.ColorB = color.B;
            ApplyColor(color);
        });
        editor.AddColorSelectedHandler((o, args) =>
        {
            // All three channels go to -1, and ApplyColor(null) then redraws from
            // Profile.GetColor() for the stored values.
            Settings.ColorR = -1;
            Settings.ColorG = -1;
            Settings.ColorB = -1;
            ApplyColor(null);
        });
        editor.HexInput.TextChanged += (o, args) =>
        {
            // Each keystroke writes the name at once, so the badge title and tooltip follow the
            // typing.
            Settings.Name = editor.HexInput.Text;
            StatusBadge.SetTitle(editor.HexInput.Text);
            UpdateIndicatorTooltip();
        };
        editor.DescriptionInput.TextChanged += (o, args) =>
        {
            Settings.Description = editor.DescriptionInput.Text;
            UpdateIndicatorTooltip();
        };
        editor.ShowCentered();
    }

    private void TriggerInput(object? sender, RoutedEventArgs e)
    {
        var inType = InputPanel.GetInputType();
        var midi = InputPanel.GetMidiTrigger();
        var osc = InputPanel.GetOscTrigger();
        // Each part is written only when the panel returns a value, so earlier MIDI or OSC
        // settings stay when nothing new was recorded.
        if (inType != null)
            Settings.InputType = inType.Value;
        if (midi != null)
        {
            Settings.MIDIType = EventTypeConverter.ToTranslationEventType(midi.Event.EventType, TranslationMidiEventType.NOTE);
            Settings.MIDINumber = midi.Data1;
            Settings.MIDIValue = midi.Data2;
            Settings.Device = InputPanel.GetMidiDeviceName();
        }

        if (osc != null)
        {
            Settings.InputOscAddress = osc.Prefix;
            // ToList copies the arguments, so the stored list is a separate list from the panel's
            // trigger object.
            Settings.InputOscArguments = osc.Items.ToList();
            Settings.InputOscPort = osc.Index;
            Settings.InputOscArgumentConditions = InputPanel.Settings.ActiveOscMatchTypes;
            Settings.InputOscArgumentRangeEnds = InputPanel.Settings.OscArgumentRangeEnds;
        }
        // Keys are overwritten every time, even when empty.
        Settings.InputKeys = InputPanel.GetInputKeys();
        
        RefreshPreview();
    }
    
    private void ResultInput(object? sender, RoutedEventArgs e)
    {
        PanelManager.UpdateActiveFlag();
        BindingHelper.AdvanceStep();

        if (InputPanel.GetIsRecording())
            MidiHelper.ShowTroubleshooter(ShouldShowTroubleshooter);
    }

    private bool ShouldShowTroubleshooter() => InputPanel.GetIsRecording() && !Profile.HasInput();

    private void ExecutionInput(object? sender, RoutedEventArgs e)
    {
        var midi = ExecutionPanel.GetMidiTrigger();
        var osc = ExecutionPanel.GetOscTrigger();
        // The MIDI and OSC branches also need a recorded trigger, but KEY does not. When no branch
        // matches, Settings stays unchanged and only the preview refreshes.
        if (ExecutionPanel.GetInputType() == CyviTra.TranslationInputType.MIDI && midi != null)
        {
            Settings.ExecutionMIDIType = EventTypeConverter.ToTranslationEventType(midi.Event.EventType, TranslationMidiEventType.NOTE);
            Settings.ExecutionMIDINumber = midi.Data1;
            Settings.ExecutionMIDIValue = midi.Data2;
            Settings.ExecutionType = TranslationExecutionType.MIDI;
        }
        else if (ExecutionPanel.GetInputType() == CyviTra.TranslationInputType.KEY)
        {
            Settings.ExecutionType = TranslationExecutionType.KEY;
            Settings.Keys = ExecutionPanel.GetInputKeys();
        }
        else if (ExecutionPanel.GetInputType() == CyviTra.TranslationInputType.OSC && osc != null)
        {
            Settings.ExecutionType = TranslationExecutionType.OSC;
            Settings.OutputOscAddress = osc.Prefix;
            Settings.OutputOscArguments = osc.Items;
        }
        
        RefreshPreview();
    }
    
    private void ResultOutput(object? sender, RoutedEventArgs e)
    {
        PanelManager.UpdateActiveFlag();
        BindingHelper.AdvanceStep();
    }

    public void SetBorderHighlight(bool turnOn)
    {
        if (turnOn)
        {
            BorderFrame.BorderBrush = ControlExtensions2.GetBrushResource(ResourceKeys.HighlightBorderBrushKey());
        }
        else
        {
            // All four channels are zero, so the border is fully transparent rather than removed.
            BorderFrame.BorderBrush = new SolidColorBrush(new Color(0, 0, 0, 0));
        }
    }
    
    public void SetControlsVisible(bool show)
    {
        ColorSwatch.IsVisible = show;
        DetailsButton.IsVisible = show;
        AdvancedToggle.IsVisible = show;
        ActiveCheckBox.IsVisible = show;
    }

    private void Context(object? sender, PointerPressedEventArgs e)
    {
        // A drag starts only for a left press that began on the colour swatch; presses on other
        // children do nothing here.
        if (e.GetCurrentPoint(sender as Control).Properties.IsLeftButtonPressed && e.Source == ColorSwatch)
        {
            DataTransfer tr = new DataTransfer();
            tr.Add(DataTransferItem.CreateText(ResourceKeys.DragDataText()));
            // The payload is only text, so the dragged rule is placed in DragContext before the
            // drag starts for the drop side to read.
            DragContext.DraggedTranslation = Profile;
            DragDrop.DoDragDropAsync(e, tr, DragDropEffects.Link);
        }
    }


    private void DragFrom(object? sender, DragEventArgs e) {}
    private void DragEnter(object? sender, DragEventArgs e) {}
    private void DragLeave(object? sender, DragEventArgs e) {}
    
    private void HighlightOn(object? sender, PointerEventArgs e)
    {
        SetControlsVisible(true);
        // Marking the event handled stops it from reaching the parent control.
        e.Handled = true;
    }

    private void HighlightOff(object? sender, PointerEventArgs e)
    {
        SetControlsVisible(false);
        e.Handled = true;
    }

    private void ContextDelete(object? sender, RoutedEventArgs e)
    {
        MessageBoxWindow.Create(ResourceKeys.DeleteConfirmTitle(), 
            ResourceKeys.DeleteConfirmMessage(),
            [MessageBoxResult.Yes, MessageBoxResult.No],
            ContextDeleteCallback);
    }
    private void ContextDeleteCallback(MessageBoxResult r)
    {
        // Only Yes unregisters the rule; No or any other result leaves it in place.
        if (r == MessageBoxResult.Yes)
            Profile.Unregister();
    }

    private void ToggleAdvanced(object? sender, RoutedEventArgs e)
    {
        SetAdvancedVisible(!IsAdvancedOpen);
        e.Handled = true;
        // The flag is set whether the panel opened or closed, and before AdvanceStep runs.
        Profile.Settings.OpenedAdvancedSettings = true;
        BindingHelper.AdvanceStep();
    }


    public void SetAdvancedVisible(bool adv)
    {
        IsAdvancedOpen = adv;
        if (IsAdvancedOpen)
        {
            // The editors are refreshed before the panel becomes visible, so it shows current
            // settings when it opens.
            RefreshPreview();
            this.BringIntoView();
            AdvancedPanel.IsVisible = true;
            AdvancedToggle.OpacityMask = ControlExtensions2.LoadImageBrush(ResourceKeys.AdvancedOpenIconPath());
        }
        else
        {
            AdvancedPanel.IsVisible = false;
            AdvancedToggle.OpacityMask = ControlExtensions2.LoadImageBrush(ResourceKeys.AdvancedClosedIconPath());
        }
    }
    
    private void ActiveToggle(object? sender, RoutedEventArgs e)
    {
        // The model flips first, then the checkbox and badge are synced to it; no preview refresh
        // follows.
        Settings.IsActive = !Settings.IsActive;
        ActiveCheckBox.IsChecked = Settings.IsActive;
        StatusBadge.SetIsHidden(Settings.IsActive);
    }
}
