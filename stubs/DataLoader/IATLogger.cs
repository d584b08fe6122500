// Stand-in for the outside DataLoader library (Microsoft.Office.BigData.DataLoader), which cannot
// be had here. It has only the members that DBATelemetryManager uses.
namespace Microsoft.Office.BigData.DataLoader
{
    using System.Collections.Generic;

    /// <summary>
    /// Takes the events of DBATelemetryManager.
    /// </summary>
    public interface IATLogger
    {
        void LogInfo(string eventName, string id, IDictionary<string, object> fields);
    }
}
