/*
 * Text line form of the stand-in hook's events (see Hook.cs): parsing the lines the hook reads from
 * CYVITRA_HOOK_EVENTS, following that file or FIFO, and appending simulated events to
 * CYVITRA_HOOK_OUTPUT. Key codes and buttons are enum names or numbers.
 */
using System.Text;
using SharpHook.Data;

namespace SharpHook.Native;

internal class EventLine
{
    public const string InputVariable = "CYVITRA_HOOK_EVENTS";
    public const string OutputVariable = "CYVITRA_HOOK_OUTPUT";
    public const string Press = "press", Release = "release", MousePress = "mousepress", MouseRelease = "mouserelease", Move = "move", Wheel = "wheel";

    public string Kind;
    public KeyCode Key;
    public MouseButton Button;
    public short X, Y;

    private static readonly object writeLock = new();

    /// <summary>Parses "verb arg [x y]"; returns null for a blank or unreadable line.</summary>
    public static EventLine Parse(string line)
    {
        string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length < 2)
        {
            return null;
        }
        EventLine e = new() { Kind = parts[0].ToLowerInvariant() };
        bool ok = e.Kind switch
        {
            Press or Release => Enum.TryParse(parts[1], true, out e.Key),
            MousePress or MouseRelease => Enum.TryParse(parts[1], true, out e.Button),
            _ => false
        };
        if (parts.Length >= 4)
        {
            short.TryParse(parts[2], out e.X);
            short.TryParse(parts[3], out e.Y);
        }
        return ok ? e : null;
    }

    /// <summary>Reads lines from a file or FIFO until cancelled, waiting for more at its end.</summary>
    public static void Follow(string path, Action<EventLine> handle, CancellationToken token)
    {
        using FileStream stream = new(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        byte[] buffer = new byte[4096];
        StringBuilder pending = new();
        while (!token.IsCancellationRequested)
        {
            int read = stream.Read(buffer, 0, buffer.Length);
            if (read == 0)
            {
                token.WaitHandle.WaitOne(50);
                continue;
            }
            pending.Append(Encoding.UTF8.GetString(buffer, 0, read));
            string text = pending.ToString();
            int end = text.LastIndexOf('\n');
            if (end < 0)
            {
                continue;
            }
            pending.Clear().Append(text[(end + 1)..]);
            foreach (string line in text[..end].Split('\n'))
            {
                EventLine e = Parse(line);
                if (e != null)
                {
                    handle(e);
                }
            }
        }
    }

    /// <summary>Appends one line to CYVITRA_HOOK_OUTPUT, if set.</summary>
    public static void Write(string line)
    {
        string path = Environment.GetEnvironmentVariable(OutputVariable);
        if (string.IsNullOrEmpty(path))
        {
            return;
        }
        lock (writeLock)
        {
            File.AppendAllText(path, line + "\n");
        }
    }
}
