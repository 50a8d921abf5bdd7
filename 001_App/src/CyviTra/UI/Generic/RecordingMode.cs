/*
 * Which input sources a recorder listens to: all of them, or only MIDI, OSC or keys.
 */
namespace CyviTra.UI.Generic
{
    public enum RecordingMode { All, MIDI, OSC, Key }
}
