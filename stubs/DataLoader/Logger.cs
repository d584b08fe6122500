// Stand-in for the outside DataLoader library (Microsoft.Office.BigData.DataLoader), which cannot
// be had here. It has only the members that DBATelemetryManager uses.
namespace Microsoft.Office.BigData.DataLoader
{
    using System;

    public enum LogLevel
    {
        Warn
    }

    /// <summary>
    /// Writes each message on standard error.
    /// </summary>
    public static class Logger
    {
        public static void Log(LogLevel level, string message)
        {
            Console.Error.WriteLine(message);
        }
    }
}
