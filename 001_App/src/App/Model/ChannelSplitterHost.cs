/*
 * Channel splitter modifier: a matching channel message is copied once to every channel ticked in
 * OutputChannels (keys 0..15, zero-based) and the original is taken out. The copies go on down the
 * chain; PassThroughGeneratedMidi sends them to the outputs and RecordGeneratedMidi to the
 * recorder. With no channel ticked the modifier lets messages pass. Its panel is
 * ChannelSplitterView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Views2;
using Avalonia.Controls;
using Avalonia.Media;
using CyviTra.Modifiers;
using CyviTra.Modifiers.Modifiers;
using Melanchall.DryWetMidi.Common;
using Melanchall.DryWetMidi.Core;

namespace App.Model
{
    [ModifierAttribute(Name = "Channel Splitter", Description = "", SettingsType = typeof(ChannelSplitterModifierSettings))]
    public class ChannelSplitterHost : Modifier
    {
        private readonly ChannelSplitterModifierSettings settings;

        public ChannelSplitterHost(ChannelSplitterModifierSettings settings) : base(settings)
        {
            this.settings = settings;
            new ModifierEntryView(this);
        }

        public ChannelSplitterModifierSettings a() => settings;

        /// <summary>
        /// The starting map: the sixteen channels, none ticked.
        /// </summary>
        public static Dictionary<int, bool> b() => Enumerable.Range(0, 16).ToDictionary(channel => channel, channel => false);

        public override ModifierSettings Settings() => settings;

        public override TimeSpan GetPeriod() => TimeSpan.FromSeconds(0.5);

        public override Control UiControl() => new ChannelSplitterView(this);

        public override bool TryHandle(List<ChangeRequest> requests)
        {
            List<int> channels = settings.OutputChannels.Where(channel => channel.Value && channel.Key >= 0 && channel.Key < 16).Select(channel => channel.Key).ToList();
            if (channels.Count == 0)
            {
                return false;
            }

            bool handled = false;
            foreach (ChangeRequest request in new List<ChangeRequest>(requests))
            {
                if (request.Panel.Event is not ChannelEvent || !MatchesMessage(request))
                {
                    continue;
                }

                foreach (int channel in channels)
                {
                    MidiMessage copy = new MidiMessage(request.Panel);
                    copy.SetChannel((FourBitNumber)(byte)channel);
                    requests.Add(new ChangeRequest(copy, settings.PassThroughGeneratedMidi) { RaiseRefresh = settings.RecordGeneratedMidi });
                }
                request.Panel.IsHandled = true;
                request.NotifyOnChange = false;
                requests.Remove(request);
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
