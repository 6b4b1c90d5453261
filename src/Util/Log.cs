using System;

namespace Flare_Target_Spreadsheets.Util
{
    /// <summary>
    /// The program's log. The program runs in a console, so each entry is printed there with its
    /// kind: an event is something done, a note something worth a look, an error something failed.
    /// </summary>
    public static class Log
    {
        private static readonly object _lock = new object();

        public static void LogEvent(string text)
        {
            Write("Event", text);
        }

        public static void LogNote(string text)
        {
            Write("Note", text);
        }

        public static void LogError(string text)
        {
            Write("Error", text);
        }

        private static void Write(string kind, string text)
        {
            // Builds report from several threads at once, so whole lines are written under a lock.
            lock (_lock)
            {
                Console.WriteLine("[" + kind + "] " + text);
            }
        }
    }
}
