/*
 * Narrows the base device reference to a DryWetMidi InputDevice and adds a factory that reports
 * failure instead of throwing.
 */
using System;
using Melanchall.DryWetMidi.Multimedia;

namespace App.Model
{
    // class to represent an input device
    public class InputDeviceRef : MidiDeviceRef
    {
        // device
        public new InputDevice GetDevice()
        {
            // The cast holds because the only constructor takes an InputDevice.
            return (InputDevice)base.GetDevice();
        }

        // constructor
        public InputDeviceRef(InputDevice device, string displayName)
            : base(device, displayName)
        {

        }

        // validate type
        public static bool TryCreate(InputDevice device, out InputDeviceRef window, out Exception exception)
        {
            window = null;
            exception = null;
            try
            {
                // A null device throws when Name is read; the exception is caught and returned
                // through exception, and the result is false with window null.
                window = new InputDeviceRef(device, device.Name);
                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }
    }
}
