/*
 * Narrows the base device reference to a DryWetMidi OutputDevice and adds a factory that reports
 * failure instead of throwing.
 */
using System;
using Melanchall.DryWetMidi.Multimedia;

namespace App.Model
{
    // class to represent an output device
    public class OutputDeviceRef : MidiDeviceRef
    {
        // device
        public new OutputDevice GetDevice()
        {
            // The cast holds because the only constructor takes an OutputDevice.
            return (OutputDevice)base.GetDevice();
        }

        // constructor
        public OutputDeviceRef(OutputDevice device, string displayName)
            : base(device, displayName)
        {

        }

        // validate type
        public static bool TryCreate(OutputDevice device, out OutputDeviceRef window, out Exception exception)
        {
            window = null;
            exception = null;
            try
            {
                // A null device throws when Name is read; the exception is caught and returned
                // through exception, and the result is false with window null.
                window = new OutputDeviceRef(device, device.Name);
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
