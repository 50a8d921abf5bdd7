/*
 * Stand-in for the OwnAudio output engine (Ownaudio.Core; NuGet does not serve it). The engine
 * takes the mixed interleaved float samples and writes them as 16-bit PCM to the WAV file named
 * by the CYVITRA_AUDIO_WAV environment variable, or drops them when it is unset. Send blocks until
 * the samples' play time has come, as a sound card would, so the caller's loop runs in real time.
 * The file is created at the first Start of the process and its header is kept valid after every
 * Send, so it can be read while the program runs.
 */
using System.Diagnostics;
using System.Text;

namespace Ownaudio.Core
{
    public class AudioConfig
    {
        public int SampleRate { get; set; }
        public int Channels { get; set; }
        public int BufferSize { get; set; }
    }

    public interface IAudioEngine
    {
        int Initialize(AudioConfig config);
        int Start();
        int Stop();
        void Send(Span<float> samples);
    }

    public static class AudioEngineFactory
    {
        public const string WavFileVariable = "CYVITRA_AUDIO_WAV";

        public static IAudioEngine CreateLowLatency()
        {
            return new WavFileEngine(Environment.GetEnvironmentVariable(WavFileVariable));
        }
    }

    internal class WavFileEngine : IAudioEngine
    {
        private readonly string path;
        private AudioConfig config;
        private FileStream file;
        private long dataBytes;
        private readonly Stopwatch clock = new Stopwatch();
        private long framesSent;

        public WavFileEngine(string path)
        {
            this.path = string.IsNullOrEmpty(path) ? null : path;
        }

        public int Initialize(AudioConfig config)
        {
            this.config = config;
            return 0;
        }

        public int Start()
        {
            if (path != null && file == null)
            {
                file = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read);
                WriteHeader();
            }
            framesSent = 0;
            clock.Restart();
            return 0;
        }

        public int Stop()
        {
            clock.Stop();
            file?.Flush();
            return 0;
        }

        public void Send(Span<float> samples)
        {
            if (file != null)
            {
                byte[] pcm = new byte[samples.Length * 2];
                for (int i = 0; i < samples.Length; i++)
                {
                    short s = (short)(Math.Clamp(samples[i], -1f, 1f) * short.MaxValue);
                    pcm[2 * i] = (byte)s;
                    pcm[2 * i + 1] = (byte)(s >> 8);
                }
                file.Seek(0, SeekOrigin.End);
                file.Write(pcm);
                dataBytes += pcm.Length;
                WriteHeader();
            }
            framesSent += samples.Length / Math.Max(1, config.Channels);
            // Waits until the wall clock reaches the end of what has been sent so far.
            double due = framesSent * 1000.0 / config.SampleRate - clock.Elapsed.TotalMilliseconds;
            if (due > 0)
            {
                Thread.Sleep((int)due);
            }
        }

        private void WriteHeader()
        {
            int channels = config.Channels;
            int rate = config.SampleRate;
            using var w = new BinaryWriter(new MemoryStream());
            w.Write(Encoding.ASCII.GetBytes("RIFF"));
            w.Write((int)(36 + dataBytes));
            w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            w.Write(16);
            w.Write((short)1);
            w.Write((short)channels);
            w.Write(rate);
            w.Write(rate * channels * 2);
            w.Write((short)(channels * 2));
            w.Write((short)16);
            w.Write(Encoding.ASCII.GetBytes("data"));
            w.Write((int)dataBytes);
            file.Seek(0, SeekOrigin.Begin);
            file.Write(((MemoryStream)w.BaseStream).ToArray());
            file.Flush();
        }
    }
}
