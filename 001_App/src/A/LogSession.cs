/*
 * A live view of the log: from its start until Stop it keeps every line logged under one of its
 * categories and raises Updated after each one. The category list can be changed while it runs.
 */
using System;
using System.Collections.Generic;
using CyviTra;

namespace A
{
    public partial class LogSession
    {
        public List<DebugCategory> Categories { get; set; } = new List<DebugCategory>();

        public EventHandler Updated;

        private readonly List<string> lines = new List<string>();

        public LogSession()
        {
            Logger.LineLogged += OnLineLogged;
        }

        public void Stop()
        {
            Logger.LineLogged -= OnLineLogged;
        }

        /// <summary>
        /// A copy of the lines kept so far, safe to read while lines are still logged.
        /// </summary>
        public List<string> GetLines()
        {
            lock (lines)
            {
                return new List<string>(lines);
            }
        }

        private void OnLineLogged(DebugCategory category, string line)
        {
            if (!Categories.Contains(category))
            {
                return;
            }
            lock (lines)
            {
                lines.Add(line);
            }
            Updated?.Invoke(this, EventArgs.Empty);
        }
    }
}
