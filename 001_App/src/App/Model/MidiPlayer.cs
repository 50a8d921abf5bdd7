/*
 * Plays one MIDI take through the SampleSynth in real time. The events of every track are put on
 * one timeline of absolute ticks, and ticks become milliseconds with the BPM and PPQ of the
 * settings, as the take's duration is measured elsewhere. Play starts a background loop that hands
 * each event to the synth when its tick comes and stops after the last one. Pause stops, IsPaused
 * holds the position while playing (a seek drag), and SeekTo moves it. Notes still sounding when
 * the player stops, pauses or seeks are released.
 */
using Melanchall.DryWetMidi.Core;
using Melanchall.DryWetMidi.Interaction;

namespace App.Model;

public class MidiPlayer
{
    public long TotalTicks;

    private readonly List<(long Tick, MidiEvent Event)> events;
    private readonly SampleSynth synth;
    private readonly double msPerTick = MidiHelper.GetMsPerTick(-1.0, -1.0);
    private readonly HashSet<(int Note, int Channel)> heldNotes = new();
    private readonly System.Diagnostics.Stopwatch clock = new();
    private readonly object sync = new();
    private long startTick;
    private int nextEvent;
    private bool paused;
    /// <summary>
    /// Raised on every Play, Pause and end, so a loop from an earlier Play sees that it is stale.
    /// </summary>
    private int generation;

    public MidiPlayer(MidiFile file, SampleSynth synth)
    {
        this.synth = synth;
        List<(long Tick, MidiEvent Event)> all = new();
        foreach (TrackChunk track in file.Chunks.OfType<TrackChunk>())
        {
            all.AddRange(track.GetTimedEvents().Select(e => (e.Time, e.Event)));
        }
        events = all.OrderBy(e => e.Tick).ToList();
        TotalTicks = events.Count == 0 ? 0 : events[^1].Tick;
    }

    public bool IsPlaying { get; private set; }

    public bool IsPaused
    {
        get { return paused; }
        set
        {
            lock (sync)
            {
                if (value == paused)
                {
                    return;
                }
                if (value)
                {
                    startTick = GetCurrentTick();
                    clock.Reset();
                    ReleaseNotes();
                }
                else if (IsPlaying)
                {
                    clock.Restart();
                }
                paused = value;
            }
        }
    }

    public long GetCurrentTick()
    {
        return Math.Min(TotalTicks, startTick + (long)(clock.Elapsed.TotalMilliseconds / msPerTick));
    }

    public void SeekTo(long tick)
    {
        lock (sync)
        {
            startTick = Math.Clamp(tick, 0, TotalTicks);
            nextEvent = events.FindIndex(e => e.Tick >= startTick);
            if (nextEvent < 0)
            {
                nextEvent = events.Count;
            }
            if (clock.IsRunning)
            {
                clock.Restart();
            }
            ReleaseNotes();
        }
    }

    public void Play()
    {
        lock (sync)
        {
            if (IsPlaying)
            {
                return;
            }
            IsPlaying = true;
            if (!paused)
            {
                clock.Restart();
            }
            int run = ++generation;
            Task.Factory.StartNew(() => PlayLoop(run), TaskCreationOptions.LongRunning);
        }
    }

    public void Pause()
    {
        lock (sync)
        {
            if (!IsPlaying)
            {
                return;
            }
            startTick = GetCurrentTick();
            clock.Reset();
            IsPlaying = false;
            generation++;
            ReleaseNotes();
        }
    }

    private void PlayLoop(int run)
    {
        while (true)
        {
            lock (sync)
            {
                if (run != generation)
                {
                    return;
                }
                long now = GetCurrentTick();
                while (nextEvent < events.Count && events[nextEvent].Tick <= now)
                {
                    Dispatch(events[nextEvent].Event);
                    nextEvent++;
                }
                if (!paused && now >= TotalTicks)
                {
                    startTick = TotalTicks;
                    clock.Reset();
                    IsPlaying = false;
                    generation++;
                    ReleaseNotes();
                    return;
                }
            }
            Thread.Sleep(2);
        }
    }

    private void Dispatch(MidiEvent midiEvent)
    {
        MidiMessage message = new MidiMessage(midiEvent, null);
        if (midiEvent.EventType == MidiEventType.NoteOn && message.Data2 > 0)
        {
            heldNotes.Add((message.Data1, message.Channel));
        }
        else if (midiEvent.EventType == MidiEventType.NoteOn || midiEvent.EventType == MidiEventType.NoteOff)
        {
            heldNotes.Remove((message.Data1, message.Channel));
        }
        synth.HandleEvent(message);
    }

    private void ReleaseNotes()
    {
        foreach ((int note, int channel) in heldNotes)
        {
            synth.HandleEvent(new MidiMessage(MidiHelper.CreateEvent(MidiEventType.NoteOff, note, 0, channel), null));
        }
        heldNotes.Clear();
    }
}
