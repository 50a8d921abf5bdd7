/*
 * Mixes any number of registered sample sources into one float stream and feeds it to a
 * low-latency output engine from a dedicated loop. StreamAudioSource wraps a decoded file,
 * resamples it to 44100 Hz when needed, and removes and disposes itself once a read comes back
 * short. AudioMixer publishes its channel list as an array snapshot that the loop reads without
 * locking. The loop starts the engine while any channel is active and stops it after 30 idle
 * seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using App.Views;
using CyviTra;
using NAudio.Wave;
using Ownaudio.Core;

namespace App.Model;

public class StreamAudioSource: MixerChannel
{
    private ISampleProvider sampleProvider;
    private float volume = 1.0f;

    public readonly AudioFileStream SourceStream;

    public StreamAudioSource(AudioFileStream fileReader)
    {
        SourceStream = fileReader;
        // A file already at 44100 Hz is read directly. Any other rate goes through the WDL
        // resampler targeting AudioMixer.SampleRate, so a 48000 Hz file, for example, is converted
        // to 44100 Hz.
        if (fileReader.WaveFormat.SampleRate == 44100)
        {
            sampleProvider = fileReader.ToSampleProvider();
        }
        else
        {
            sampleProvider = new NAudio.Wave.SampleProviders.WdlResamplingSampleProvider(fileReader, AudioMixer.SampleRate);
        }
        if (sampleProvider.WaveFormat.Channels == 1)
        {
            sampleProvider = new NAudio.Wave.SampleProviders.MonoToStereoSampleProvider(sampleProvider);
        }
    }

    public void Register()
    {
        MainWindow.Current2.AudioRegistry.AddChannel(this);
    }

    /// <summary>
    /// This runs on the playback thread from ReadSamples. The loop tolerates it because
    /// RemoveChannel publishes a new array rather than changing the one being iterated, and this
    /// channel is not read again in that cycle.
    /// </summary>
    public void UnregisterAndClose()
    {
        MainWindow.Current2.AudioRegistry.RemoveChannel(this);
        ((Stream)SourceStream).Dispose();
    }

    /// <summary>
    /// Always true, so while any such source is registered the mixer keeps its engine running and
    /// keeps resetting its idle timer.
    /// </summary>
    public bool IsActive()
    {
        return true;
    }

    public float GetVolume()
    {
        return volume;
    }

    public void SetVolume(float value)
    {
        volume = value;
    }

    public void ReadSamples(float[] buffer, int count)
    {
        // A short read marks the end of the file. The unfilled tail keeps the zeros the mixer
        // wrote before the call: 1500 of 2048 samples returned leaves 548 silent ones.
        if (sampleProvider.Read(buffer, 0, count) < count)
        {
            UnregisterAndClose();
        }
    }
}

public class AudioMixer
{
    public const int ChannelCount = 2;
    public const int SampleRate = 44100;
    public const int BufferSize = 1024;

    private const int IdlePollMilliseconds = 50;
    public static readonly TimeSpan IdleTimeout = TimeSpan.FromSeconds(30);

    public IAudioEngine Engine;
    public AudioConfig Config;
    private bool running;
    private List<MixerChannel> channels = new List<MixerChannel>();
    /// <summary>
    /// Replaced under channelLock on every add or remove. The loop takes one reference per cycle
    /// and never locks.
    /// </summary>
    private MixerChannel[] channelSnapshot = new MixerChannel[0];
    private readonly object channelLock = new object();
    private float[] mixBuffer;
    private float[] channelBuffer;
    private DateTime lastActiveTime = DateTime.Now;

    /// <summary>
    /// If Initialize throws, the exception is printed and construction still completes. Engine,
    /// Config or the buffers may then be null, and the playback loop is not started, because
    /// StartNew is Initialize's last step.
    /// </summary>
    public AudioMixer()
    {
        try
        {
            Initialize();
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
        }
    }

    private void Initialize()
    {
        Engine = AudioEngineFactory.CreateLowLatency();
        Config = new AudioConfig { SampleRate = AudioMixer.SampleRate, Channels = AudioMixer.ChannelCount, BufferSize = AudioMixer.BufferSize };
        Engine.Initialize(Config);

        // Each buffer holds BufferSize × Channels floats, which is 1024 × 2 = 2048 per cycle,
        // about 23 ms at 44100 frames per second.
        mixBuffer = new float[Config.BufferSize * Config.Channels];
        channelBuffer = new float[Config.BufferSize * Config.Channels];

        Task.Factory.StartNew(RunPlaybackLoop);
    }

    public void AddChannel(MixerChannel channel)
    {
        lock (channelLock)
        {
            if (channels.Contains(channel))
            {
                throw new Exception(ResourceKeys.sk());
            }

            channels.Add(channel);
            channelSnapshot = channels.ToArray();
            Logger.A(DebugCategory.VERBOSE, ResourceKeys.sL(), (ResourceKeys.bl(), channel.GetType()));
        }
    }

    public void RemoveChannel(MixerChannel channel)
    {
        lock (channelLock)
        {
            if (channels.Contains(channel))
            {
                channels.Remove(channel);
                channelSnapshot = channels.ToArray();
                Logger.A(DebugCategory.VERBOSE, ResourceKeys.sl(), (ResourceKeys.bl(), channel.GetType()));
            }
        }
    }

    private void RunPlaybackLoop()
    {
        Thread.CurrentThread.Priority = ThreadPriority.Highest;

        while (!MainWindow.IsShuttingDown)
        {
            MixerChannel[] currSources = channelSnapshot;
            bool hasEnabled = false;
            foreach (MixerChannel r in currSources)
            {
                if (r.IsActive())
                {
                    hasEnabled = true;
                    break;
                }
            }

            // The engine starts on the first cycle with any active channel but stops only after
            // IdleTimeout with none. If the last active cycle was at t=0, the stop comes on the
            // first check at or after t=30 s, and from then on the loop sleeps 50 ms between
            // checks.
            if (hasEnabled)
            {
                lastActiveTime = DateTime.Now;
                if (!IsRunning())
                {
                    Engine.Start();
                    SetRunning(true);
                    Logger.A(DebugCategory.VERBOSE, ResourceKeys.sM());
                }
            }
            else if (IsRunning() && DateTime.Now - lastActiveTime >= IdleTimeout)
            {
                Engine.Stop();
                SetRunning(false);
                Logger.A(DebugCategory.VERBOSE, ResourceKeys.sm());
            }

            if (!IsRunning())
            {
                Thread.Sleep(IdlePollMilliseconds);
                continue;
            }

            int bufferCount = Config.BufferSize * Config.Channels;
            Array.Clear(mixBuffer, 0, bufferCount);

            foreach (MixerChannel audioSource in currSources)
            {
                // Every channel in the snapshot is mixed, active or not. Each is read into a
                // cleared scratch buffer, so a short read adds silence rather than the previous
                // channel's samples.
                Array.Clear(channelBuffer, 0, bufferCount);
                audioSource.ReadSamples(channelBuffer, bufferCount);

                for (int p = 0; p < bufferCount; p++)
                {
                    // A plain weighted sum: with volumes 1.0 and 0.5 and samples 0.4 and 0.6, the
                    // output sample is 0.4 + 0.3 = 0.7.
                    mixBuffer[p] += channelBuffer[p] * audioSource.GetVolume();
                }
            }

            Engine.Send(mixBuffer);
        }

        if (IsRunning())
        {
            Engine.Stop();
            Logger.A(DebugCategory.VERBOSE, ResourceKeys.sN());
        }
    }

    public bool IsRunning()
    {
        return running;
    }

    private void SetRunning(bool value)
    {
        running = value;
    }
}
