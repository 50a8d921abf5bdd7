/*
 * Edits one Translation through two combo boxes, one for the input type and one for the execution
 * type, each with a host panel below it that holds the sub-editor for the current type.
 * RefreshEditors copies the model into the UI. It selects the matching combo items, then either
 * rebuilds a host whose type changed or tells the existing sub-editor to reload. The selection
 * handlers work the other way: they write the chosen tag into the settings and call RefreshEditors
 * again. The isUpdating flag stops the selections that RefreshEditors makes itself from feeding
 * back into the model. Toolbar handlers preview, hide and duplicate the rule.
 */
using System;
using System.Linq;
using App.Model;
using App.Views;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using CyviTra;

namespace Views
{
    public partial class TranslationEditor : UserControl
    {
        /// <summary>
        /// The rule being edited. Every sub-editor is constructed with this same object.
        /// </summary>
        private Translation TranslationData;
        /// <summary>
        /// Stays true while RefreshEditors runs, so SelectionChanged events raised by its own
        /// SelectedItem writes are ignored. Without it, the handlers would rewrite the settings and
        /// call RefreshEditors recursively.
        /// </summary>
        private volatile bool isUpdating;
        /// <summary>
        /// The input and execution types each host was last built for. Both start null, so Equals
        /// returns false on the first refresh.
        /// </summary>
        private TranslationInputType? previousInputType = null;
        private TranslationExecutionType? previousExecutionType = null;
        /// <summary>
        /// Used only by the designer. Outside design mode it throws after building the UI.
        /// </summary>
        public TranslationEditor()
        {
            TranslationData = new Translation();
            InitializeComponent(true);
            if (!Design.IsDesignMode)
            {
                throw new System.InvalidOperationException("To be used only for the preview control.");
            }
        }

        public TranslationEditor(Translation data)
        {
            TranslationData = data;
            InitializeComponent(true);
            // Fills the hosts at once, so the editor is complete as soon as it is constructed.
            RefreshEditors();
        }

        public void RefreshEditors()
        {
            // Skips the refresh only when a handler exists and is inactive. With a null
            // InputHandler, `?.` gives null, which is not equal to false, so the refresh goes
            // ahead.
            if (TranslationData.InputHandler?.IsActive == false) return;

            isUpdating = true;
            // Looks up the item by the enum value's name. For example, InputType OSC selects the
            // item found for "OSC".
            InputTypeComboBox.SelectedItem = ControlExtensions2.FindComboBoxItem(InputTypeComboBox, TranslationData.Settings.InputType.ToString(), true);
            ExecutionTypeComboBox.SelectedItem = ControlExtensions2.FindComboBoxItem(ExecutionTypeComboBox, TranslationData.Settings.ExecutionType.ToString(), true);

            // Rebuilds when the type differs from the one last built, or when the host is empty,
            // as on the first call.
            if (!previousInputType.Equals(TranslationData.Settings.InputType) || InputEditorHost.Children.Count == 0)
            {
                InputEditorHost.Children.Clear();
                // Any input type not listed falls back to the key editor.
                Control inputDataUI = TranslationData.Settings.InputType switch
                {
                    TranslationInputType.MIDI => new MidiMappingEditor(TranslationData),
                    TranslationInputType.OSC => new OscInputEditor(TranslationData),
                    TranslationInputType.KEY => new InputKeysEditor(TranslationData),
                    _ => new InputKeysEditor(TranslationData),
                };
                InputEditorHost.Children.Add(inputDataUI);
                previousInputType = TranslationData.Settings.InputType;
            }
            else
            {
                // The type is unchanged, so the existing editor instance is kept and only reloaded
                // from the model.
                var uiElement = InputEditorHost.Children.First();

                // Determine the concrete type of the first child and invoke its method
                switch (uiElement)
                {
                    case MidiMappingEditor midiUI:
                        midiUI.RefreshFromMapping();
                        break;
                    case InputKeysEditor keyUI:
                        keyUI.LoadSettings();
                        break;
                    case OscInputEditor oscUI:
                        oscUI.RefreshFromSettings();
                        break;
                }
            }

            // Update UI if Execution Type has been changed.
            if (!previousExecutionType.Equals(TranslationData.Settings.ExecutionType) || ExecutionEditorHost.Children.Count == 0)
            {
                ExecutionEditorHost.Children.Clear();
                Control executionDataUI = null;
                executionDataUI = TranslationData.Settings.ExecutionType switch
                {
                    TranslationExecutionType.KEY => new KeyMappingView(TranslationData),
                    TranslationExecutionType.CLICK => new MouseClickView(TranslationData),
                    TranslationExecutionType.SCROLL => new ScrollDeltaView(TranslationData),
                    TranslationExecutionType.MIDI => new MidiEventEditor(TranslationData),
                    TranslationExecutionType.OSC => new OscOutputView(TranslationData),
                    TranslationExecutionType.SCRIPT => new ScriptParametersView(TranslationData),
                    _ => executionDataUI,
                };
                ExecutionEditorHost.Children.Add(executionDataUI);
                // The condition editor is always added after the type editor. This keeps the type
                // editor as the first child, which the refresh branch below depends on.
                ExecutionEditorHost.Children.Add(new ProcessConditionEditor(TranslationData));
                previousExecutionType = TranslationData.Settings.ExecutionType;
            }
            else
            {
                // Only the type editor is refreshed here. The condition editor in second place is
                // left unchanged.
                var uiElement = ExecutionEditorHost.Children.First();

                // Determine the concrete type of the first child and invoke its method
                switch (uiElement)
                {
                    case KeyMappingView keyUI:
                        keyUI.RefreshView();
                        break;
                    case MouseClickView clickUI:
                        clickUI.RefreshView();
                        break;
                    case ScrollDeltaView scrollUI:
                        scrollUI.UpdateEditor();
                        break;
                    case MidiEventEditor midiUI:
                        midiUI.RefreshView();
                        break;
                    case OscOutputView oscUI:
                        oscUI.RefreshFromModel();
                        break;
                    case ScriptParametersView scriptUI:
                        scriptUI.UpdateEditors();
                        break;
                }
            }
            isUpdating = false;
        }

