// Stand-in for the outside DataLoader library (Microsoft.Office.BigData.DataLoader), which cannot
// be had here. It has only the members that DBATelemetryManager uses.
namespace Microsoft.Office.BigData.DataLoader.Services
{
    using System.Web.Script.Serialization;

    /// <summary>
    /// Writes an object as JSON text on one line.
    /// </summary>
    public class JsonSerializer
    {
        public string Serialize(object value)
        {
            return new JavaScriptSerializer().Serialize(value);
        }
    }
}
