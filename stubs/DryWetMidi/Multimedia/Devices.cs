/*
 * Stand-in for the MIDI devices of Melanchall.DryWetMidi.Multimedia, as virtual ports in a folder.
 *
 * CYVITRA_MIDI_DIR names the folder; unset (or missing), there are no devices.
 *   <name>.in   an input device <name>: a file or FIFO. Each line written into it is one raw MIDI
 *               message in hex bytes (e.g. "90 3C 64"); once listening, the device raises
 *               EventReceived for it. A plain file is followed from its end, like `tail -f`.
 *   <name>.out  an output device <name>: each event sent is appended to it as such a line.
 * DevicesWatcher raises DeviceAdded/DeviceRemoved when such entries appear in or leave the folder.
 * Devices are equal when they are of the same kind and have the same name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Melanchall.DryWetMidi.Core;

namespace Melanchall.DryWetMidi.Multimedia
{
    public abstract class MidiDevice : IDisposable
    {
        internal const string FolderVariable = "CYVITRA_MIDI_DIR";

        protected MidiDevice(string path)
        {
            FilePath = path;
            Name = Path.GetFileNameWithoutExtension(path);
        }

        public string Name { get; }

        internal string FilePath { get; }

        public abstract void Dispose();

        public override bool Equals(object obj) => obj is MidiDevice other && other.GetType() == GetType() && other.Name == Name;
        public override int GetHashCode() => HashCode.Combine(GetType(), Name);
        public override string ToString() => Name;

        internal static string Folder()
        {
            string folder = Environment.GetEnvironmentVariable(FolderVariable);
            return string.IsNullOrEmpty(folder) || !Directory.Exists(folder) ? null : folder;
        }

        internal static IEnumerable<string> Entries(string extension)
        {
            string folder = Folder();
            return folder == null ? Enumerable.Empty<string>() : Directory.GetFiles(folder, "*" + extension).Order(StringComparer.Ordinal);
        }
    }

    public sealed class MidiEventReceivedEventArgs : EventArgs
    {
        public MidiEventReceivedEventArgs(MidiEvent midiEvent)
        {
            Event = midiEvent;
        }

        public MidiEvent Event { get; }
    }

    public sealed class InputDevice : MidiDevice
    {
        private Thread listener;
        private bool isFifo;
        private volatile bool disposed;

        private InputDevice(string path)
            : base(path)
        {
        }

        public event EventHandler<MidiEventReceivedEventArgs> EventReceived;

        public static ICollection<InputDevice> GetAll() => MidiDevice.Entries(".in").Select(p => new InputDevice(p)).ToList();

        internal static InputDevice At(string path) => new InputDevice(path);

        public void StartEventsListening()
        {
            ObjectDisposedException.ThrowIf(disposed, this);
            if (listener != null)
            {
                return;
            }
            // Read and write access: a FIFO then opens at once and never reports end of file, and
            // Dispose can wake the read.
            FileStream stream = new FileStream(FilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            isFifo = !stream.CanSeek;
            if (!isFifo)
            {
                stream.Seek(0, SeekOrigin.End);
            }
            listener = new Thread(() => Listen(stream)) { IsBackground = true, Name = "MIDI input " + Name };
            listener.Start();
        }

        private void Listen(FileStream stream)
        {
            using StreamReader reader = new StreamReader(stream);
            while (!disposed)
            {
                string line = reader.ReadLine();
                if (line == null)
                {
                    // End of a plain file: wait for more to be appended.
                    Thread.Sleep(20);
                    continue;
                }
                if (disposed)
                {
                    break;
                }
                MidiEvent midiEvent;
                try
                {
                    string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    midiEvent = RawMessages.ToEvent(parts.Select(b => byte.Parse(b, NumberStyles.HexNumber)).ToArray());
                }
                catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentOutOfRangeException)
                {
                    Console.Error.WriteLine("MIDI input " + Name + ": ignored line '" + line + "': " + ex.Message);
                    continue;
                }
                if (midiEvent != null)
                {
                    EventReceived?.Invoke(this, new MidiEventReceivedEventArgs(midiEvent));
                }
            }
        }

        public override void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            Thread thread = listener;
            if (thread == null || thread == Thread.CurrentThread)
            {
                return;
            }
            // A FIFO read blocks until a line comes: write an empty one to wake it.
            if (isFifo)
            {
                try
                {
                    using FileStream wake = new FileStream(FilePath, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
                    wake.WriteByte((byte)'\n');
                }
                catch (IOException)
                {
                }
            }
            thread.Join(1000);
        }
    }

    public sealed class OutputDevice : MidiDevice
    {
        private static readonly object WriteLock = new object();

        private OutputDevice(string path)
            : base(path)
        {
        }

        public static ICollection<OutputDevice> GetAll() => MidiDevice.Entries(".out").Select(p => new OutputDevice(p)).ToList();

        internal static OutputDevice At(string path) => new OutputDevice(path);

        public void SendEvent(MidiEvent midiEvent)
        {
            string line = string.Join(" ", RawMessages.ToBytes(midiEvent).Select(b => b.ToString("X2"))) + "\n";
            lock (WriteLock)
            {
                File.AppendAllText(FilePath, line);
            }
        }

        public override void Dispose()
        {
        }
    }

    public sealed class DeviceAddedRemovedEventArgs : EventArgs
    {
        public DeviceAddedRemovedEventArgs(MidiDevice device)
        {
            Device = device;
        }

        public MidiDevice Device { get; }
    }

    public sealed class DevicesWatcher
    {
        private static readonly Lazy<DevicesWatcher> instance = new Lazy<DevicesWatcher>(() => new DevicesWatcher());
        private readonly FileSystemWatcher watcher;

        private DevicesWatcher()
        {
            string folder = MidiDevice.Folder();
            if (folder == null)
            {
                return;
            }
            watcher = new FileSystemWatcher(folder);
            watcher.Filters.Add("*.in");
            watcher.Filters.Add("*.out");
            watcher.Created += (sender, e) => Raise(DeviceAdded, e.FullPath);
            watcher.Deleted += (sender, e) => Raise(DeviceRemoved, e.FullPath);
            watcher.Renamed += (sender, e) =>
            {
                Raise(DeviceRemoved, e.OldFullPath);
                Raise(DeviceAdded, e.FullPath);
            };
            watcher.EnableRaisingEvents = true;
        }

        public static DevicesWatcher Instance => instance.Value;

        public event EventHandler<DeviceAddedRemovedEventArgs> DeviceAdded;
        public event EventHandler<DeviceAddedRemovedEventArgs> DeviceRemoved;

        private void Raise(EventHandler<DeviceAddedRemovedEventArgs> handler, string path)
        {
            MidiDevice device = Path.GetExtension(path) switch
            {
                ".in" => InputDevice.At(path),
                ".out" => OutputDevice.At(path),
                _ => null
            };
            if (device != null)
            {
                handler?.Invoke(this, new DeviceAddedRemovedEventArgs(device));
            }
        }
    }
}
