// Stand-in for the outside DataLoader library (Microsoft.Office.BigData.DataLoader), which cannot
// be had here. It has only the members that DBATelemetryManager uses.
namespace Microsoft.Office.BigData.DataLoader.Services
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Writes each event as one JSON line, made by the given serializer, on standard output.
    /// </summary>
    public class DBAServiceDependentLogger<T> : IATLogger
    {
        private readonly JsonSerializer _serializer;

        public DBAServiceDependentLogger(JsonSerializer serializer)
        {
            _serializer = serializer;
        }

        public void LogInfo(string eventName, string id, IDictionary<string, object> fields)
        {
            Console.Out.WriteLine(_serializer.Serialize(new Dictionary<string, object>
            {
                { "eventName", eventName },
                { "id", id },
                { "fields", fields }
            }));
        }
    }
}
