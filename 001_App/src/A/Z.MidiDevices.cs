/*
 * Windows MIDI device-change notice for MidiDeviceManager: bf is raised when the number of MIDI
 * inputs or outputs that winmm reports changes. The check runs once a second from the first
 * handler on. Windows only.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace A
{
    public static partial class Z
    {
        private static EventHandler deviceChanged;
        private static Timer deviceTimer;
        private static long deviceCount = -1;

        public static event EventHandler bf
        {
            add
            {
                deviceChanged += value;
                deviceTimer ??= new Timer(CheckDevices, null, 1000, 1000);
            }
            remove => deviceChanged -= value;
        }

        [DllImport("winmm.dll")]
        private static extern uint midiInGetNumDevs();

        [DllImport("winmm.dll")]
        private static extern uint midiOutGetNumDevs();

        private static void CheckDevices(object state)
        {
            long count = ((long)midiInGetNumDevs() << 32) | midiOutGetNumDevs();
            long previous = Interlocked.Exchange(ref deviceCount, count);
            if (previous != -1 && previous != count)
            {
                deviceChanged?.Invoke(null, EventArgs.Empty);
            }
        }
    }
}
