// Stand-in for At2Tools' logger: writes each entry as a Trace line with its time and level.
using System;
using System.Diagnostics;

namespace At2Tools.Shepherd.Logging
{
    public static class Log
    {
        public static void Info(string message) => Write("INFO", message);

        public static void Error(string message) => Write("ERROR", message);

        public static void Exception(Exception ex) => Write("EXCEPTION", ex.ToString());

        private static void Write(string level, string message)
        {
            Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {message}");
        }
    }
}
