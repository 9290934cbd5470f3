// Stand-in for the vendor's logging library: Logger appends timestamped lines to IOManager.log in the
// temp folder, and AddToLog is only the marker attribute (the weaver that reads it is not served).
using System;
using System.IO;

/// <summary>
/// Marks a method or constructor for call logging.
/// </summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
public sealed class AddToLogAttribute : Attribute
{
}

namespace MLFrameWork
{
    public static class Logger
    {
        static readonly object fileLock = new object();

        static readonly string logFile = Path.Combine(Path.GetTempPath(), "IOManager.log");

        public static void Info(string message) => Write("INFO", message);

        public static void Exception(Exception ex) => Write("EXCEPTION", ex.ToString());

        public static void Exception(string message) => Write("EXCEPTION", message);

        public static void Exception(Exception ex, string message) => Write("EXCEPTION", message + Environment.NewLine + ex);

        static void Write(string level, string message)
        {
            lock (fileLock)
            {
                File.AppendAllText(logFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}");
            }
        }
    }
}
