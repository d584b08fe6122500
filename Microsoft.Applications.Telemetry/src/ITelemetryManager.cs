/*
 * Declares the sending side of telemetry. It exposes the settings, returns two event objects, and
 * sends one record or many, with the default tenant token or a given one. It also waits for
 * records to be sent, and it is disposed of as an IDisposable.
 */
namespace Microsoft.Applications.Telemetry
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Applications.Telemetry.DataModels;
    using Microsoft.Applications.Telemetry.Events;
    using Microsoft.Applications.Telemetry.Settings;

    /// <summary>
    /// Sends records to the collector.
    /// </summary>
    public interface ITelemetryManager : IDisposable
    {
        TelemetryManagerSettings Settings { get; }

        TelemetryEvents GetTelemetryEvents();

        TelemetryManagerEvents GetTelemetryManagerEvents();

        void SendRecord(Record record);

        void SendRecords(IEnumerable<Record> records);

        void SendRecordWithToken(Record record, string tenantToken);

        void SendRecordsWithToken(IEnumerable<Record> records, string tenantToken);

        void WaitUntilAllRecordsAreSent();
    }
}
