/*
 * Converts between MIDI note numbers and note names, builds DryWetMidi channel events from raw
 * numbers, and turns tick counts into milliseconds. The tick conversion and the troubleshooter
 * both read the shared settings in SettingsManager.CurrentSettings. ToNoteName and ParseNoteNumber
 * share the twelve-entry NoteNames table, so index 0 of that table is pitch class 0 and octave −1
 * starts at note number 0. ShowTroubleshooter runs its checks on the Avalonia UI thread and adds
 * one notice to the main window. It can also schedule a second "no input" check ten seconds later,
 * which is guarded by a shared run counter.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Melanchall.DryWetMidi.Common;
using Melanchall.DryWetMidi.Core;

namespace App.Model
{
    internal class MidiHelper
    {
        /// <summary>
        /// Splits the number into pitch class and octave. For 61, (61 + 12) % 12 = 1 picks
        /// NoteNames[1], and Math.Floor(61 / 12.0) − 1 = 4 gives the octave, so the name is
        /// NoteNames[1] followed by "4". Floor rounds toward negative infinity, so note numbers
        /// 0–11 get octave −1.
        /// </summary>
        public static string ToNoteName(int midiVal)
        {

            return NoteNames[(midiVal + 12) % 12] + ((int)Math.Floor(midiVal / 12.0) - 1);
        }

        /// <summary>
        /// Uses two regex replacements to build two strings from the input: one that should hold
        /// only the octave digits and one that should hold only the note letters. The second string
        /// then goes through a further replacement. Returns −1 when the note part is blank or not
        /// in NoteNames.
        /// </summary>
        public static int ParseNoteNumber(string noteWithOctave)
        {
            string octaveStr = Regex.Replace(noteWithOctave, wa.ResourceKeys.Sg(), wa.ResourceKeys.a());
            string noteStr = Regex.Replace(noteWithOctave, wa.ResourceKeys.SH(), wa.ResourceKeys.a()).Replace(wa.ResourceKeys.Sh(), wa.ResourceKeys.SI());

            int octave = 0;
            // A failed parse, such as a missing octave, leaves octave at 0 rather than failing.
            int.TryParse(octaveStr, out octave);

            if (string.IsNullOrWhiteSpace(noteStr))
            {
                return -1;
            }

            // Upper-casing happens before the lookup, so the match against NoteNames is
            // case-insensitive on the input side.
            noteStr = noteStr.ToUpper();

            if (!NoteNames.Contains(noteStr))
            {
                return -1;
            }

            // Inverse of ToNoteName. NoteNames index 0 with octave 4 gives 0 + (4 + 1) × 12 = 60.
            return Array.IndexOf(NoteNames, noteStr) + ((octave + 1) * 12);
        }

        /// <summary>
        /// Adds up the delta times of the events in each chunk and converts the longest total with
        /// one ms-per-tick factor, as the tracks play at the same time. Returns 0 for a null file or
        /// a file with no chunks. Each chunk is cast to TrackChunk.
        /// </summary>
        public static double GetFileDurationMs(MidiFile midiFile)
        {
            double d = 0.0;
            if ((midiFile == null) || (midiFile.Chunks.Count == 0))
            {
                return d;
            }

            // The factor comes from the BPM and PPQ in the current settings, not from tempo events
            // in the file.
            double num = GetMsPerTick(-1.0, -1.0);
            foreach (MidiChunk midiChunk in midiFile.Chunks)
            {
                double track = 0.0;
                foreach (MidiEvent midiEvent in ((TrackChunk)midiChunk).Events)
                {
                    track += midiEvent.DeltaTime * num;
                }
                d = Math.Max(d, track);
            }

            return d;
        }

        /// <summary>
        /// Clamps every data byte to 0–127 and the channel to 0–15 before building the event, so
        /// out-of-range input is pulled to the nearest limit instead of failing. Returns null for
        /// event types not handled below.
        /// </summary>
        public static MidiEvent CreateEvent(MidiEventType eventType, int data1, int data2, int channel = 0)
        {
            switch (eventType)
            {
                case MidiEventType.NoteOff:
                case MidiEventType.NoteOn:
                    // NoteOff, or velocity 0, gives a NoteOffEvent; a NoteOn with any other
                    // velocity gives a NoteOnEvent.
                    if (data2 == 0 || eventType == MidiEventType.NoteOff)
                    {
                        NoteOffEvent noteOffEvent = new NoteOffEvent();
                        noteOffEvent.NoteNumber = (SevenBitNumber)(byte)Math.Clamp(data1, 0, 127);
                        noteOffEvent.Velocity = (SevenBitNumber)(byte)Math.Clamp(data2, 0, 127);
                        noteOffEvent.Channel = (FourBitNumber)(byte)Math.Clamp(channel, 0, 15);
                        return noteOffEvent;
                    }
                    else
                    {
                        NoteOnEvent noteOnEvent = new NoteOnEvent();
                        noteOnEvent.NoteNumber = (SevenBitNumber)(byte)Math.Clamp(data1, 0, 127);
                        noteOnEvent.Velocity = (SevenBitNumber)(byte)Math.Clamp(data2, 0, 127);
                        noteOnEvent.Channel = (FourBitNumber)(byte)Math.Clamp(channel, 0, 15);
                        return noteOnEvent;
                    }
                case MidiEventType.ControlChange:
                    ControlChangeEvent controlChangeEvent = new ControlChangeEvent()
                    {
                        ControlNumber = (SevenBitNumber)(byte)Math.Clamp(data1, 0, 127),
                        ControlValue = (SevenBitNumber)(byte)Math.Clamp(data2, 0, 127)
                    };
                    controlChangeEvent.Channel = (FourBitNumber)(byte)Math.Clamp(channel, 0, 15);
                    return controlChangeEvent;
                // Only data1 is used here, clamped to the 14-bit range 0–16383. data2 is ignored.
                case MidiEventType.PitchBend:
                    PitchBendEvent pitchBendEvent = new PitchBendEvent()
                    {
                        PitchValue = (ushort)Math.Clamp(data1, 0, 16383)
                    };
                    pitchBendEvent.Channel = (FourBitNumber)(byte)Math.Clamp(channel, 0, 15);
                    return pitchBendEvent;
                case MidiEventType.ProgramChange:
                    ProgramChangeEvent programChangeEvent = new ProgramChangeEvent()
                    {
                        ProgramNumber = (SevenBitNumber)(byte)Math.Clamp(data1, 0, 127)
                    };
                    programChangeEvent.Channel = (FourBitNumber)(byte)Math.Clamp(channel, 0, 15);
                    return programChangeEvent;
                case MidiEventType.NoteAftertouch:
                    NoteAftertouchEvent noteAftertouchEvent = new NoteAftertouchEvent()
                    {
                        NoteNumber = (SevenBitNumber)(byte)Math.Clamp(data1, 0, 127),
                        AftertouchValue = (SevenBitNumber)(byte)Math.Clamp(data2, 0, 127)
                    };
                    noteAftertouchEvent.Channel = (FourBitNumber)(byte)Math.Clamp(channel, 0, 15);
                    return noteAftertouchEvent;
                case MidiEventType.ChannelAftertouch:
                    ChannelAftertouchEvent channelAftertouchEvent = new ChannelAftertouchEvent()
                    {
                        AftertouchValue = (SevenBitNumber)(byte)Math.Clamp(data1, 0, 127)
                    };
                    channelAftertouchEvent.Channel = (FourBitNumber)(byte)Math.Clamp(channel, 0, 15);
                    return channelAftertouchEvent;
                default:
                    {
                        return null;
                    }
            }
        }

        /// <summary>
        /// Uses BPM and PPQ to calculate tick duration in milliseconds.
        /// </summary>
        public static double GetMsPerTick(double bpm = -1.0, double ppq = -1.0)
        {
            // −1 is the marker for "use the stored setting"; any other value, including 0, is used
            // as given.
            if (bpm == -1.0)
            {
                bpm = global::App.Views.SettingsManager.CurrentSettings.BPM;
            }
            if (ppq == -1.0)
            {
                ppq = global::App.Views.SettingsManager.CurrentSettings.PPQ;
            }
            // With 120 BPM and 480 PPQ this gives 60000 / 57600 ≈ 1.042 ms per tick. A zero BPM or
            // PPQ divides by zero in double arithmetic and returns infinity.
            return 60000.0 / (bpm * ppq);
        }

        /// <summary>
        /// Does nothing when the banner setting is off. Otherwise it checks, in order, for no input
        /// devices, then no selected devices, then a Session whose FailedInputs count is above zero, and it
        /// shows at most one notice for the first match. When none match, it queues a delayed
        /// recheck of noInputCheck.
        /// </summary>
        public static void ShowTroubleshooter(Func<bool> noInputCheck = null)
        {
            if (!global::App.Views.SettingsManager.CurrentSettings.ShowMidiTroubleShooterBanner)
            {
                return;
            }

            Avalonia.Threading.Dispatcher.UIThread.Invoke(delegate
            {
                // Stays 0 unless noInputCheck reports no input right now. In that case the shared
                // counter is bumped and this call takes the new value as its identity.
                int invokationId = 0;
                if (noInputCheck?.Invoke() ?? false)
                {
                    MidiHelper.troubleshooterRunId++;
                    invokationId = MidiHelper.troubleshooterRunId;
                }

                if (MidiDeviceManager.GetInputDevices().Count == 0)
                {
                    global::App.Views.TroubleShooterNotice noDeviceNotice = new global::App.Views.TroubleShooterNotice();
                    noDeviceNotice.Issue = global::App.Views.TroubleShooterNotice.MidiTroubleShooterIssue.NoDeviceDetected;
                    global::App.Views.MainWindow.Instance.AddUserControl(noDeviceNotice, true);
                    return;
                }

                if (MidiDeviceManager.GetSelectedInputDevices().Count == 0)
                {
                    global::App.Views.TroubleShooterNotice noSelectionNotice = new global::App.Views.TroubleShooterNotice();
                    noSelectionNotice.Issue = global::App.Views.TroubleShooterNotice.MidiTroubleShooterIssue.NoDeviceSelected;
                    global::App.Views.MainWindow.Instance.AddUserControl(noSelectionNotice, true);
                    return;
                }

                if (MidiDeviceManager.Session?.FailedInputs.Count > 0)
                {
                    global::App.Views.TroubleShooterNotice errorNotice = new global::App.Views.TroubleShooterNotice();
                    errorNotice.Issue = global::App.Views.TroubleShooterNotice.MidiTroubleShooterIssue.DeviceError;
                    global::App.Views.MainWindow.Instance.AddUserControl(errorNotice, true);
                    return;
                }

                // Waits ten seconds off the UI thread, then asks noInputCheck again.
                Task.Factory.StartNew(async () =>
                {
                    await Task.Delay(10000);
                    // The notice appears only if input is still missing and no later call has
                    // bumped troubleshooterRunId since. Repeated calls therefore leave at most the
                    // newest pending check able to show the banner.
                    if ((noInputCheck?.Invoke() ?? false) && MidiHelper.troubleshooterRunId == invokationId)
                    {
                        // Hops back to the UI thread because the notice is a UI control added to
                        // MainWindow.Instance.
                        Avalonia.Threading.Dispatcher.UIThread.Invoke(() =>
                        {
                            global::App.Views.TroubleShooterNotice noInputNotice = new global::App.Views.TroubleShooterNotice();
                            noInputNotice.Issue = global::App.Views.TroubleShooterNotice.MidiTroubleShooterIssue.NoInputDetected;
                            global::App.Views.MainWindow.Instance.AddUserControl(noInputNotice, true);
                        });
                    }
                });
            });
        }

        /// <summary>
        /// Twelve entries, one per pitch class. ToNoteName indexes into it and ParseNoteNumber
        /// searches it, so the order must match semitone order.
        /// </summary>
        public static string[] NoteNames = [wa.ResourceKeys.Sn(), wa.ResourceKeys.SO(), wa.ResourceKeys.So(), wa.ResourceKeys.SP(), wa.ResourceKeys.Sp(), wa.ResourceKeys.SQ(), wa.ResourceKeys.Sq(), wa.ResourceKeys.SR(), wa.ResourceKeys.Sr(), wa.ResourceKeys.SS(), wa.ResourceKeys.Ss(), wa.ResourceKeys.ST()];

        /// <summary>
        /// Incremented only inside the UI-thread block of ShowTroubleshooter. It is read from the
        /// delayed background task to tell whether a newer call superseded it.
        /// </summary>
        private static int troubleshooterRunId = 0;
    }
}
