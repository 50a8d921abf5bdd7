/*
 * One input of the AudioMixer. ReadSamples adds the channel's next count interleaved stereo
 * samples into a buffer the mixer has already cleared; the mixer scales them by GetVolume.
 */
namespace App.Model;

public interface MixerChannel
{
    bool IsActive();

    float GetVolume();

    void SetVolume(float value);

    void ReadSamples(float[] buffer, int count);
}
