using System;
using System.Collections.Generic;
using Microsoft.Applications.Telemetry.Patterns.Listeners;

namespace Microsoft.Applications.Telemetry.Models
{
    /// <summary>
    /// Class that inits the listeners for the system failures.
    /// </summary>
    public class SystemListener : IDisposable
    {
        /// <summary>
        /// Listener for unhandled exceptions.
        /// </summary>
        internal UnhandledExceptionListener UnhandledExceptionListener;

        /// <summary>
        /// Dictionary to store the event log listener
        /// </summary>
        internal Dictionary<String, EventLogListener> EventLogListenerDictionary = new Dictionary<string, EventLogListener>();

        /// <summary>
        /// Class to schedule sending performance counters.
        /// </summary>
        internal PerfCounterScheduler PerfCounterScheduler;

        private ILogger _logger;
        private bool _disposed;

        /// <summary>
        /// Constructs a new instance of SystemListener.
        /// </summary>
        public SystemListener(ILogger logger = null)
        {
            // Without a logger, the one from InternalLogManager is used for every listener created
            // here.
            _logger = logger ?? InternalLogManager.GetLogger();
        }

        /// <summary>
        /// This function is used to register monitor on event log.
        /// </summary>
        /// <param name="eventLogSource">Event log source.</param>
        /// <param name="eventLogEntryTypesToSend">An optional <code>IEnumerable{EventLogEntryType}</code> indicating which EventLogEntryTypes to send to the backend. By default, only Error and FailureAudit entries are sent.</param>
        public void MonitorEventLog(string eventLogSource, IEnumerable<System.Diagnostics.EventLogEntryType> eventLogEntryTypesToSend = null)
        {
            if (_disposed)
            {
                return;
            }

            // One listener per source string, compared case-sensitively. On a repeat call, entry
            // types change only when a list is given, and null keeps the current ones.
            if (!EventLogListenerDictionary.ContainsKey(eventLogSource))
            {
                // If the constructor throws, for example on an empty source, nothing is added.
                EventLogListenerDictionary.Add(eventLogSource, new EventLogListener(eventLogSource, _logger, eventLogEntryTypesToSend));
            }
            else
            {
                if (eventLogEntryTypesToSend != null)
                {
                    EventLogListenerDictionary[eventLogSource].EventLogEntryTypes = eventLogEntryTypesToSend;
                }
            }
        }

        /// <summary>
        /// This function is used to register monitor on unhandled exceptions.
        /// </summary>
        public void MonitorUnhandledExceptions()
        {
            if (_disposed)
            {
                return;
            }

            // At most one listener per SystemListener. Repeat calls do nothing.
            if (UnhandledExceptionListener == null)
            {
                UnhandledExceptionListener = new UnhandledExceptionListener(_logger);
            }
        }

        /// <summary>
        /// This function is used to register perf counters.
        /// </summary>
        /// <param name="perfCounters">A <see cref="List{String}"/> of perf counters to send. The perf counter should be defined in the format '\Category(Instance)\Counter' - for example, '\Process(_Total)\Private Bytes', or be an In-proc counter defined in the format '\Category\Counter' - for example, '\Memory\Available Bytes'.</param>
        /// <param name="cadence">The cadence at which performance counters will be recorded. <remarks>As we are unable to know when an event that contains a Performance Counter will be sent to the backend, we cannot enforce a fastest-allowed-cadence on consumers of the library.</remarks></param>
        public void MonitorPerfCounters(List<String> perfCounters, TimeSpan? cadence = null)
        {
            if (_disposed)
            {
                return;
            }

            if (PerfCounterScheduler == null)
            {
                // The first call builds the scheduler. Later calls add to its counter set.
                PerfCounterScheduler = new PerfCounterScheduler(_logger, perfCounters);
            }
            else
            {
                PerfCounterScheduler.SchedulePerfCounters(perfCounters);
            }
            // Applied on every call, so omitting cadence resets it to the settings default, not
            // the previous value. A cadence under 30 s throws after the counters are already
            // scheduled.
            PerfCounterScheduler.Cadence = cadence ?? InternalLogManager.Settings.DefaultPerformanceCounterCadence;
        }

        /// <summary>
        /// Cleanup managed and unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes of SystemListener.
        /// </summary>
        /// <param name="disposing">Whether we are being disposed.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing.
            if (_disposed)
            {
                return;
            }

            // With disposing false, nothing is released and _disposed stays false.
            if (disposing)
            {
                if (UnhandledExceptionListener != null)
                {
                    UnhandledExceptionListener.FlushAndDispose();
                    UnhandledExceptionListener = null;
                }

                if (PerfCounterScheduler != null)
                {
                    // Reset stops the timer and clears counters before the reference is dropped.
                    PerfCounterScheduler.Reset();
                    PerfCounterScheduler = null;
                }

                foreach (KeyValuePair<String, EventLogListener> eventLogAndListener in EventLogListenerDictionary)
                {
                    eventLogAndListener.Value.FlushAndDispose();
                }
                // Every Monitor* method checks _disposed first, so none reaches the nulled
                // dictionary.
                EventLogListenerDictionary = null;

                _disposed = true;
            }
        }
    }
}
