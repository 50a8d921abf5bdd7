/*
 * Plays samples from an MP3 reader one at a time, applying a volume and a fade level to each.
 * Playback position is counted in samples. The first 50,000 samples are decoded once into a fixed
 * buffer. Later positions are served from a 20,000-sample window, which is reloaded by seeking the
 * reader whenever the position passes its end. Restart, FadeOut and EnableLoop only set flags and
 * levels, and ReadSample changes the fade by one step for each sample it returns. fadeLevel starts
 * at 0, so output stays silent until Restart fades in or FadeOut sets the level to 1.
 */
using System;
using Melanchall.DryWetMidi.Common;
using NAudio.Wave;

namespace App.Model
{
    public class BufferedMp3Reader
    {
        /// <summary>
        /// Fade change per sample read, so a full fade from 0 to 1 or back takes 1,000 samples.
        /// </summary>
        public const double FadeStep = 0.001;
        public const int PrimaryBufferSize = 50000;
        public const int SecondaryBufferSize = 20000;
        private int startPosition;
        private Mp3FileReaderBase reader;
        private int secondaryBufferStart;
        /// <summary>
        /// Reader length in bytes divided by bytes per sample of the reader's wave format. For a
        /// 16-bit format, 1,000,000 bytes gives 500,000 samples.
        /// </summary>
        public readonly int TotalSamples;
        private int position;
        private bool fadingOut;
        private bool fadingIn;
        private double fadeLevel;
        private bool looping;

        public double GetVolume()
        {
            return volume;
        }

        private void SetVolume(double value)
        {
            volume = value;
        }

        private float[] primaryBuffer = new float[PrimaryBufferSize];
        private float[] secondaryBuffer = new float[SecondaryBufferSize];
        /// <summary>
        /// Each sample is multiplied by both volume and fadeLevel. A sample of 0.8 at volume 0.5
        /// and fade 0.25 comes out as 0.1.
        /// </summary>
        private double volume = .5;
        private double loopVolume = .5;
        public BufferedMp3Reader(int start, Mp3FileReaderBase mp3Reader)
        {
            startPosition = start;
            reader = mp3Reader;


            ISampleProvider sampleProvider = reader.ToSampleProvider();
            TotalSamples = (int)mp3Reader.Length / (reader.WaveFormat.BitsPerSample / 8);
            sampleProvider.Read(primaryBuffer, 0, Math.Min(TotalSamples, PrimaryBufferSize));
        }

        /// <summary>
        /// Returns true if has not played all audio or is playing an infinite looped stream.
        /// </summary>
        public bool HasSamplesLeft()
        {
            // Stays true during a loop or while a fade-out still has level left. It turns false
            // once the position is past the end or a non-looping fade-out reaches 0.
            return position <= TotalSamples && (fadingOut == false || looping || fadeLevel > 0);
        }

        public float ReadSample()
        {
            int index = position;
            position++;
            if (fadingOut)
            {
                fadeLevel -= FadeStep;
                // While looping, reaching the end of the fade or the end of the data restarts
                // playback at loopVolume. The sample returned here is read from index 0.
                if (looping && (fadeLevel <= 0 || index >= TotalSamples))
                {
                    index = 0;
                    Restart(loopVolume);
                }
            }

            if (fadingIn)
            {
                fadeLevel += FadeStep;
                // A finished fade-in also clears looping.
                if (fadeLevel >= 1)
                {
                    looping = false;
                    fadingIn = false;
                }
            }

            // Example: index 60,000 with secondaryBufferStart 50,000 reads
            // secondaryBuffer[10,000]. Index 70,000 reloads the window to start at 70,000.
            if (index < PrimaryBufferSize)
            {
                return (float)(primaryBuffer[index] * GetVolume() * fadeLevel);
            }
            else
            {
                if (index >= (secondaryBufferStart + SecondaryBufferSize))
                {
                    LoadSecondaryBuffer(index);
                }
                return (float)((secondaryBuffer[index - secondaryBufferStart]) * GetVolume() * fadeLevel);
            }
        }

        private void LoadSecondaryBuffer(int startIndex)
        {
            secondaryBufferStart = startIndex;
            // Converts the sample index back to a byte offset so the reader can seek before
            // decoding the new window.
            reader.Position = secondaryBufferStart * (reader.WaveFormat.BitsPerSample / 8);
            reader.ToSampleProvider().Read(secondaryBuffer, 0, Math.Min(TotalSamples - startIndex, SecondaryBufferSize));
        }

        // Instantly begin fading out.
        public void FadeOut()
        {
            fadingOut = true;
            fadeLevel = 1;
        }

        /// <summary>
        /// Restart the stream from its start position, fading in at the given volume.
        /// </summary>
        /// <param name="newVolume">The volume to play at.</param>
        public void Restart(double newVolume)
        {
            fadingIn = true;
            fadingOut = false;
            looping = false;
            // Playback starts again from startPosition at fade level 0 and ramps up over the next
            // 1,000 reads.
            fadeLevel = 0;
            SetVolume(newVolume);
            secondaryBufferStart = 0;
            position = (int)startPosition;
        }

        /// <summary>
        /// Instantly begin looping stream.
        /// </summary>
        public void EnableLoop(double restartVolume)
        {
            // Sets the fade-out flag without resetting fadeLevel, so the fade continues down from
            // its current level before the loop restarts.
            loopVolume = restartVolume;
            looping = true;
            fadingOut = true;
        }
    }

}
