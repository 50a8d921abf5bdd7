/*
 * Binds one Translation's outgoing MIDI settings to the editor's controls in both directions.
 * RefreshView copies the settings into the type combo, note text box, sliders and the channel and
 * device selectors while the initializing flag is set, so the change handlers ignore those
 * updates. Each handler then writes its control's value into formState.Settings and calls
 * ApplyChanges, which reloads the shared input handler and then recomputes which rows are visible
 * for the chosen message type. Unset note numbers and values are stored as -1 and shown as empty
 * slider values.
 */
using CyviTra;
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using App.Model;
using App.Views;
using App.Views2;

namespace Views
{
    public partial class MidiEventEditor : UserControl
    {
        /// <summary>
        /// Hold-mode panel shown in summaryPanel; it is rebuilt on every RefreshView and stays null
        /// if RefreshView never ran.
        /// </summary>
        private HoldExecutionEditor view;

        private Translation formState; // Current state of this view

        /// <summary>
        /// True while RefreshView pushes settings into controls; every handler returns early then,
        /// so filling the form neither writes settings back nor triggers input reloads.
        /// </summary>
        private bool initializing = false;

        // Components
        public MidiEventEditor()
        {
            formState = new Translation();
            InitializeComponent();
            // Parameterless construction is only for the designer preview; at run time it throws,
            // because the view needs a Translation passed in.
            if (!Avalonia.Controls.Design.IsDesignMode)
                throw new InvalidOperationException(i18n.ResourceManager.GetString("DoNotUseDefaultConstructor")); // This view should never be created this way
        }

        public MidiEventEditor(Translation form)
        {
            formState = form;
            InitializeComponent();
            RefreshView();
        }

        public void RefreshView()
        {
            initializing = true;
            typeCombo.SelectedItem = ControlExtensions2.FindComboBoxItem(typeCombo, formState.Settings.ExecutionMIDIType.ToString(), true);
            // -1 means no note is chosen and shows placeholder text; any other number is shown as
            // a note name.
            numberTextBox.Text = formState.Settings.ExecutionMIDINumber == -1
                ? ResourceKeys.EmptyNoteText()
                : MidiHelper.ToNoteName(formState.Settings.ExecutionMIDINumber);

            // Both -1 sentinels become null so the sliders show an empty state; one value and one
            // number feed the note, control and program sliders, because they all edit the same
            // two settings.
            double? midiValue = formState.Settings.ExecutionMIDIValue != -1 ? formState.Settings.ExecutionMIDIValue : (double?)null;
            double? midiNumber = formState.Settings.ExecutionMIDINumber != -1 ? formState.Settings.ExecutionMIDINumber : (double?)null;
            noteValueSlider.SetValue(midiValue);
            noteNumberSlider.SetValue(midiNumber);
            controlValueSlider.SetValue(midiValue);
            controlNumberSlider.SetValue(midiNumber);
            programNumberSlider.SetValue(midiNumber);

            channelSelector.SetSelectedChannel(formState.Settings.ExecutionMIDIChannel);
            holdModeCheck.IsChecked = formState.Settings.ExecutionHoldModeEnabled;
            // With no stored device the selector shows its label, which the device handler later
            // treats as the default device.
            deviceSelector.SelectedDevice = formState.Settings.ExecutionMIDIDevice != null ? formState.Settings.ExecutionMIDIDevice : deviceSelector.Label;

            // The new hold editor replaces whatever summaryPanel held, so repeated refreshes never
            // stack panels.
            view = new HoldExecutionEditor(formState);
            summaryPanel.Children.Clear();
            summaryPanel.Children.Add(view);
            RefreshSummary();
            initializing = false;
        }

