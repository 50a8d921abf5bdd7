/*
 * Lays out the figures of a MIDI file on a canvas of the given size. Time runs left to right over
 * the file's length in ticks. A note (NoteOn to its NoteOff) is a bar on the row of its pitch,
 * the rows spanning the lowest to the highest note of the file (an octave at least). A control
 * change or note aftertouch is a thin bar rising from the bottom as high as its value. Each figure
 * carries the message it was drawn from.
 */
using Avalonia;
using Avalonia.Controls.Shapes;
using Avalonia.Media;
using Melanchall.DryWetMidi.Core;
using Melanchall.DryWetMidi.Interaction;

namespace App.Model;

public class NoteRectangleBuilder
{
    private const double ValueBarWidth = 2;
    private static readonly IBrush NoteBrush = new SolidColorBrush(Color.FromArgb(180, 184, 231, 245));
    private static readonly IBrush ValueBrush = new SolidColorBrush(Color.FromArgb(70, 255, 255, 255));

    private readonly MidiFile file;
    private readonly int width;
    private readonly int height;

    public NoteRectangleBuilder(MidiFile file, int width, int height)
    {
        this.file = file;
        this.width = width;
        this.height = height;
    }

    public class NoteRect
    {
        public Rectangle Body;
        public Point Origin;
        public MidiMessage Source;
    }

    public IEnumerable<NoteRect> Build()
    {
        List<(long Tick, MidiMessage Message)> messages = new();
        foreach (TrackChunk track in file.Chunks.OfType<TrackChunk>())
        {
            messages.AddRange(track.GetTimedEvents().Select(e => (e.Time, new MidiMessage(e.Event, null))));
        }
        List<NoteRect> rects = new();
        if (messages.Count == 0)
        {
            return rects;
        }
        messages = messages.OrderBy(m => m.Tick).ToList();
        double pxPerTick = width / (double)Math.Max(1L, messages[^1].Tick);
        List<int> notes = messages.Where(m => IsNoteOn(m.Message)).Select(m => m.Message.Data1).ToList();
        int lowest = notes.Count == 0 ? 0 : notes.Min();
        // The rows span at least an octave, so a take of one or two notes still draws thin bars.
        double rowHeight = height / (double)Math.Max(12, (notes.Count == 0 ? 0 : notes.Max()) - lowest + 1);

        for (int i = 0; i < messages.Count; i++)
        {
            (long tick, MidiMessage message) = messages[i];
            MidiEventType type = message.Event.EventType;
            double x = tick * pxPerTick;
            if (IsNoteOn(message))
            {
                // The note ends at the next release of the same note and channel, or at the end.
                long end = messages[^1].Tick;
                for (int j = i + 1; j < messages.Count; j++)
                {
                    MidiMessage other = messages[j].Message;
                    if (other.Data1 == message.Data1 && other.Channel == message.Channel && (other.Event.EventType == MidiEventType.NoteOff || other.Event.EventType == MidiEventType.NoteOn))
                    {
                        end = messages[j].Tick;
                        break;
                    }
                }
                double y = height - (message.Data1 - lowest + 1) * rowHeight;
                rects.Add(Figure(message, x, y, Math.Max(2, (end - tick) * pxPerTick), Math.Max(2, rowHeight), NoteBrush));
            }
            else if (type == MidiEventType.ControlChange || type == MidiEventType.NoteAftertouch)
            {
                double barHeight = Math.Max(1, message.Data2 / 127.0 * height);
                rects.Add(Figure(message, Math.Min(x, width - ValueBarWidth), height - barHeight, ValueBarWidth, barHeight, ValueBrush));
            }
        }
        return rects;
    }

    private static bool IsNoteOn(MidiMessage message)
    {
        return message.Event.EventType == MidiEventType.NoteOn && message.Data2 > 0;
    }

    private static NoteRect Figure(MidiMessage source, double x, double y, double w, double h, IBrush fill)
    {
        return new NoteRect
        {
            Body = new Rectangle { Width = w, Height = h, Fill = fill },
            Origin = new Point(x, y),
            Source = source
        };
    }
}
