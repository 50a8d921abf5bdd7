/*
 * One row in the suggestion popup, carrying the text to insert and its SignificantType.
 * SetHighlighted swaps the background between a themed brush resource and transparent. CreateTip
 * returns null, so no tip is shown.
 */
using App.Model;
using App.Views;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using CyviTra.Scripting.Highlighting;
using wa;

namespace Views;

public partial class SuggestionItem : UserControl
{
    public readonly string insertText;
    public readonly SignificantType kind;
    public readonly ScriptEditorControl metadata;
    public readonly bool isSelectable;
    private LineStateMap? lineStates;
    
    public SuggestionItem(string insertText, SignificantType kind, ScriptEditorControl metadata, bool isSelectable)
    {
    }

    public SuggestionItem()
    {
    }

    public void SetHighlighted(bool select)
    {
        if (select)
        {
            Background = (IBrush)ControlExtensions2.GetBrushResource(ResourceKeys.aP());
        }
        else
        {
            Background = Brushes.Transparent;
        }
    }
    
    public HoverPopupView? CreateTip(Point point)
    { // This function is not available in the Free version.
        return null;
    }
    
    #region Helpers

    /// <summary>
    /// For example, kind EventError with "tick" maps to Event and gives "$tick"; a local variable
    /// gets "@", a global gets "#", and commands get no prefix.
    /// </summary>
    private string InsertLabelText()
    {
        switch (ConvertLabelType(kind))
        {
            case SignificantType.Event:
                return "$" + insertText;
            case SignificantType.LocalVariable:
                return "@" + insertText;
            case SignificantType.GlobalVariable:
                return "#" + insertText;
            default:
                return insertText;
        }
    }

    /// <summary>
    /// Maps error kinds to their base kind so both share one label prefix; all other kinds pass
    /// through unchanged.
    /// </summary>
    private static SignificantType ConvertLabelType(SignificantType type)
    {
        switch (type)
        {
            case SignificantType.CommandError:
                return SignificantType.Command;
            case SignificantType.EventError:
                return SignificantType.Event;
            default: 
                return type;
        }
    }
    #endregion
}