        private void TypeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initializing)
                return;
            formState.Settings.ExecutionMIDIType = (TranslationMidiEventType)Enum.Parse(typeof(TranslationMidiEventType), ((ComboBoxItem)typeCombo.SelectedItem).Tag.ToString(), true);
            ApplyChanges();
        }

        private void NumberTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (initializing)
                return;
            // Empty text is ignored and leaves the stored number as it was rather than resetting
            // it to -1.
            if (string.IsNullOrEmpty(numberTextBox.Text))
                return;

            int number = 0;
            // Plain digits are taken as a number and anything else is read as a note name; an
            // unparsable name (-1) leaves the setting untouched.
            if (!int.TryParse(numberTextBox.Text, out number))
            {
                number = MidiHelper.ParseNoteNumber(numberTextBox.Text);
                if (number == -1)
                    return;
            }
            // Clamped to 0 to 127, so typing 200 stores 127 and -5 stores 0.
            number = Math.Max(number, 0);
            number = Math.Min(number, 127);

            // Uppercasing resets the caret, so its position is saved and restored to keep typing
            // in place.
            int caret = numberTextBox.SelectionStart;
            numberTextBox.Text = numberTextBox.Text.ToUpper();
            numberTextBox.SelectionStart = caret;

            formState.Settings.ExecutionMIDINumber = number;
            ApplyChanges();
        }

        private void NoteValueSlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (initializing)
                return;
            double? value = noteValueSlider.GetValue();
            // An empty slider stores -1; other values are truncated, so 64.7 becomes 64. The
            // control value slider writes this same ExecutionMIDIValue.
            formState.Settings.ExecutionMIDIValue = !value.HasValue ? -1 : (int)value.Value;
            ApplyChanges();
        }

        private void NoteNumberSlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (initializing)
                return;
            double? value = noteNumberSlider.GetValue();
            // The note, control and program number sliders all write ExecutionMIDINumber, so the
            // last one changed wins.
            formState.Settings.ExecutionMIDINumber = !value.HasValue ? -1 : (int)value.Value;
            ApplyChanges();
        }

        private void ControlValueSlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (initializing)
                return;
            double? value = controlValueSlider.GetValue();
            formState.Settings.ExecutionMIDIValue = !value.HasValue ? -1 : (int)value.Value;
            ApplyChanges();
        }

        private void ControlNumberSlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (initializing)
                return;
            double? value = controlNumberSlider.GetValue();
            formState.Settings.ExecutionMIDINumber = !value.HasValue ? -1 : (int)value.Value;
            ApplyChanges();
        }

        private void ProgramNumberSlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (initializing)
                return;
            double? value = programNumberSlider.GetValue();
            formState.Settings.ExecutionMIDINumber = !value.HasValue ? -1 : (int)value.Value;
            ApplyChanges();
        }

        private void DeviceSelector_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (initializing)
                return;
            string device = deviceSelector.SelectedDevice;
            // A blank choice and the placeholder label both mean no specific device, stored as
            // null; the tooltip then shows the default-device text instead of a device name.
            if (string.IsNullOrWhiteSpace(device) || deviceSelector.MatchesLabel())
            {
                formState.Settings.ExecutionMIDIDevice = null;
                ControlExtensions2.SetTooltipText(deviceSelector, ResourceKeys.DefaultDeviceTooltip() + ControlExtensions2.FindThemeResourceString(ResourceKeys.DeviceTooltipHintKey()));
            }
            else
            {
                formState.Settings.ExecutionMIDIDevice = device;
                ControlExtensions2.SetTooltipText(deviceSelector, device + ResourceKeys.DeviceTooltipSeparator() + ControlExtensions2.FindThemeResourceString(ResourceKeys.DeviceTooltipHintKey()));
            }
            ApplyChanges();
        }

        private void ChannelSelector_ChannelChanged(object sender, RoutedEventArgs e)
        {
            // Also skipped while channelSelector is still null, so nothing happens before the
            // control field is assigned.
            if (initializing || channelSelector == null)
                return;
            formState.Settings.ExecutionMIDIChannel = channelSelector.GetSelectedChannel();
            ApplyChanges();
        }

        private void HoldModeCheck_Changed(object sender, RoutedEventArgs e)
        {
            if (initializing)
                return;
            formState.Settings.ExecutionHoldModeEnabled = holdModeCheck.IsChecked.Value;
            ApplyChanges();
        }

        /// <summary>
        /// Every edit first reloads the input handler so the new settings take effect, then
        /// refreshes row visibility.
        /// </summary>
        private void ApplyChanges()
        {
            ReloadInput();
            RefreshSummary();
        }

        private void ReloadInput()
        {
            if (initializing)
                return;
            formState.InputHandler.Reload();
        }

        /// <summary>
        /// Updates the view
        /// </summary>
        public void RefreshSummary()
        {
            if (view != null)
            {
                view.UpdateVisibility();
            }

            // Only the rows for the current type are shown, each set once, so a row that stays
            // shown keeps the focus of the box being typed in; the type, channel and device rows
            // stay visible for every type, and only note messages offer hold mode.
            TranslationMidiEventType type = formState.Settings.ExecutionMIDIType;
            typeRow.IsVisible = true;
            channelRow.IsVisible = true;
            deviceRow.IsVisible = true;
            noteRow.IsVisible = type == TranslationMidiEventType.NOTE;
            noteNumberRow.IsVisible = type == TranslationMidiEventType.NOTE;
            holdRow.IsVisible = type == TranslationMidiEventType.NOTE;
            controlRow.IsVisible = type == TranslationMidiEventType.CONTROLCHANGE;
            controlNumberRow.IsVisible = type == TranslationMidiEventType.CONTROLCHANGE;
            pitchBendRow.IsVisible = type == TranslationMidiEventType.PITCHBEND;
            programRow.IsVisible = type == TranslationMidiEventType.PROGRAMCHANGE;
        }
    }
}
