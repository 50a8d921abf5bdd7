/*
 * Stand-in for DryWetMidi's conversion between events and raw MIDI bytes, used by the virtual
 * devices: a message is its status byte (type and channel) followed by its data bytes.
 */
using System;
using Melanchall.DryWetMidi.Common;

namespace Melanchall.DryWetMidi.Core
{
    internal static class RawMessages
    {
        // Returns null for messages this library does not model (system, clock, sysex).
        public static MidiEvent ToEvent(byte[] bytes)
        {
            if (bytes.Length == 0)
            {
                return null;
            }
            int status = bytes[0];
            if (status == 0xF1)
            {
                return new MidiTimeCodeEvent(Data(bytes, 1));
            }
            FourBitNumber channel = (FourBitNumber)(byte)(status & 0x0F);
            ChannelEvent channelEvent;
            switch (status & 0xF0)
            {
                case 0x80:
                    channelEvent = new NoteOffEvent { NoteNumber = Data(bytes, 1), Velocity = Data(bytes, 2) };
                    break;
                case 0x90:
                    channelEvent = new NoteOnEvent { NoteNumber = Data(bytes, 1), Velocity = Data(bytes, 2) };
                    break;
                case 0xA0:
                    channelEvent = new NoteAftertouchEvent { NoteNumber = Data(bytes, 1), AftertouchValue = Data(bytes, 2) };
                    break;
                case 0xB0:
                    channelEvent = new ControlChangeEvent { ControlNumber = Data(bytes, 1), ControlValue = Data(bytes, 2) };
                    break;
                case 0xC0:
                    channelEvent = new ProgramChangeEvent { ProgramNumber = Data(bytes, 1) };
                    break;
                case 0xD0:
                    channelEvent = new ChannelAftertouchEvent { AftertouchValue = Data(bytes, 1) };
                    break;
                case 0xE0:
                    channelEvent = new PitchBendEvent { PitchValue = (ushort)(Data(bytes, 1) | (Data(bytes, 2) << 7)) };
                    break;
                default:
                    return null;
            }
            channelEvent.Channel = channel;
            return channelEvent;
        }

        public static byte[] ToBytes(MidiEvent midiEvent)
        {
            switch (midiEvent)
            {
                case NoteOffEvent e:
                    return new byte[] { (byte)(0x80 | e.Channel), e.NoteNumber, e.Velocity };
                case NoteOnEvent e:
                    return new byte[] { (byte)(0x90 | e.Channel), e.NoteNumber, e.Velocity };
                case NoteAftertouchEvent e:
                    return new byte[] { (byte)(0xA0 | e.Channel), e.NoteNumber, e.AftertouchValue };
                case ControlChangeEvent e:
                    return new byte[] { (byte)(0xB0 | e.Channel), e.ControlNumber, e.ControlValue };
                case ProgramChangeEvent e:
                    return new byte[] { (byte)(0xC0 | e.Channel), e.ProgramNumber };
                case ChannelAftertouchEvent e:
                    return new byte[] { (byte)(0xD0 | e.Channel), e.AftertouchValue };
                case PitchBendEvent e:
                    return new byte[] { (byte)(0xE0 | e.Channel), (byte)(e.PitchValue & 0x7F), (byte)(e.PitchValue >> 7) };
                case MidiTimeCodeEvent e:
                    return new byte[] { 0xF1, e.Data };
                default:
                    throw new NotSupportedException("Event " + midiEvent.EventType + " has no short MIDI message form.");
            }
        }

        // A missing or out-of-range data byte makes the message invalid.
        private static SevenBitNumber Data(byte[] bytes, int index)
        {
            if (index >= bytes.Length)
            {
                throw new FormatException("MIDI message is too short.");
            }
            return (SevenBitNumber)bytes[index];
        }
    }
}
