/*
 * Stand-in for SharpHook's global hook and event simulator. TaskPoolGlobalHook reads one event a
 * line from the file or FIFO named by CYVITRA_HOOK_EVENTS (a file is followed as it grows, a FIFO
 * is kept open across writers) and raises KeyPressed/KeyReleased/MousePressed/MouseReleased in line
 * order on its reader thread. EventSimulator appends each simulated event, in the same line form,
 * to the file named by CYVITRA_HOOK_OUTPUT (dropped when unset); simulated events never reach the
 * hook. Line forms: "press VcA", "release VcA", "mousepress Button1 [x y]",
 * "mouserelease Button1 [x y]", "move x y", "wheel n".
 */
using SharpHook.Data;
using SharpHook.Native;

namespace SharpHook;

public class KeyboardHookEventArgs : EventArgs
{
    public KeyboardEventData Data { get; init; }
    public bool IsEventSimulated { get; init; }
}

public class MouseHookEventArgs : EventArgs
{
    public MouseEventData Data { get; init; }
    public bool IsEventSimulated { get; init; }
}

public class TaskPoolGlobalHook : IDisposable
{
    public event EventHandler<KeyboardHookEventArgs> KeyPressed;
    public event EventHandler<KeyboardHookEventArgs> KeyReleased;
    public event EventHandler<MouseHookEventArgs> MousePressed;
    public event EventHandler<MouseHookEventArgs> MouseReleased;

    private readonly CancellationTokenSource stop = new();

    public bool IsRunning { get; private set; }

    /// <summary>Runs until disposed, raising one event for each line read from CYVITRA_HOOK_EVENTS.</summary>
    public Task RunAsync()
    {
        IsRunning = true;
        string path = Environment.GetEnvironmentVariable(EventLine.InputVariable);
        return Task.Factory.StartNew(() =>
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    stop.Token.WaitHandle.WaitOne();
                    return;
                }
                EventLine.Follow(path, Raise, stop.Token);
            }
            finally { IsRunning = false; }
        }, TaskCreationOptions.LongRunning);
    }

    private void Raise(EventLine e)
    {
        switch (e.Kind)
        {
            case EventLine.Press: KeyPressed?.Invoke(this, new KeyboardHookEventArgs { Data = new() { KeyCode = e.Key } }); break;
            case EventLine.Release: KeyReleased?.Invoke(this, new KeyboardHookEventArgs { Data = new() { KeyCode = e.Key } }); break;
            case EventLine.MousePress: MousePressed?.Invoke(this, new MouseHookEventArgs { Data = new() { Button = e.Button, X = e.X, Y = e.Y } }); break;
            case EventLine.MouseRelease: MouseReleased?.Invoke(this, new MouseHookEventArgs { Data = new() { Button = e.Button, X = e.X, Y = e.Y } }); break;
        }
    }

    public void Dispose() => stop.Cancel();
}

public class EventSimulator
{
    public void SimulateKeyPress(KeyCode keyCode) => EventLine.Write(EventLine.Press + " " + keyCode);

    public void SimulateKeyRelease(KeyCode keyCode) => EventLine.Write(EventLine.Release + " " + keyCode);

    public void SimulateMousePress(MouseButton button) => EventLine.Write(EventLine.MousePress + " " + button);

    public void SimulateMouseRelease(MouseButton button) => EventLine.Write(EventLine.MouseRelease + " " + button);

    public void SimulateMouseMovement(short x, short y) => EventLine.Write(EventLine.Move + " " + x + " " + y);

    public void SimulateMouseWheel(short rotation) => EventLine.Write(EventLine.Wheel + " " + rotation);
}
