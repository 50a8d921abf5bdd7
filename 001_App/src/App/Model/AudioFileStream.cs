/*
 * A decoded audio file read as float samples, for StreamAudioSource: NAudio's AudioFileReader,
 * which is both a WaveStream and a sample provider.
 */
using NAudio.Wave;

namespace App.Model;

public class AudioFileStream : AudioFileReader
{
    public AudioFileStream(string fileName) : base(fileName)
    {
    }
}
