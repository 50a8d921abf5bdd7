/*
 * The built-in instrument. HandleEvent starts a decaying tone for each NoteOn and lets it fade out
 * quickly on its NoteOff (or a NoteOn of velocity 0); the AudioMixer pulls the tones through
 * ReadSamples. The synth joins the mixer on its first event, and its volume is the
 * InstrumentVolume setting (0 to 100).
 */
using App.Views;
using Melanchall.DryWetMidi.Core;

namespace App.Model;

public class SampleSynth : MixerChannel
{
    // Per-sample level factors: a held tone halves every second, a released one every 50 ms.
    private const float HoldDecay = 0.9999843f;
    private const float ReleaseDecay = 0.999686f;

    private class Voice
    {
        public int Note;
        public int Channel;
        public double Phase;
        public double Step;
        public float Level;
        public bool Released;
    }

    private readonly List<Voice> voices = new List<Voice>();
    private bool registered;

    public void HandleEvent(MidiMessage message)
    {
        MidiEventType type = message.Event.EventType;
        lock (voices)
        {
            if (type == MidiEventType.NoteOn && message.Data2 > 0)
            {
                double frequency = 440.0 * Math.Pow(2.0, (message.Data1 - 69) / 12.0);
                voices.Add(new Voice { Note = message.Data1, Channel = message.Channel, Step = 2.0 * Math.PI * frequency / AudioMixer.SampleRate, Level = message.Data2 / 127f * 0.3f });
            }
            else if (type == MidiEventType.NoteOn || type == MidiEventType.NoteOff)
            {
                foreach (Voice v in voices.Where(v => v.Note == message.Data1 && v.Channel == message.Channel))
                {
                    v.Released = true;
                }
            }
            if (registered)
            {
                return;
            }
            registered = true;
        }
        MainWindow.Current2.AudioRegistry.AddChannel(this);
    }

    public bool IsActive()
    {
        lock (voices)
        {
            return voices.Count > 0;
        }
    }

    public float GetVolume()
    {
        return SettingsManager.CurrentSettings.InstrumentVolume / 100f;
    }

    public void SetVolume(float value)
    {
        SettingsManager.CurrentSettings.InstrumentVolume = (int)Math.Round(value * 100f);
    }

    public void ReadSamples(float[] buffer, int count)
    {
        lock (voices)
        {
            for (int i = 0; i + 1 < count; i += 2)
            {
                float sum = 0f;
                foreach (Voice v in voices)
                {
                    sum += (float)Math.Sin(v.Phase) * v.Level;
                    v.Phase = (v.Phase + v.Step) % (2.0 * Math.PI);
                    v.Level *= v.Released ? ReleaseDecay : HoldDecay;
                }
                buffer[i] += sum;
                buffer[i + 1] += sum;
            }
            voices.RemoveAll(v => v.Level < 0.0005f);
        }
    }
}
