namespace Microsoft.Applications.Telemetry
{
    using Microsoft.Applications.Telemetry.DataModels;

    /// <summary>
    /// Implementation of IRecordSink. Wraps StaticTelemetryManager.SendRecord().
    /// </summary>
    internal class RecordSink : IRecordSink
    {
        /// <summary>
        /// Sends the specified Record.
        /// </summary>
        /// <param name="r">Telemetry record to be sent.</param>
        /// <param name="tenantToken">Tenant Token the record should be sent with.</param>
        public void SendRecord(Record r, string tenantToken = null)
        {
            // Explicitly using tenantToken if provided
            if (!string.IsNullOrEmpty(tenantToken))
            {
                // An empty string is treated like null. It falls back to the default token rather
                // than sending with an empty one.
                StaticTelemetryManager.SendRecordWithToken(r, tenantToken);
            }
            else
            {
                // Otherwise, use either user-set tenant token or compiled-in tenant token
                StaticTelemetryManager.SendRecord(r);
            }
        }
    }
}
