/*
 * Velocity curve modifier: each matching note-on takes as its new velocity the curve's value at
 * its old velocity. The curve maps velocities 1..127 and starts as the straight line. Its panel,
 * CurveEditorView, edits the curve and shades the bars up to the last velocity that passed.
 * CurveModifierBase holds the Settings() override, so that CurveModifier can offer its settings
 * typed, as the property Settings that the editor uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Model;
using App.Views2;
using Avalonia.Controls;
using Avalonia.Media;
using CyviTra.Modifiers;
using CyviTra.Modifiers.Modifiers;
using Melanchall.DryWetMidi.Core;

namespace c
{
    public abstract class CurveModifierBase : Modifier
    {
        protected readonly VelocityCurveModifierSettings curveSettings;

        protected CurveModifierBase(VelocityCurveModifierSettings settings) : base(settings)
        {
            curveSettings = settings;
        }

        public override ModifierSettings Settings() => curveSettings;
    }

    [ModifierAttribute(Name = "Velocity Curve", Description = "", SettingsType = typeof(VelocityCurveModifierSettings))]
    public class CurveModifier : CurveModifierBase
    {
        private CurveEditorView view;
        private volatile int lastVelocity;

        public CurveModifier(VelocityCurveModifierSettings settings) : base(settings)
        {
            new ModifierEntryView(this);
        }

        public new VelocityCurveModifierSettings Settings => curveSettings;

        public static Dictionary<int, int> getDefaultCurve() => Enumerable.Range(1, 127).ToDictionary(v => v, v => v);

        public static Dictionary<int, int> b() => getDefaultCurve();

        public void setCurveValue(int key, int value)
        {
            Settings.Curve[key] = value;
        }

        public override TimeSpan GetPeriod() => TimeSpan.FromSeconds(0.5);

        public override Control UiControl() => view = new CurveEditorView(this);

        public override bool TryHandle(List<ChangeRequest> requests)
        {
            bool handled = false;
            foreach (ChangeRequest request in requests)
            {
                if (request.Panel.Event.EventType != MidiEventType.NoteOn || request.Panel.Data2 == 0 || !MatchesMessage(request)
                    || !Settings.Curve.TryGetValue(request.Panel.Data2, out int velocity))
                {
                    continue;
                }

                lastVelocity = request.Panel.Data2;
                request.Panel.SetData2(Math.Clamp(velocity, 1, 127));
                handled = true;
            }
            return handled;
        }

        public override void SetAccentColor(Color? color)
        {
            view?.ColorAllBars();
        }

        public override void ApplyState(FrameProgress progress)
        {
            view?.SetHighlightLevel(lastVelocity, 1.0 - progress.Progress);
        }
    }
}
