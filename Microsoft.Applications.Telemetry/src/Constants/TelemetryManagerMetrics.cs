/*
 * Names the internal counters and latency and size measures that the telemetry manager keeps about
 * records it adds, drops, sends, fails to send and retries.
 */
namespace Microsoft.Applications.Telemetry.Constants
{
    /// <summary>
    /// Internal KPIs of the telemetry manager.
    /// </summary>
    internal enum TelemetryManagerMetrics
    {
        RecordsAddedByClientCount,
        RecordsDroppedByClientCount,
        RecordsSentCount,
        RecordsFailedToSendCount,
        RetriesCount,
        TotalCaughtExceptionsCount,
        RequestSizeInBytes,
        NetworkTransmissionLatencyInMs,
        SendingToCollectorTotalLatencyInMs
    }
}
