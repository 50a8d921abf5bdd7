/*
 * Transpose modifier: shifts the note number of each matching note and note-aftertouch message by
 * the Offset of its settings, in place, so the shifted message goes on down the chain and out. A
 * note shifted outside 0..127 is dropped. Its panel is TransposeView.
 */
using System;
using System.Collections.Generic;
using App.Model;
using App.Views2;
using Avalonia.Controls;
using Avalonia.Media;
using CyviTra.Modifiers;
using CyviTra.Modifiers.Modifiers;
using Melanchall.DryWetMidi.Core;

namespace c
{
    [ModifierAttribute(Name = "Transpose", Description = "", SettingsType = typeof(TransposeModifierSettings))]
    public class ControlChangeSwapModifier : Modifier
    {
        private readonly TransposeModifierSettings settings;

        public ControlChangeSwapModifier(TransposeModifierSettings settings) : base(settings)
        {
            this.settings = settings;
            new ModifierEntryView(this);
        }

        public TransposeModifierSettings a() => settings;

        public override ModifierSettings Settings() => settings;

        public override TimeSpan GetPeriod() => TimeSpan.FromSeconds(0.5);

        public override Control UiControl() => new TransposeView(this);

        public override bool TryHandle(List<ChangeRequest> requests)
        {
            bool handled = false;
            foreach (ChangeRequest request in new List<ChangeRequest>(requests))
            {
                MidiEventType type = request.Panel.Event.EventType;
                if (type != MidiEventType.NoteOn && type != MidiEventType.NoteOff && type != MidiEventType.NoteAftertouch || !MatchesMessage(request))
                {
                    continue;
                }

                int note = request.Panel.Data1 + settings.Offset;
                if (note < 0 || note > 127)
                {
                    request.Panel.IsHandled = true;
                    request.NotifyOnChange = false;
                    requests.Remove(request);
                }
                else
                {
                    request.Panel.SetData1(note);
                }
                handled = true;
            }
            return handled;
        }

        public override void SetAccentColor(Color? color)
        {
        }

        public override void ApplyState(FrameProgress progress)
        {
        }
    }
}
