/*
 * Writes categorised log lines. Each line carries the time, its category, the message and any
 * key/value pairs, goes to the console and is handed to every listener of LineLogged, which is
 * how debug log sessions follow the log. A and Log are the same call under two names.
 */
using System;
using System.Linq;
using CyviTra;

namespace A
{
    public static partial class Logger
    {
        /// <summary>
        /// Raised on the logging thread for every line, with its category.
        /// </summary>
        public static event Action<DebugCategory, string> LineLogged;

        public static void Log(DebugCategory category, string message) => Write(category, message);

        public static void Log(DebugCategory category, string message, Exception exception) => Write(category, message + Environment.NewLine + exception);

        public static void Log(DebugCategory category, string message, params (string, object)[] values) =>
            Write(category, message + string.Concat(values.Select(v => " " + v.Item1 + "=" + v.Item2)));

        public static void A(DebugCategory category, string message) => Log(category, message);

        public static void A(DebugCategory category, string message, Exception exception) => Log(category, message, exception);

        public static void A(DebugCategory category, string message, params (string, object)[] values) => Log(category, message, values);

        /// <summary>
        /// Starts a session that collects the lines logged from now on.
        /// </summary>
        public static LogSession DebugLog() => new LogSession();

        private static void Write(DebugCategory category, string message)
        {
            string line = DateTime.Now.ToString("HH:mm:ss.fff") + " [" + category + "] " + message;
            Console.WriteLine(line);
            LineLogged?.Invoke(category, line);
        }
    }
}
