using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.Applications.Telemetry.Patterns.Listeners
{
    /// <summary>
    /// Class containing listener that monitors the windows event log.
    /// </summary>
    internal class EventLogListener
    {
        private bool _disposingStarted;
        private EventLog _eventLog;
        private readonly ILogger _logger;
        private string _source;

        // Lock for thread safety when messing with listener disposal
        private readonly System.Threading.ReaderWriterLockSlim _eventLogListenerLock = new System.Threading.ReaderWriterLockSlim();

        /// <summary>
        /// Defaults are Error and FailureAudit. A caller's list replaces this one entirely rather
        /// than adding to it.
        /// </summary>
        internal IEnumerable<EventLogEntryType> EventLogEntryTypes = new List<EventLogEntryType>
                {
                    EventLogEntryType.Error, EventLogEntryType.FailureAudit
                };

        public bool EventLogsMonitoringEnabled
        {
            get
            {
                // False when the source did not exist at construction, or after FlushAndDispose.
                return _eventLog != null && _eventLog.EnableRaisingEvents;
            }
            set
            {
                if (_eventLog != null)
                {
                    _eventLog.EnableRaisingEvents = value;
                }
                else
                {
                    // Thrown when no EventLog exists, which means the source was missing or the
                    // listener was disposed.
                    throw new ArgumentException("Event log monitoring not initialized");
                }
            }
        }

        /// <summary>
        /// Constructor for event log.
        /// </summary>
        /// <param name="eventLogSource">A string representing the name of the event log source.</param>
        /// <param name="eventLogEntryTypesToSend">An optional <code>IEnumerable{EventLogEntryType}</code> indicating which EventLogEntryTypes to send to the backend. By default, only Error and FailureAudit entries are sent.</param>
        internal EventLogListener(string eventLogSource, ILogger logger, IEnumerable<EventLogEntryType> eventLogEntryTypesToSend = null)
        {
            _source = External.Preconditions.IsNotNullOrEmpty(eventLogSource, "eventLogSource should not be null or empty");
            _logger = External.Preconditions.IsNotNull(logger, "Logger is required.");

            // If the source is missing, one setup failure is logged and the listener stays inert.
            // No EventLog is created and custom entry types are ignored.
            if (EventLog.SourceExists(_source))
            {
                _eventLog = new EventLog { Source = _source };
                if (eventLogEntryTypesToSend != null)
                {
                    EventLogEntryTypes = eventLogEntryTypesToSend;
                }
                // The handler is attached before raising events is enabled, so no entry arrives
                // unhandled.
                _eventLog.EntryWritten += EventLogEntryWrittenHandler;
                EventLogsMonitoringEnabled = true;
            }
            else
            {
                _logger.LogFailure("Event log monitoring setup failure", "The entry log source provided does not exist. No failure events will be generated for the provided entry source (" + eventLogSource + ").", "Event Log Errors", Guid.NewGuid().ToString());
            }
        }

        /// <summary>
        /// Disposes of eventlog listener.
        /// </summary>
        public void FlushAndDispose()
        {
            // Waits for a handler in progress. Once the flag is set, later handlers return without
            // logging.
            _eventLogListenerLock.EnterWriteLock();

            try
            {
                _disposingStarted = true;

                if (_eventLog != null)
                {
                    // Events are stopped before the handler is detached and the log disposed.
                    EventLogsMonitoringEnabled = false;
                    _eventLog.EntryWritten -= EventLogEntryWrittenHandler;
                    _eventLog.Dispose();
                    // Nulling the field makes EventLogsMonitoringEnabled read false and its setter
                    // throw from now on.
                    _eventLog = null;
                }
            }
            finally
            {
                _eventLogListenerLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Gets the raw properties for the event from an object representing an exception. Marked internal to make this method available to unit tests.
        /// </summary>
        /// <param name="entry">Event log entry.</param>
        /// <returns>
        /// Dictionary containing the raw event properties.
        /// </returns>
        internal EventProperties GetPropertiesFromEventLogEntry(EventLogEntry entry)
        {
            EventProperties failureExceptionEvent = new EventProperties { Name = "EventLogFailure" };
            failureExceptionEvent.SetProperty("Source", entry.Source, PiiType.None);
            failureExceptionEvent.SetProperty("MachineName", entry.MachineName, PiiType.None);
            failureExceptionEvent.SetProperty("UserName", entry.UserName, PiiType.None);
            failureExceptionEvent.SetProperty("InstanceId", entry.InstanceId, PiiType.None);
            failureExceptionEvent.SetProperty("CategoryNumber", entry.CategoryNumber, PiiType.None);
            failureExceptionEvent.SetProperty("TimeGenerated", entry.TimeGenerated, PiiType.None);
            failureExceptionEvent.SetProperty("TimeWritten", entry.TimeWritten, PiiType.None);

            return failureExceptionEvent;
        }

        /// <summary>
        /// A failure event is created from an event log entry and logged.
        /// </summary>
        /// <param name="entry">EventLogEntry</param>
        internal void CreateFailureEventForEventLogEntry(EventLogEntry entry)
        {
            EventProperties failureExceptionEvent = GetPropertiesFromEventLogEntry(entry);

            // The signature has the form "<EntryType>_<Source>_<InstanceId>", for example
            // "Error_<source>_1000".
            _logger.LogFailure(entry.EntryType.ToString() + "_" + entry.Source + "_" + entry.InstanceId, entry.Message, "Event Log Errors", Guid.NewGuid().ToString(), failureExceptionEvent);
        }

        /// <summary>
        /// Executes when an event has been written.
        /// </summary>
        /// <param name="source">Source object associated with the event.</param>
        /// <param name="entryLog">The log entry associated with the event.</param>
        private void EventLogEntryWrittenHandler(object source, EntryWrittenEventArgs entryLog)
        {
            _eventLogListenerLock.EnterReadLock();
            try
            {
                // Only entries whose source equals _source, compared case-sensitively, and whose
                // type is in EventLogEntryTypes are reported.
                if (!_disposingStarted && entryLog.Entry.Source == _source && EventLogEntryTypes.Contains(entryLog.Entry.EntryType))
                {
                    CreateFailureEventForEventLogEntry(entryLog.Entry);
                }
            }
            finally
            {
                _eventLogListenerLock.ExitReadLock();
            }
        }
    }
}
