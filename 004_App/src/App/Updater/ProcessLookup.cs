/*
 * Looks up running processes by id or by name, returning null instead of throwing when nothing
 * matches.
 */
using System.Diagnostics;

namespace App.Updater;

public static class ProcessLookup
{
    /// <summary>
    /// Gets a process from its process identifier.
    /// </summary>
    /// <param name="pid">The process identifier.</param>
    /// <returns>A process that corresponds to <paramref name="pid" />; or <see langword="null" /> if no such process could be found.</returns>
    public static Process? FindProcessById(int pid)
    {
        // Any exception from the id lookup, such as for an id with no running process, is
        // swallowed and turned into null.
        try
        {
            return Process.GetProcessById(pid);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Gets the first process with a matching name.
    /// </summary>
    /// <param name="name">The process name.</param>
    /// <returns>A process that corresponds to <paramref name="name" />; or <see langword="null" /> if no such process could be found.</returns>
    public static Process? FindProcessByName(string name)
    {
        foreach (var process in Process.GetProcesses())
        {
            // The name must match exactly, case included, and the first match in enumeration order
            // is returned; a name that matches more than one process gives whichever comes first.
            if (process.ProcessName == name)
            {
                return process;
            }
        }
        return null;
    }
}