        private void OnMusicButtonClick(object? sender, Avalonia.Input.PointerReleasedEventArgs e)
        {
            // Runs the rule once with a null argument, and only when the rule is active and its
            // execution type is not CLICK.
            if (TranslationData.Settings.IsActive && TranslationData.Settings.ExecutionType != TranslationExecutionType.CLICK)
            {
                TranslationData.Execute(null);
            }
        }

        private void OnCopyButtonClick(object? sender, Avalonia.Input.PointerReleasedEventArgs e)
        {
            // Passes this same Translation to the list to add a new panel item.
            ItemListView.AddPanelItem(TranslationData);
        }

        private void OnBlockDataButtonClick(object? sender, Avalonia.Input.PointerReleasedEventArgs e)
        {
            TranslationData.InputHandler.ToggleBlockHiddenCheck();
        }

        private void OnDeleteButtonClick(object? sender, Avalonia.Input.PointerReleasedEventArgs e)
        {
        }

        private void InputTypeChanged(object? sender, SelectionChangedEventArgs e)
        {
            if (isUpdating) return;
            // Parses the item's Tag into the enum, ignoring case. The Tags MIDI, OSC and KEY name
            // the enum values. The refresh that follows sees a changed type and rebuilds the input
            // host.
            TranslationData.Settings.InputType = (TranslationInputType)Enum.Parse(typeof(TranslationInputType), ((sender as ComboBox)?.SelectedItem as ComboBoxItem)?.Tag.ToString(), true);
            TranslationData.InputHandler?.UpdateBlockColors();
            RefreshEditors();
        }

        private void ExecutionTypeChanged(object? sender, SelectionChangedEventArgs e)
        {
            if (isUpdating) return;
            TranslationData.Settings.ExecutionType = (TranslationExecutionType)Enum.Parse(typeof(TranslationExecutionType), ((sender as ComboBox)?.SelectedItem as ComboBoxItem)?.Tag.ToString(), true);
            // The warning appears only when the user picks SCRIPT. When RefreshEditors selects
            // SCRIPT itself, isUpdating returns early, so no warning is shown.
            if (TranslationData.Settings.ExecutionType == TranslationExecutionType.SCRIPT)
            {
                new HostView().Show(Strings.ModalTranslateScriptWarning);
            }

            TranslationData.InputHandler?.UpdateBlockColors();
            RefreshEditors();
        }
    }
}
