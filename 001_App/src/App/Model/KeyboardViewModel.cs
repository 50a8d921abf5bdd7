/*
 * MIDI keyboard modifier: a matching note plays the computer key bound to it (KeyValues, else the
 * default map). In hold mode the key is held from note-on to note-off, otherwise each note-on
 * strikes it once. SilenceMIDI keeps the played notes from the outputs. Its panel, KeyboardControl,
 * binds the keys and lights the note being played.
 */
using System;
using System.Collections.Generic;
using App.Views;
using App.Views2;
using Avalonia.Controls;
using Avalonia.Media;
using CyviTra;
using CyviTra.Modifiers;
using CyviTra.Modifiers.Modifiers;
using Melanchall.DryWetMidi.Core;
using SharpHook.Data;

namespace App.Model
{
    [ModifierAttribute(Name = "MIDI Keyboard", Description = "", SettingsType = typeof(MidiKeyboardModifierSettings))]
    public class KeyboardViewModel : Modifier
    {
        public readonly MidiKeyboardModifierSettings AppConfig;
        private KeyboardControl view;

        public KeyboardViewModel(MidiKeyboardModifierSettings settings) : base(settings)
        {
            AppConfig = settings;
            new ModifierEntryView(this);
        }

        /// <summary>
        /// How long a played key's light takes to fade.
        /// </summary>
        public TimeSpan GetMilliseconds() => TimeSpan.FromMilliseconds(500);

        public override ModifierSettings Settings() => AppConfig;

        public override TimeSpan GetPeriod() => TimeSpan.FromSeconds(0.5);

        public override Control UiControl() => view = new KeyboardControl(this);

        public override bool TryHandle(List<ChangeRequest> requests)
        {
            bool handled = false;
            foreach (ChangeRequest request in requests)
            {
                MidiEventType type = request.Panel.Event.EventType;
                if (type != MidiEventType.NoteOn && type != MidiEventType.NoteOff || !MatchesMessage(request))
                {
                    continue;
                }

                int note = request.Panel.Data1;
                KeyCode? key = AppConfig.KeyValues.TryGetValue(note, out KeyCode? bound) ? bound
                    : MidiKeyboardModifierSettings.DefaultValues.TryGetValue(note, out KeyCode standard) ? standard : null;
                if (key == null)
                {
                    continue;
                }

                // NoteOff and NoteOn with velocity 0 both read as Data2 0.
                bool press = request.Panel.Data2 > 0;
                if (AppConfig.HoldMode)
                {
                    KeySimulator.SendKeys(new List<KeyCode> { key.Value }, press ? KeyAction.DOWN : KeyAction.UP);
                }
                else if (press)
                {
                    KeySimulator.SendKeys(new List<KeyCode> { key.Value }, KeyAction.STROKE);
                }
                view?.SetKeyHighlight(note, press);

                if (AppConfig.SilenceMIDI)
                {
                    request.Panel.IsHandled = true;
                    request.NotifyOnChange = false;
                }
                handled = true;
            }
            return handled;
        }

        public override void SetAccentColor(Color? color)
        {
            view?.ApplyAccentColor(color);
        }

        public override void ApplyState(FrameProgress progress)
        {
        }
    }
}
