/*
 * Stand-in for the MIDI events of Melanchall.DryWetMidi.Core: the channel events (note on/off,
 * control change, pitch bend, program change, note and channel aftertouch), the tempo event that a
 * file's tempo map writes, and the time code message a device may send. Each event carries the
 * delta time (in ticks) since the event before it in its track.
 */
using System;
using Melanchall.DryWetMidi.Common;

namespace Melanchall.DryWetMidi.Core
{
    public enum MidiEventType
    {
        NoteOff,
        NoteOn,
        NoteAftertouch,
        ControlChange,
        ProgramChange,
        ChannelAftertouch,
        PitchBend,
        MidiTimeCode,
        SetTempo
    }

    public abstract class MidiEvent
    {
        private long deltaTime;

        protected MidiEvent(MidiEventType eventType)
        {
            EventType = eventType;
        }

        public MidiEventType EventType { get; }

        public long DeltaTime
        {
            get { return deltaTime; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), value, "Delta time is negative.");
                }
                deltaTime = value;
            }
        }

        // Every event holds only values, so a member-wise copy is a full copy.
        public MidiEvent Clone() => (MidiEvent)MemberwiseClone();
    }

    public abstract class ChannelEvent : MidiEvent
    {
        protected ChannelEvent(MidiEventType eventType)
            : base(eventType)
        {
        }

        public FourBitNumber Channel { get; set; }
    }

    public abstract class NoteEvent : ChannelEvent
    {
        protected NoteEvent(MidiEventType eventType)
            : base(eventType)
        {
        }

        public SevenBitNumber NoteNumber { get; set; }
        public SevenBitNumber Velocity { get; set; }
    }

    public sealed class NoteOnEvent : NoteEvent
    {
        public NoteOnEvent()
            : base(MidiEventType.NoteOn)
        {
        }
    }

    public sealed class NoteOffEvent : NoteEvent
    {
        public NoteOffEvent()
            : base(MidiEventType.NoteOff)
        {
        }
    }

    public sealed class ControlChangeEvent : ChannelEvent
    {
        public ControlChangeEvent()
            : base(MidiEventType.ControlChange)
        {
        }

        public SevenBitNumber ControlNumber { get; set; }
        public SevenBitNumber ControlValue { get; set; }
    }

    public sealed class PitchBendEvent : ChannelEvent
    {
        private ushort pitchValue;

        public PitchBendEvent()
            : base(MidiEventType.PitchBend)
        {
        }

        // Fourteen bits: 0..16383, centre 8192.
        public ushort PitchValue
        {
            get { return pitchValue; }
            set
            {
                if (value > 16383)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), value, "Pitch value is out of range (0-16383).");
                }
                pitchValue = value;
            }
        }
    }

    public sealed class ProgramChangeEvent : ChannelEvent
    {
        public ProgramChangeEvent()
            : base(MidiEventType.ProgramChange)
        {
        }

        public SevenBitNumber ProgramNumber { get; set; }
    }

    public sealed class NoteAftertouchEvent : ChannelEvent
    {
        public NoteAftertouchEvent()
            : base(MidiEventType.NoteAftertouch)
        {
        }

        public SevenBitNumber NoteNumber { get; set; }
        public SevenBitNumber AftertouchValue { get; set; }
    }

    public sealed class ChannelAftertouchEvent : ChannelEvent
    {
        public ChannelAftertouchEvent()
            : base(MidiEventType.ChannelAftertouch)
        {
        }

        public SevenBitNumber AftertouchValue { get; set; }
    }

    public sealed class SetTempoEvent : MidiEvent
    {
        public SetTempoEvent(long microsecondsPerQuarterNote)
            : base(MidiEventType.SetTempo)
        {
            MicrosecondsPerQuarterNote = microsecondsPerQuarterNote;
        }

        public long MicrosecondsPerQuarterNote { get; }
    }

    // A quarter-frame message (F1 xx); only its data byte is kept, to send it on unchanged.
    public sealed class MidiTimeCodeEvent : MidiEvent
    {
        internal MidiTimeCodeEvent(SevenBitNumber data)
            : base(MidiEventType.MidiTimeCode)
        {
            Data = data;
        }

        internal SevenBitNumber Data { get; }
    }
}
