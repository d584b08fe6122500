namespace Microsoft.Applications.Telemetry
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using Microsoft.Applications.Telemetry.DataModels;
    using Microsoft.Applications.Telemetry.Diagnostics;
    using Microsoft.Applications.Telemetry.External;
    using Microsoft.Applications.Telemetry.Settings;
    using Microsoft.Applications.Telemetry.Events;
    using Microsoft.Office.BigData.DataLoader;
    using Microsoft.Office.BigData.DataLoader.Services;

    /// <summary>
    /// DBA Telemetry Manager
    /// </summary>
    public class DBATelemetryManager : ITelemetryManager, IDisposable
    {
        private readonly TelemetryManagerEvents _internalEvents;
        private readonly TelemetryEvents _publicEvents;

        private AllTelemetryManagerCounters _counters;
        private IATLogger _dbalogger;

        /// <summary>
        /// Initializes a new instance of the <see cref="DBATelemetryManager"/> class.
        /// </summary>
        /// <param name="settings">DBA Telemetry Manager Settings.</param>
        public DBATelemetryManager(TelemetryManagerSettings settings)
        {
            Trace.TraceInformation("Starting {0}", "DBATelemetryManager constructor");
            // Settings is kept by reference, so the counter fallback below changes the caller's
            // settings object.
            this.Settings = Preconditions.IsNotNull(settings, "Settings parameter must not be null.");

            _publicEvents = new TelemetryEvents();
            _internalEvents = new TelemetryManagerEvents(_publicEvents);
            try
            {
                // Registration can fail with InvalidOperationException. The retry runs after
                // DisablePerformanceCounters on the same object that settings and this.Settings
                // both refer to. Other exception types propagate out of the constructor.
                _counters = new AllTelemetryManagerCounters(
                    _internalEvents, settings.PerformanceCountersEnabled, settings.PerformanceCountersCategoryName);
            }
            catch (InvalidOperationException ex)
            {
                Trace.TraceError(string.Format("Performance counter registration failed. Error: {0}", ex.Message));
                Trace.TraceInformation("Initializing the telemetry manager with performance counters disabled.");
                this.Settings.DisablePerformanceCounters();
                _counters = new AllTelemetryManagerCounters(
                    _internalEvents, settings.PerformanceCountersEnabled, settings.PerformanceCountersCategoryName);
            }

            // Each manager owns its logger. SetDefaultLoggerForTesting and Dispose dispose it when
            // it implements IDisposable.
            _dbalogger = new DBAServiceDependentLogger<string>(new JsonSerializer());
            Trace.TraceInformation("Ending {0}", "DBATelemetryManager constructor");
        }

        /// <summary>
        /// Gets or sets the Telemetry Manager Settings.
        /// </summary>
        public TelemetryManagerSettings Settings { get; set; }

        /// <summary>
        /// Gets the Telemetry Manager events.
        /// This event can only be set once.
        /// </summary>
        /// <returns>The list of IG Telemetry Events.</returns>
        public TelemetryManagerEvents GetTelemetryManagerEvents()
        {
            return _internalEvents;
        }

        /// <summary>
        /// Returns the telemetry Public events.
        /// </summary>
        /// <returns>Telemetry Public events.</returns>
        public TelemetryEvents GetTelemetryEvents()
        {
            return _publicEvents;
        }

        /// <summary>
        /// Method to send a single telemetry record.
        /// </summary>
        /// <param name="record">Record to be sent.</param>
        public void SendRecord(Record record)
        {
            Preconditions.IsNotNull(record, "Record parameter must not be null.");
            this.SendRecords(new[] { record });
        }

        /// <summary>
        /// Sends collection of records.
        /// Records are deserialized and added to the in memory list.
        /// </summary>
        /// <param name="records">Records to send.</param>
        public void SendRecords(IEnumerable<Record> records)
        {
            Preconditions.IsNotNull(records, "Records parameter must not be null.");

            _counters.TelemetryManagerCounters.RecordSendStart();

            // apply common values (common schema fields and event names recognized by the backend)
            List<RecordWithMetadata> recordsWithMetadatas = records.Select(record =>
            {
                // TenantToken is read from Settings at send time, so changing Settings affects
                // only later calls. ToList stamps every record before any validation runs.
                return new RecordWithMetadata(record)
                {
                    TimeAdded = DateTime.UtcNow,
                    TenantToken = this.Settings.TenantToken
                };
            }).ToList();

            // records is enumerated again by the event triggers, so a lazily produced sequence
            // must yield the same records each time.
            this.SendRecordsWithMetadata(this.Settings.TenantToken, recordsWithMetadatas, records);
        }

        /// <summary>
        /// Method to send a single telemetry record with a specified tenant token.
        /// This method is designed for internal components. It should not be used for outside code.
        /// </summary>
        /// <param name="record">Record to be sent.</param>
        /// <param name="tenantToken">TenantToken to send with.</param>
        public void SendRecordWithToken(Record record, string tenantToken)
        {
            Preconditions.IsNotNull(record, "Record parameter must not be null.");
            this.SendRecordsWithToken(new[] { record }, tenantToken);
        }

        /// <summary>
        /// Sends collection of records with a specified tenant token.
        /// Records are deserialized and  added to the in memory list.
        /// This method is designed for internal components. It should not be used for outside code.
        /// </summary>
        /// <param name="records">Records to send.</param>
        /// <param name="tenantToken">TenantToken to send with.</param>
        public void SendRecordsWithToken(IEnumerable<Record> records, string tenantToken)
        {
            Preconditions.IsNotNull(records, "Records parameter must not be null.");

            _counters.TelemetryManagerCounters.RecordSendStart();

            // apply common values (common schema fields and event names recognized by the backend)
            List<RecordWithMetadata> recordsWithMetadatas = records.Select(record =>
            {
                // A null or empty tenantToken is passed through unchanged, with no fallback to
                // Settings.TenantToken.
                return new RecordWithMetadata(record)
                {
                    TimeAdded = DateTime.UtcNow,
                    TenantToken = tenantToken
                };
            }).ToList();

            this.SendRecordsWithMetadata(tenantToken, recordsWithMetadatas, records);
        }

        /// <summary>
        /// No-op. This is not supported on DBA. 
        /// </summary>
        public void WaitUntilAllRecordsAreSent()
        {
            // Do nothing pending deprecation.
        }

        /// <summary>
        /// Validates all of the records.
        /// </summary>
        /// <param name="records">Records to validate.</param>
        private static void ValidateRecords(IEnumerable<RecordWithMetadata> records)
        {
            foreach (RecordWithMetadata recordWithMetadata in records)
            {
                Record record = recordWithMetadata.Record;
                string failureReason;
                if (!record.IsValid(out failureReason))
                {
                    throw new ArgumentException(string.Format(
                        "SendRecord() called with invalid Record! Id: {0}, Timestamp: {1}, Type: {2}, EventType: {3}. Reason: {4}",
                        record.Id, record.Timestamp, record.Type, record.EventType, failureReason));
                }
            }
        }

        /// <summary>
        /// Add records to the in-memory list.
        /// NOTE: This function assumes validation was done in a parent function.
        /// </summary>
        /// <param name="tenantToken">TenantToken to send with.</param>
        /// <param name="recordsWithMetadatas">Records and their metadata to send.</param>
        /// <param name="records">List of records that were passed in the SendRecord(s) function.</param>
        private void SendRecordsWithMetadata(
            string tenantToken,
            List<RecordWithMetadata> recordsWithMetadatas,
            IEnumerable<Record> records)
        {
            // The whole batch is validated before anything is logged. One invalid record throws
            // ArgumentException and nothing from the batch is written.
            ValidateRecords(recordsWithMetadatas);

            _counters.TelemetryManagerCounters.RecordsAdded(recordsWithMetadatas.Count);

            // NOTE: This is "claimed to be upload", not "has been uploaded."
            _internalEvents.TriggerPackageSending(records, null, tenantToken);

            // Fields are flattened in a fixed order: string extensions, then Boolean, DateTime,
            // Double, Guid and Int64. On a shared key the later one wins. TenantToken is written
            // last, so it replaces any extension with that name.
            foreach (RecordWithMetadata recordWithMetadata in recordsWithMetadatas)
            {
                // We send the telemetry record in these two extensions right now
                IDictionary<string, object> fields = recordWithMetadata.Record.Extension
                    .ToDictionary(kv => kv.Key, kv => kv.Value as object)
                    .Merge(recordWithMetadata.Record.TypedExtensionBoolean)
                    .Merge(recordWithMetadata.Record.TypedExtensionDateTime)
                    .Merge(recordWithMetadata.Record.TypedExtensionDouble)
                    .Merge(recordWithMetadata.Record.TypedExtensionGuid)
                    .Merge(recordWithMetadata.Record.TypedExtensionInt64);

                // Add TenantToken to the fields
                fields["TenantToken"] = recordWithMetadata.TenantToken;

                _dbalogger.LogInfo(recordWithMetadata.Record.EventType, recordWithMetadata.Record.Id, fields);

                // PII extensions are never written. Each record that has any gets one warning.
                if (recordWithMetadata.Record.PIIExtensions != null && recordWithMetadata.Record.PIIExtensions.Any())
                {
                    Microsoft.Office.BigData.DataLoader.Logger.Log(
                        LogLevel.Warn, "PII field is not supported by DBA sdk. Please config ODL instead.");
                }
            }

            // Reported as sent with status 0 once every record has reached the logger, not after
            // any upload.
            _internalEvents.TriggerPackageSent(records, 0, null, tenantToken);

            _counters.TelemetryManagerCounters.RecordSendEnd();
        }

        /// <summary>
        /// Sets the default logger for testing purposes.
        /// </summary>
        /// <param name="dbalogger">DBA logger.</param>
        internal void SetDefaultLoggerForTesting(IATLogger dbalogger)
        {
            // The replaced logger is disposed, so a logger passed in must not be used elsewhere
            // after the next replacement or Dispose.
            if (_dbalogger != null && _dbalogger is IDisposable)
            {
                ((IDisposable)_dbalogger).Dispose();
            }
            _dbalogger = dbalogger;
        }

        #region IDisposable Support
        private bool _disposedValue = false;

        /// <summary>
        /// Dispose method to enforce clean-up of resources.
        /// </summary>
        /// <param name="disposing">True is disposing, false if not.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing. With disposing false, only the flag is set.
            if (!_disposedValue)
            {
                if (disposing)
                {
                    if (_dbalogger != null && _dbalogger is IDisposable)
                    {
                        ((IDisposable)_dbalogger).Dispose();
                    }
                    // After disposal both fields are null, so later sends throw
                    // NullReferenceException instead of reaching disposed objects.
                    _dbalogger = null;

                    if (_counters != null)
                    {
                        _counters.Dispose();
                    }
                    _counters = null;
                }

                _disposedValue = true;
            }
        }

        /// <summary>
        /// Dispose implementation.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
