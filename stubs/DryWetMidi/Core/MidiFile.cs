/*
 * Stand-in for Melanchall.DryWetMidi.Core's MidiFile with its track chunks and time division.
 * Read and Write hand the work to NAudio's MIDI file classes (NAudio.Midi.MidiFile and
 * MidiFile.Export): on reading, the channel and tempo events of each track are kept, with their
 * delta times taken from NAudio's absolute times; other meta events are left out.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Melanchall.DryWetMidi.Common;
using NMidi = NAudio.Midi;

namespace Melanchall.DryWetMidi.Core
{
    public enum MidiFileFormat
    {
        SingleTrack = 0,
        MultiTrack = 1,
        MultiSequence = 2
    }

    public abstract class TimeDivision
    {
    }

    public sealed class TicksPerQuarterNoteTimeDivision : TimeDivision
    {
        public TicksPerQuarterNoteTimeDivision(short ticksPerQuarterNote)
        {
            if (ticksPerQuarterNote <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(ticksPerQuarterNote), ticksPerQuarterNote, "Ticks per quarter note must be positive.");
            }
            TicksPerQuarterNote = ticksPerQuarterNote;
        }

        public short TicksPerQuarterNote { get; }
    }

    // Taken by Write; no setting is needed by the program.
    public sealed class WritingSettings
    {
    }

    public abstract class MidiChunk
    {
    }

    public sealed class EventsCollection : Collection<MidiEvent>
    {
    }

    public sealed class ChunksCollection : Collection<MidiChunk>
    {
    }

    public sealed class TrackChunk : MidiChunk
    {
        public EventsCollection Events { get; } = new EventsCollection();
    }

    public sealed class MidiFile
    {
        public ChunksCollection Chunks { get; } = new ChunksCollection();

        public TimeDivision TimeDivision { get; set; } = new TicksPerQuarterNoteTimeDivision(96);

        public static MidiFile Read(string filePath)
        {
            NMidi.MidiFile source = new NMidi.MidiFile(filePath, false);
            MidiFile file = new MidiFile();
            file.TimeDivision = new TicksPerQuarterNoteTimeDivision((short)source.DeltaTicksPerQuarterNote);
            for (int track = 0; track < source.Events.Tracks; track++)
            {
                TrackChunk chunk = new TrackChunk();
                long lastTime = 0;
                foreach (NMidi.MidiEvent sourceEvent in source.Events[track])
                {
                    MidiEvent midiEvent = FromNAudio(sourceEvent);
                    if (midiEvent == null)
                    {
                        continue;
                    }
                    midiEvent.DeltaTime = sourceEvent.AbsoluteTime - lastTime;
                    lastTime = sourceEvent.AbsoluteTime;
                    chunk.Events.Add(midiEvent);
                }
                file.Chunks.Add(chunk);
            }
            return file;
        }

        public void Write(string filePath, bool overwriteFile = false, MidiFileFormat format = MidiFileFormat.MultiTrack, WritingSettings settings = null)
        {
            if (!overwriteFile && File.Exists(filePath))
            {
                throw new IOException("File '" + filePath + "' already exists.");
            }
            if (TimeDivision is not TicksPerQuarterNoteTimeDivision division)
            {
                throw new NotSupportedException("Only ticks-per-quarter-note time division can be written.");
            }

            NMidi.MidiEventCollection target = new NMidi.MidiEventCollection((int)format, division.TicksPerQuarterNote);
            foreach (MidiChunk chunk in Chunks)
            {
                if (chunk is not TrackChunk trackChunk)
                {
                    continue;
                }
                // Whole tracks are added as they stand, so no event moves to another track.
                List<NMidi.MidiEvent> events = new List<NMidi.MidiEvent>();
                long time = 0;
                foreach (MidiEvent midiEvent in trackChunk.Events)
                {
                    time += midiEvent.DeltaTime;
                    NMidi.MidiEvent targetEvent = ToNAudio(midiEvent, time);
                    if (targetEvent != null)
                    {
                        events.Add(targetEvent);
                    }
                }
                events.Add(new NMidi.MetaEvent(NMidi.MetaEventType.EndTrack, 0, time));
                target.AddTrack(events);
            }
            NMidi.MidiFile.Export(filePath, target);
        }

        // NAudio numbers channels 1..16.
        private static MidiEvent FromNAudio(NMidi.MidiEvent e)
        {
            FourBitNumber channel = (FourBitNumber)(byte)Math.Clamp(e.Channel - 1, 0, 15);
            ChannelEvent channelEvent;
            switch (e)
            {
                case NMidi.TempoEvent tempo:
                    return new SetTempoEvent(tempo.MicrosecondsPerQuarterNote);
                case NMidi.NoteEvent note when e.CommandCode == NMidi.MidiCommandCode.NoteOn:
                    channelEvent = new NoteOnEvent { NoteNumber = (SevenBitNumber)(byte)note.NoteNumber, Velocity = (SevenBitNumber)(byte)note.Velocity };
                    break;
                case NMidi.NoteEvent note when e.CommandCode == NMidi.MidiCommandCode.NoteOff:
                    channelEvent = new NoteOffEvent { NoteNumber = (SevenBitNumber)(byte)note.NoteNumber, Velocity = (SevenBitNumber)(byte)note.Velocity };
                    break;
                case NMidi.NoteEvent note when e.CommandCode == NMidi.MidiCommandCode.KeyAfterTouch:
                    channelEvent = new NoteAftertouchEvent { NoteNumber = (SevenBitNumber)(byte)note.NoteNumber, AftertouchValue = (SevenBitNumber)(byte)note.Velocity };
                    break;
                case NMidi.ControlChangeEvent cc:
                    channelEvent = new ControlChangeEvent { ControlNumber = (SevenBitNumber)(byte)cc.Controller, ControlValue = (SevenBitNumber)(byte)cc.ControllerValue };
                    break;
                case NMidi.PatchChangeEvent pc:
                    channelEvent = new ProgramChangeEvent { ProgramNumber = (SevenBitNumber)(byte)pc.Patch };
                    break;
                case NMidi.ChannelAfterTouchEvent at:
                    channelEvent = new ChannelAftertouchEvent { AftertouchValue = (SevenBitNumber)(byte)at.AfterTouchPressure };
                    break;
                case NMidi.PitchWheelChangeEvent pb:
                    channelEvent = new PitchBendEvent { PitchValue = (ushort)pb.Pitch };
                    break;
                default:
                    return null;
            }
            channelEvent.Channel = channel;
            return channelEvent;
        }

        private static NMidi.MidiEvent ToNAudio(MidiEvent midiEvent, long time)
        {
            switch (midiEvent)
            {
                case SetTempoEvent e:
                    return new NMidi.TempoEvent((int)e.MicrosecondsPerQuarterNote, time);
                case NoteOnEvent e:
                    return new NMidi.NoteEvent(time, e.Channel + 1, NMidi.MidiCommandCode.NoteOn, e.NoteNumber, e.Velocity);
                case NoteOffEvent e:
                    return new NMidi.NoteEvent(time, e.Channel + 1, NMidi.MidiCommandCode.NoteOff, e.NoteNumber, e.Velocity);
                case NoteAftertouchEvent e:
                    return new NMidi.NoteEvent(time, e.Channel + 1, NMidi.MidiCommandCode.KeyAfterTouch, e.NoteNumber, e.AftertouchValue);
                case ControlChangeEvent e:
                    return new NMidi.ControlChangeEvent(time, e.Channel + 1, (NMidi.MidiController)(byte)e.ControlNumber, e.ControlValue);
                case ProgramChangeEvent e:
                    return new NMidi.PatchChangeEvent(time, e.Channel + 1, e.ProgramNumber);
                case ChannelAftertouchEvent e:
                    return new NMidi.ChannelAfterTouchEvent(time, e.Channel + 1, e.AftertouchValue);
                case PitchBendEvent e:
                    return new NMidi.PitchWheelChangeEvent(time, e.Channel + 1, e.PitchValue);
                default:
                    // A time code message has no place in a file.
                    return null;
            }
        }
    }
}
