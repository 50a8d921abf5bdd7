/*
 * CC swap modifier: a matching control change whose controller is InputCCNumber leaves as
 * controller OutputCCNumber, value and channel unchanged. Its panel is CcSwapView.
 */
using System;
using System.Collections.Generic;
using App.Views2;
using Avalonia.Controls;
using Avalonia.Media;
using CyviTra.Modifiers;
using CyviTra.Modifiers.Modifiers;
using Melanchall.DryWetMidi.Core;

namespace App.Model
{
    [ModifierAttribute(Name = "CC Swap", Description = "", SettingsType = typeof(CCSwapModifierSettings))]
    public class CcSwapSettingsHost : Modifier
    {
        private readonly CCSwapModifierSettings settings;

        public CcSwapSettingsHost(CCSwapModifierSettings settings) : base(settings)
        {
            this.settings = settings;
            new ModifierEntryView(this);
        }

        public CCSwapModifierSettings B() => settings;

        public override ModifierSettings Settings() => settings;

        public override TimeSpan GetPeriod() => TimeSpan.FromSeconds(0.5);

        public override Control UiControl() => new CcSwapView(this);

        public override bool TryHandle(List<ChangeRequest> requests)
        {
            int? output = settings.OutputCCNumber;
            if (settings.InputCCNumber == null || output == null || output < 0 || output > 127)
            {
                return false;
            }

            bool handled = false;
            foreach (ChangeRequest request in requests)
            {
                if (request.Panel.Event.EventType == MidiEventType.ControlChange && request.Panel.Data1 == settings.InputCCNumber && MatchesMessage(request))
                {
                    request.Panel.SetData1(output.Value);
                    handled = true;
                }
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
