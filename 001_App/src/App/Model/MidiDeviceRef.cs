/*
 * Pairs a DryWetMidi device with a display name and defines equality by the wrapped device alone,
 * so two refs that name the same device differently are equal. Device and name are set once in the
 * protected constructor and never change afterwards.
 */
using System;
using Melanchall.DryWetMidi.Multimedia;

namespace App.Model
{
    // class to represent a midi device
    public class MidiDeviceRef
    {
        // variables
        private MidiDevice device;
        private string name;

        // device
        public MidiDevice GetDevice()
        {
            return device;
        }
        private void SetDevice(MidiDevice arg)
        {
            device = arg;
        }

        // constructor
        protected MidiDeviceRef(MidiDevice device, string displayName)
        {
            SetDevice(device);
            SetName(displayName);
        }

        // display name
        public string GetName()
        {
            return name;
        }
        private void SetName(string arg)
        {
            name = arg;
        }

        // create from device
        public static bool TryCreate(MidiDevice device, out MidiDeviceRef window, out Exception exception)
        {
            window = null;
            exception = null;
            try
            {
                window = new MidiDeviceRef(device, device.Name);
                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        // validation
        public bool IsSameDevice(MidiDeviceRef other)
        {
            if (other is null)
                return false;

            // Static object.Equals: two null devices count as the same, one null does not, and
            // otherwise the device's own Equals decides.
            return Equals(GetDevice(), other.GetDevice());
        }
        public override bool Equals(object obj)
        {
            return obj is MidiDeviceRef other && IsSameDevice(other);
        }
        /// <summary>
        /// The hash follows Equals: it comes from the device, and is 0 when there is none.
        /// </summary>
        public override int GetHashCode() => GetDevice()?.GetHashCode() ?? 0;
        /// <summary>
        /// object.Equals returns true for the same reference or two nulls before calling the
        /// override, so these operators handle null and never recurse into themselves.
        /// </summary>
        public static bool operator ==(MidiDeviceRef left, MidiDeviceRef right) => Equals(left, right);
        public static bool operator !=(MidiDeviceRef left, MidiDeviceRef right) => !Equals(left, right);
    }
}
