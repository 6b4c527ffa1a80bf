using System;

namespace SelmeNex.DeviceCheck
{
    /// <summary>
    /// Writes one line per entry, with time and level, to standard output.
    /// </summary>
    public static class Logger
    {
        public static void LogInfo(string text)
        {
            Write("INFO", text);
        }

        /// <summary>
        /// Returns the text it was given, for the error box and the page's rejection.
        /// </summary>
        public static string LogError(string text, Exception exception = null)
        {
            Write("ERROR", exception == null ? text : $"{text} ({exception})");
            return text;
        }

        private static void Write(string level, string text)
        {
            Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {level} {text}");
        }
    }
}
