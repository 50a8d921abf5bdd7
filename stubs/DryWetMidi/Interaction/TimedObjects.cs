/*
 * Stand-in for the timed objects of Melanchall.DryWetMidi.Interaction: events placed at an
 * absolute time in ticks. A TimedObjectsManager reads a track's events into such objects when it
 * is made; SaveChanges writes its objects back into that track, ordered by time, as delta times.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Melanchall.DryWetMidi.Core;

namespace Melanchall.DryWetMidi.Interaction
{
    public interface ITimedObject
    {
        long Time { get; set; }
    }

    public sealed class TimedEvent : ITimedObject
    {
        private long time;

        public TimedEvent(MidiEvent midiEvent, long time)
        {
            Event = midiEvent ?? throw new ArgumentNullException(nameof(midiEvent));
            Time = time;
        }

        public MidiEvent Event { get; }

        public long Time
        {
            get { return time; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), value, "Time is negative.");
                }
                time = value;
            }
        }
    }

    public enum ObjectType
    {
        TimedEvent
    }

    // Taken by the manager; no setting is needed by the program.
    public sealed class ObjectDetectionSettings
    {
    }

    // Orders objects by time.
    public class TimedObjectsComparer : IComparer<ITimedObject>
    {
        public int Compare(ITimedObject x, ITimedObject y) => x.Time.CompareTo(y.Time);
    }

    public sealed class TimedObjectsCollection<TObject> : IEnumerable<TObject>
        where TObject : ITimedObject
    {
        private readonly List<TObject> objects = new List<TObject>();

        public int Count => objects.Count;

        public void Add(TObject obj) => objects.Add(obj);

        public IEnumerator<TObject> GetEnumerator() => objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class TimedObjectsManager
    {
        private readonly EventsCollection events;
        private readonly TimedObjectsComparer comparer;

        public TimedObjectsManager(EventsCollection eventsCollection, ObjectType objectType, ObjectDetectionSettings settings = null, TimedObjectsComparer comparer = null)
        {
            events = eventsCollection ?? throw new ArgumentNullException(nameof(eventsCollection));
            this.comparer = comparer ?? new TimedObjectsComparer();
            foreach (TimedEvent timedEvent in TimedEventsManagingUtilities.ToTimedEvents(events))
            {
                Objects.Add(timedEvent);
            }
        }

        public TimedObjectsCollection<ITimedObject> Objects { get; } = new TimedObjectsCollection<ITimedObject>();

        // The sort is stable, so objects at the same time keep the order they were added in.
        public void SaveChanges()
        {
            events.Clear();
            long lastTime = 0;
            foreach (TimedEvent timedEvent in Objects.OrderBy(o => o, comparer).OfType<TimedEvent>())
            {
                timedEvent.Event.DeltaTime = timedEvent.Time - lastTime;
                lastTime = timedEvent.Time;
                events.Add(timedEvent.Event);
            }
        }
    }

    public static class TimedEventsManagingUtilities
    {
        public static IEnumerable<TimedEvent> GetTimedEvents(this TrackChunk trackChunk) => ToTimedEvents(trackChunk.Events).ToList();

        internal static IEnumerable<TimedEvent> ToTimedEvents(IEnumerable<MidiEvent> events)
        {
            long time = 0;
            foreach (MidiEvent midiEvent in events)
            {
                time += midiEvent.DeltaTime;
                yield return new TimedEvent(midiEvent, time);
            }
        }
    }
}
