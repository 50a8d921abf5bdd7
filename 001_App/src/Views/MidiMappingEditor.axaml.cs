/*
 * Keeps the trigger settings of one Translation and the panel's controls in step, in both
 * directions. RefreshFromMapping copies every setting into the controls while IsLoading is true,
 * so the change handlers this fires return early and write nothing back. Each handler writes its
 * control's value into Settings and then calls OnMappingChanged, which notifies the translation's
 * input handler and re-runs UpdateVisibility. Several inputs on different panels write the same
 * setting, so the panel shown for the current MIDI type decides which input the user edits. In the
 * numeric settings, -1 means "not set" and shows as an empty input.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using App.Model;
using App.Views;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using CyviTra;
using wa;

namespace Views;

/// <summary>
/// Settings View for a specific MIDI Event Trigger
/// </summary>
public partial class MidiMappingEditor : UserControl
{
	#region Constructors

	/// <summary>
	/// Builds the control around an empty Translation so the designer can render it; outside design
	/// mode it still runs InitializeComponent and then throws, so runtime code must use the
	/// constructor that takes a Translation.
	/// </summary>
	public MidiMappingEditor()
	{
		CurrentTranslation = new Translation();
		InitializeComponent();
		if (Avalonia.Controls.Design.IsDesignMode == false)
		{
			throw new InvalidOperationException("This constructor is only for use by the designer");
		}
	}

	/// <summary>
	/// Holds the given translation itself rather than a copy, so every handler writes straight into
	/// its Settings; RefreshFromMapping needs the named controls, so it must run after
	/// InitializeComponent.
	/// </summary>
	public MidiMappingEditor(Translation translation)
	{
		CurrentTranslation = translation;
		InitializeComponent();
		RefreshFromMapping();
	}

	#endregion

	#region Functions

	/// <summary>
	/// Can be called again after Settings change elsewhere; IsLoading stays true for the whole
	/// copy, so no handler writes half-loaded state back or notifies the input handler.
	/// </summary>
	public void RefreshFromMapping()
	{
		IsLoading = true;
		MidiTypeComboBox.SelectedItem = ControlExtensions2.FindComboBoxItem(MidiTypeComboBox, CurrentTranslation.Settings.MIDIType.ToString(), true);
		// A MIDINumber of -1 shows the resource text instead of a note name; any other number is
		// turned into a note name by MidiHelper.ToNoteName.
		MidiNumberTextBox.Text =
			CurrentTranslation.Settings.MIDINumber == -1 ? ResourceKeys.a() : MidiHelper.ToNoteName(CurrentTranslation.Settings.MIDINumber);
		ExactVelocityCheckBox.IsChecked = CurrentTranslation.Settings.ExactVelocityMatch;

		// Each -1 becomes null, which leaves the input empty; the same MIDIValue and MIDINumber
		// also fill the note and pitch bend inputs, because only one panel is visible at a time.
		MidiValueInput.SetValue(CurrentTranslation.Settings.MIDIValue != -1 ? CurrentTranslation.Settings.MIDIValue : null);
		MidiValueRangeEndInput.SetValue(
			CurrentTranslation.Settings.MIDIValueRangeEnd != -1 ? CurrentTranslation.Settings.MIDIValueRangeEnd : null);
		MidiNumberInput.SetValue(CurrentTranslation.Settings.MIDINumber != -1 ? CurrentTranslation.Settings.MIDINumber : null);

		NoteValueInput.SetValue(CurrentTranslation.Settings.MIDIValue != -1 ? CurrentTranslation.Settings.MIDIValue : null);
		MidiValueTwoInput.SetValue(CurrentTranslation.Settings.MIDIValue != -1 ? CurrentTranslation.Settings.MIDIValue : null);
		MidiValueRangeEndTwoInput.SetValue(CurrentTranslation.Settings.MIDIValueRangeEnd != -1 ? CurrentTranslation.Settings.MIDIValueRangeEnd : null);

		CcMatchTypeComboBox.SelectedItem = ControlExtensions2.FindComboBoxItem(CcMatchTypeComboBox, CurrentTranslation.Settings.CCMatchType.ToString(), true);
		NoteNumberInput.SetValue(CurrentTranslation.Settings.MIDINumber != -1 ? CurrentTranslation.Settings.MIDINumber : null);

		PitchBendMatchTypeComboBox.SelectedItem = ControlExtensions2.FindComboBoxItem(PitchBendMatchTypeComboBox, CurrentTranslation.Settings.PitchBendMatchType.ToString(), true);
		NoteNumberTwoInput.SetValue(CurrentTranslation.Settings.MIDINumber != -1 ? CurrentTranslation.Settings.MIDINumber : null);

		SilenceMidiCheckBox.IsChecked = CurrentTranslation.Settings.SilenceMIDI;
		// When exact device matching is off, the selector shows its own Label, which
		// DeviceSelectorBox_SelectionChanged later treats as "any device" through MatchesLabel.
		DeviceSelectorBox.SelectedDevice = CurrentTranslation.Settings.ExactDeviceMatch ? CurrentTranslation.Settings.Device : DeviceSelectorBox.Label;
		ChannelSelectorBox.SetSelectedChannel(CurrentTranslation.Settings.MIDIChannel);

		UpdateVisibility();

		IsLoading = false;
	}

	private void MidiTypeComboBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
	{
		if (IsLoading)
		{
			return;
		}

		// The selected item's Tag must hold a TranslationMidiEventType member name; Enum.Parse
		// matches it without regard to case.
		CurrentTranslation.Settings.MIDIType = (TranslationMidiEventType)Enum.Parse(typeof(TranslationMidiEventType), ((ComboBoxItem)MidiTypeComboBox.SelectedItem!).Tag!.ToString()!, true);
		OnMappingChanged();
	}

	/// <summary>
	/// Accepts a plain number or a note name. For example, "200" parses and is clamped to 127, and
	/// "-5" is clamped to 0. Text that is neither a number nor a note ParseNoteNumber accepts (it
	/// returns -1) leaves MIDINumber unchanged.
	/// </summary>
	private void MidiNumberTextBox_TextChanging(object? sender, TextChangingEventArgs e)
	{
		if (IsLoading)
		{
			return;
		}
		if (string.IsNullOrEmpty(MidiNumberTextBox.Text))
		{
			//It is an error, but no further processing can be done 
			return;
		}
		// Note number can be inputted as text
		int noteTextToInt = 0;
		if (int.TryParse(MidiNumberTextBox.Text, out noteTextToInt) == false)
		{
			noteTextToInt = MidiHelper.ParseNoteNumber(MidiNumberTextBox.Text);
			if (noteTextToInt == -1)
			{
				return;
			}
		}
		// Clamp it to check against out of range, this includes negatives ofc
		noteTextToInt = Math.Max(noteTextToInt, 0);
		noteTextToInt = Math.Min(noteTextToInt, 127);
		// Replacing the text with its upper-case form would move the caret, so its position is
		// saved and restored, letting typing continue where it was.
		var caretIndex = MidiNumberTextBox.SelectionStart;
		MidiNumberTextBox.Text = MidiNumberTextBox.Text.ToUpper();
		MidiNumberTextBox.SelectionStart = caretIndex;
		CurrentTranslation.Settings.MIDINumber = noteTextToInt;
		OnMappingChanged();
	}

	private void ExactVelocityCheckBox_Click(object? sender, RoutedEventArgs e)
	{
		if (IsLoading)
		{
			return;
		}
		// IsChecked is nullable, and null counts as unchecked.
		CurrentTranslation.Settings.ExactVelocityMatch = ExactVelocityCheckBox.IsChecked.GetValueOrDefault();
		OnMappingChanged();
	}

	private void MidiValueInput_ValueChanged(object? sender, RoutedEventArgs e)
	{
		if (IsLoading)
		{
			return;
		}
		double? val = MidiValueInput.GetValue();
		// An empty input maps back to -1, the "not set" marker; the cast truncates fractions, so
		// 64.7 is stored as 64.
		CurrentTranslation.Settings.MIDIValue = val == null ? -1 : (int)val;
		OnMappingChanged();
	}

	private void MidiValueRangeEndInput_ValueChanged(object? sender, RoutedEventArgs e)
	{
		if (IsLoading)
		{
			return;
		}
		double? val = MidiValueRangeEndInput.GetValue();
		CurrentTranslation.Settings.MIDIValueRangeEnd = val == null ? -1 : (int)val;
		OnMappingChanged();
	}

	private void MidiNumberInput_ValueChanged(object? sender, RoutedEventArgs e)
	{
		if (IsLoading)
		{
			return;
		}
		double? val = MidiNumberInput.GetValue();
		CurrentTranslation.Settings.MIDINumber = val == null ? -1 : (int)val;
		OnMappingChanged();
	}

	private void CcMatchTypeComboBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
	{
		if (IsLoading)
		{
			return;
		}

		// Besides storing the match type, the handler passes it to InputHandler.GO.A; the
		// null-conditional chain skips that call when there is no input handler or no GO.
		CCValueMatchType ccType = (CCValueMatchType)Enum.Parse(typeof(CCValueMatchType),
			((ComboBoxItem)CcMatchTypeComboBox.SelectedItem!).Tag?.ToString()!, true);
		CurrentTranslation.Settings.CCMatchType = ccType;
		if(CurrentTranslation?.InputHandler?.GO != null)
		{
			CurrentTranslation.InputHandler.GO.A(ccType);	
		}
		OnMappingChanged();
	}

	private void NoteValueInput_ValueChanged(object? sender, RoutedEventArgs e)
	{
		if (IsLoading)
		{
			return;
		}
		double? val = NoteValueInput.GetValue();
		CurrentTranslation.Settings.MIDIValue = val == null ? -1 : (int)val;
		OnMappingChanged();
	}

	private void MidiValueTwoInput_ValueChanged(object? sender, RoutedEventArgs e)
	{
		if (IsLoading)
		{
			return;
		}
		double? val = MidiValueTwoInput.GetValue();
		CurrentTranslation.Settings.MIDIValue = val == null ? -1 : (int)val;
		OnMappingChanged();
	}

	private void MidiValueRangeEndTwoInput_ValueChanged(object? sender, RoutedEventArgs e)
	{
		if (IsLoading)
		{
			return;
		}
		double? val = MidiValueRangeEndTwoInput.GetValue();
		CurrentTranslation.Settings.MIDIValueRangeEnd = val == null ? -1 : (int)val;
		OnMappingChanged();
	}

	private void PitchBendMatchTypeComboBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
	{
		if (IsLoading)
		{
			return;
		}

		// Follows the same pattern as the CC match type: store the setting, then pass it to GO.A
		// only when that object exists.
		PitchbendValueMatchType pitchBendType = (PitchbendValueMatchType)Enum.Parse(typeof(PitchbendValueMatchType),
			((ComboBoxItem)PitchBendMatchTypeComboBox.SelectedItem!).Tag?.ToString()!, true);
		CurrentTranslation.Settings.PitchBendMatchType = pitchBendType;
		if (CurrentTranslation?.InputHandler?.GO != null)
		{
			CurrentTranslation.InputHandler.GO.A(pitchBendType);
		}
		OnMappingChanged();
	}

	private void NoteNumberInput_ValueChanged(object? sender, RoutedEventArgs e)
	{
		if (IsLoading)
		{
			return;
		}
		double? val = NoteNumberInput.GetValue();
		CurrentTranslation.Settings.MIDINumber = val == null ? -1 : (int)val;
		OnMappingChanged();
	}

	private void NoteNumberTwoInput_ValueChanged(object? sender, RoutedEventArgs e)
	{
		if (IsLoading)
		{
			return;
		}
		double? val = NoteNumberTwoInput.GetValue();
		CurrentTranslation.Settings.MIDINumber = val == null ? -1 : (int)val;
		OnMappingChanged();
	}

	private void SilenceMidiCheckBox_Click(object? sender, RoutedEventArgs e)
	{
		if (IsLoading)
		{
			return;
		}
		CurrentTranslation.Settings.SilenceMIDI = SilenceMidiCheckBox.IsChecked.GetValueOrDefault();
		OnMappingChanged();
	}

	private void DeviceSelectorBox_SelectionChanged(object? sender, RoutedEventArgs e)
	{
		if (IsLoading)
		{
			return;
		}
		string output = DeviceSelectorBox.SelectedDevice;
		// An empty selection or the label means any device. ExactDeviceMatch becomes false while
		// Device keeps its earlier value, so RefreshFromMapping shows the label rather than that
		// older name.
		if (string.IsNullOrWhiteSpace(output) || DeviceSelectorBox.MatchesLabel())
		{
			CurrentTranslation.Settings.ExactDeviceMatch = false;
			ControlExtensions2.SetTooltipText(DeviceSelectorBox, ResourceKeys.GM() + ControlExtensions2.FindThemeResourceString(ResourceKeys.Gm()));
		}
		else
		{
			// Only a real device name is stored; the tooltip then starts with that name.
			CurrentTranslation.Settings.Device = output;
			CurrentTranslation.Settings.ExactDeviceMatch = true;
			ControlExtensions2.SetTooltipText(DeviceSelectorBox, output + ResourceKeys.Bb() + ControlExtensions2.FindThemeResourceString(ResourceKeys.Gm()));
		}

		OnMappingChanged();
	}

	private void ChannelSelectorBox_ChannelChanged(object? sender, RoutedEventArgs e)
	{
		// Returns while the named control field is still null; this handler has no IsLoading check
		// of its own.
		if (ChannelSelectorBox == null)
		{
			return;
		}
		CurrentTranslation.Settings.MIDIChannel = ChannelSelectorBox.GetSelectedChannel();
		OnMappingChanged();
	}

	/// <summary>
	/// Notifies the input handler first, then re-runs UpdateVisibility. For example, switching the
	/// type to CONTROLCHANGE then shows the CC panels.
	/// </summary>
	private void OnMappingChanged()
	{
		NotifyInputHandler();
		UpdateVisibility();
	}

	private void NotifyInputHandler()
	{
		// The channel handler does not check IsLoading, so this guard is what stops it from
		// notifying the input handler while RefreshFromMapping is loading.
		if (IsLoading)
		{
			return;
		}
		CurrentTranslation.InputHandler.a();
	}

	/// <summary>
	/// Shows only the panels for the current type; a type not listed leaves them all hidden. Each
	/// panel is set once, as hiding a panel that stays shown would take the focus from the box
	/// being typed in.
	/// </summary>
	public void UpdateVisibility()
	{
		TranslationMidiEventType type = CurrentTranslation.Settings.MIDIType;
		NoteValuePanel.IsVisible = type == TranslationMidiEventType.NOTE;
		NoteNumberPanel.IsVisible = type == TranslationMidiEventType.NOTE;
		ExactVelocityPanel.IsVisible = type == TranslationMidiEventType.NOTE && CurrentTranslation.Settings.ExactVelocityMatch;
		// For example, RANGE shows CcValuePanel, CcRangePanel and CcRangeEndPanel, and EXACT
		// shows CcExactPanel instead of the range end; any other match type shows only the
		// first two.
		CcValuePanel.IsVisible = type == TranslationMidiEventType.CONTROLCHANGE;
		CcRangePanel.IsVisible = type == TranslationMidiEventType.CONTROLCHANGE;
		CcExactPanel.IsVisible = type == TranslationMidiEventType.CONTROLCHANGE && CurrentTranslation.Settings.CCMatchType == CCValueMatchType.EXACT;
		CcRangeEndPanel.IsVisible = type == TranslationMidiEventType.CONTROLCHANGE && CurrentTranslation.Settings.CCMatchType == CCValueMatchType.RANGE;
		PitchBendPanel.IsVisible = type == TranslationMidiEventType.PITCHBEND;
		// Every pitch bend match type except ANY needs the extra value inputs.
		PitchBendMatchPanel.IsVisible = type == TranslationMidiEventType.PITCHBEND && CurrentTranslation.Settings.PitchBendMatchType != PitchbendValueMatchType.ANY;
		ProgramChangePanel.IsVisible = type == TranslationMidiEventType.PROGRAMCHANGE;
	}

	#endregion

	#region Variables

	/// <summary>
	/// Settings are edited in place on this object; the constructors are the only places that
	/// assign it.
	/// </summary>
	private Translation CurrentTranslation;
	/// <summary>
	/// True only inside RefreshFromMapping, where it makes the change handlers ignore the events
	/// the control updates fire.
	/// </summary>
	private bool IsLoading = false;

	#endregion
}
