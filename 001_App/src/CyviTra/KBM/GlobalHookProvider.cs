/*
 * Owns the one global input hook of the process. The first call creates it and starts it running;
 * every later caller gets the same hook, so key and mouse listeners share one event source.
 */
using SharpHook;

namespace CyviTra.KBM
{
    public static class GlobalHookProvider
    {
        private static readonly object sync = new();
        private static TaskPoolGlobalHook hook;

        public static TaskPoolGlobalHook GetGlobalHook()
        {
            lock (sync)
            {
                if (hook == null)
                {
                    hook = new TaskPoolGlobalHook();
                    hook.RunAsync();
                }
                return hook;
            }
        }
    }
}
