/*
 * Device routing modifier: a matching message is sent only to the outputs named in OutputDevices
 * (none stored: it lets messages pass). b() looks the names up among the session's outputs again;
 * it runs after each change of the names and whenever the device session has been renewed. Its
 * panel is DeviceRoutingView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Views2;
using Avalonia.Controls;
using Avalonia.Media;
using CyviTra.Modifiers;
using CyviTra.Modifiers.Modifiers;

namespace App.Model
{
    [ModifierAttribute(Name = "Device Routing", Description = "", SettingsType = typeof(DeviceRoutingModifierSettings))]
    public class DeviceRoutingHost : Modifier
    {
        private readonly DeviceRoutingModifierSettings settings;
        private List<OutputDeviceRef> targets;
        private MidiDeviceManager.DeviceSession targetSession;

        public DeviceRoutingHost(DeviceRoutingModifierSettings settings) : base(settings)
        {
            this.settings = settings;
            new ModifierEntryView(this);
        }

        public DeviceRoutingModifierSettings a() => settings;

        public void b()
        {
            targetSession = MidiDeviceManager.Session;
            targets = settings.OutputDevices?.Select(MidiDeviceManager.FindDevice).ToList();
        }

        public override ModifierSettings Settings() => settings;

        public override TimeSpan GetPeriod() => TimeSpan.FromSeconds(0.5);

        public override Control UiControl() => new DeviceRoutingView(this);

        public override bool TryHandle(List<ChangeRequest> requests)
        {
            if (targetSession != MidiDeviceManager.Session)
            {
                b();
            }
            List<OutputDeviceRef> outputs = targets;
            if (outputs == null)
            {
                return false;
            }

            bool handled = false;
            foreach (ChangeRequest request in requests)
            {
                if (MatchesMessage(request))
                {
                    request.Panel.SetTargets(new List<OutputDeviceRef>(outputs));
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
