/*
 * Stand-in for the tempo map of Melanchall.DryWetMidi.Interaction: one tempo over a time
 * division. Replacing a file's tempo map sets its time division and puts a single tempo event at
 * the start of its first track, in place of any tempo events it had.
 */
using System;
using System.Linq;
using Melanchall.DryWetMidi.Core;

namespace Melanchall.DryWetMidi.Interaction
{
    public sealed class Tempo
    {
        // Tempo events hold 24 bits.
        public Tempo(long microsecondsPerQuarterNote)
        {
            if (microsecondsPerQuarterNote < 1 || microsecondsPerQuarterNote > 0xFFFFFF)
            {
                throw new ArgumentOutOfRangeException(nameof(microsecondsPerQuarterNote), microsecondsPerQuarterNote, "Tempo is out of range (1-16777215 microseconds per quarter note).");
            }
            MicrosecondsPerQuarterNote = microsecondsPerQuarterNote;
        }

        public long MicrosecondsPerQuarterNote { get; }
    }

    public sealed class TempoMap
    {
        private TempoMap(TimeDivision timeDivision, Tempo tempo)
        {
            TimeDivision = timeDivision;
            Tempo = tempo;
        }

        public TimeDivision TimeDivision { get; }

        internal Tempo Tempo { get; }

        public static TempoMap Create(TimeDivision timeDivision, Tempo tempo)
        {
            return new TempoMap(timeDivision ?? throw new ArgumentNullException(nameof(timeDivision)), tempo ?? throw new ArgumentNullException(nameof(tempo)));
        }
    }

    public static class TempoMapManagingUtilities
    {
        public static void ReplaceTempoMap(this MidiFile file, TempoMap tempoMap)
        {
            file.TimeDivision = tempoMap.TimeDivision;
            foreach (TrackChunk chunk in file.Chunks.OfType<TrackChunk>())
            {
                // A removed event's delta time passes to the event after it, so the others keep
                // their times.
                long carried = 0;
                for (int i = 0; i < chunk.Events.Count; i++)
                {
                    MidiEvent midiEvent = chunk.Events[i];
                    if (midiEvent is SetTempoEvent)
                    {
                        carried += midiEvent.DeltaTime;
                        chunk.Events.RemoveAt(i--);
                        continue;
                    }
                    midiEvent.DeltaTime += carried;
                    carried = 0;
                }
            }

            TrackChunk first = file.Chunks.OfType<TrackChunk>().FirstOrDefault();
            if (first == null)
            {
                first = new TrackChunk();
                file.Chunks.Add(first);
            }
            first.Events.Insert(0, new SetTempoEvent(tempoMap.Tempo.MicrosecondsPerQuarterNote));
        }
    }
}
