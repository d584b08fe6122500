namespace Microsoft.Applications.Telemetry
{
    using Microsoft.Applications.Telemetry.DataModels;

    /// <summary>
    /// Where the loggers hand their records.
    /// </summary>
    internal interface IRecordSink
    {
        void SendRecord(Record r, string tenantToken = null);
    }
}
