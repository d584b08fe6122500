/*
 * Wraps one TelemetryManagerImpl and forwards sends, event lookups and flush waits to it.
 * StaticTelemetryManager builds this class for every SDK mode except the data bus agent. A
 * per-instance flag, raised in Dispose before the implementation is released, turns the four send
 * methods into no-ops. The getters and wait methods do not check that flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.Applications.Telemetry.Events;
using Microsoft.Applications.Telemetry.Settings;

namespace Microsoft.Applications.Telemetry
{
    /// <summary>
    /// Public entry point that guards sends with a disposal flag and forwards everything to
    /// TelemetryManagerImpl.
    /// </summary>
    public class TelemetryManager : ITelemetryManager, IDisposable
    {
        private TelemetryManagerImpl _telemetryManagerImpl;
        /// <summary>
        /// Set only in Dispose and never cleared, so a disposed instance stays inert for sends. The
        /// getters and waits ignore it.
        /// </summary>
        private bool _disposingStarted;
        public TelemetryManagerSettings Settings { get; private set; }

        public TelemetryManager(TelemetryManagerSettings settings)
        {
            Trace.TraceInformation("Starting {0}", nameof(TelemetryManager) + " constructor");
            // Settings are checked for null before the implementation is created, so a null throws
            // before anything is built.
            Settings = External.Preconditions.IsNotNull(settings, nameof(TelemetryManagerSettings));
            // The implementation receives the same settings object that Settings now exposes. If
            // this constructor throws, Settings is already assigned but no implementation exists.
            _telemetryManagerImpl = new TelemetryManagerImpl(settings);
            Trace.TraceInformation("Ending {0}", nameof(TelemetryManager) + " constructor");
        }

        /// <summary>
        /// Static, so it needs no instance. StaticTelemetryManager allows it only while not
        /// initialized.
        /// </summary>
        public static void InstallPerformanceCounterCategory(string categoryName = "TelemetryManager")
        {
            TelemetryManagerImpl.InstallPerformanceCounterCategory(categoryName);
        }

        public void SendRecord(DataModels.Record record)
        {
            // After Dispose, sends are dropped instead of reaching the released implementation.
            if (!_disposingStarted)
            {
                _telemetryManagerImpl.SendRecord(record);
            }
        }

        public void SendRecords(IEnumerable<DataModels.Record> records)
        {
            if (!_disposingStarted)
            {
                _telemetryManagerImpl.SendRecords(records);
            }
        }

        public void SendRecordWithToken(DataModels.Record record, string tenantToken)
        {
            if (!_disposingStarted)
            {
                _telemetryManagerImpl.SendRecordWithToken(record, tenantToken);
            }
        }

        public void SendRecordsWithToken(IEnumerable<DataModels.Record> records, string tenantToken)
        {
            if (!_disposingStarted)
            {
                _telemetryManagerImpl.SendRecordsWithToken(records, tenantToken);
            }
        }

        public TelemetryManagerEvents GetTelemetryManagerEvents()
        {
            return _telemetryManagerImpl.GetTelemetryManagerEvents();
        }

        public TelemetryEvents GetTelemetryEvents()
        {
            return _telemetryManagerImpl.GetTelemetryEvents();
        }

        /// <summary>
        /// Awaits the implementation's drain. StaticTelemetryManager uses the blocking form below,
        /// both in Flush and before stopping KPIs.
        /// </summary>
        public async Task WaitUntilAllRecordsAreSentAsync()
        {
            await _telemetryManagerImpl.WaitUntilAllRecordsAreSentAsync();
        }

        public void WaitUntilAllRecordsAreSent()
        {
            _telemetryManagerImpl.WaitUntilAllRecordsAreSent();
        }

        public void Dispose()
        {
            // The flag is raised before the implementation is disposed, so any send that checks it
            // afterwards returns early.
            _disposingStarted = true;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path releases the implementation. The null-conditional call and the
        /// null assignment make a second Dispose do nothing further.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _telemetryManagerImpl?.Dispose();
                _telemetryManagerImpl = null;
            }
        }
    }
}
