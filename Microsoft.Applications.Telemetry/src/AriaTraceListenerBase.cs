/*
 * Sends System.Diagnostics trace calls to a TelemetryManager as log records. The constructor fills
 * default values into the settings builder and then builds the manager from it. Each TraceData and
 * TraceEvent overload checks Filter first, turns its arguments into one message string, and
 * collects data tags from those arguments. It then passes everything to SendLog, which calls
 * PrepareLogRecord to fill a pooled Record and hands the record to the manager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Microsoft.Applications.Telemetry.DataModels;
using Microsoft.Applications.Telemetry.DataTags;
using Microsoft.Applications.Telemetry.Settings;
namespace Microsoft.Applications.Telemetry
{
    /// <summary>
    /// Trace listener whose output goes to its own TelemetryManager, one instance per listener.
    /// </summary>
    public class AriaTraceListenerBase : TraceListener
    {
        protected const string AriaTraceDefaultSource = "Ast_Trace_Source";
        /// <summary>
        /// Category name that InjectSettings uses when the builder has none.
        /// </summary>
        private const string DefaultPerformanceCountersCategoryName = "AriaTraceListenerTelemetryManager";
        /// <summary>
        /// Key under which the final message text is stored in the record's Extension map.
        /// </summary>
        private const string TraceMessage = "Message";

        /// <summary>
        /// Record event type; when splitting by level it gets the level name as a suffix.
        /// </summary>
        private readonly string _eventName;

        private TelemetryManager _telemetryManager;
        private bool _splitTracesByLevel;

        /// <summary>
        /// Batching wait that InjectSettings uses when the builder leaves it unset.
        /// </summary>
        internal static readonly TimeSpan BatchingThreshold = TimeSpan.FromSeconds(20);

        protected internal AriaTraceListenerBase(TelemetryManagerSettingsBuilder settingsBuilder, SourceLevels defaultFilteringLevel, string eventName, bool splitTracesByLevel = false)
        {
            this.Filter = new EventTypeFilter(defaultFilteringLevel);
            // Must run before Build on the next lines, so the built settings include the defaults
            // filled in here.
            InjectSettings(settingsBuilder);
            _eventName = eventName;
            _splitTracesByLevel = splitTracesByLevel;
            _telemetryManager = new TelemetryManager(settingsBuilder.Build());
        }

        public Events.TelemetryManagerEvents GetTelemetryManagerEvents()
        {
            return _telemetryManager.GetTelemetryManagerEvents();
        }

        public TelemetryManagerSettings GetReadOnlyTelemetryManagerSettings()
        {
            return _telemetryManager.Settings;
        }

        /// <summary>
        /// Discards the message. Only the Trace* overloads reach the telemetry manager.
        /// </summary>
        [Obsolete("Please use TraceInformation|Warning|Error instead of Write/WriteLine", false)]
        public override void Write(string message)
        {
        }

        [Obsolete("Please use TraceInformation|Warning|Error instead of Write/WriteLine", false)]
        public override void WriteLine(string message)
        {
        }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            // The message is not built yet, so the filter sees an empty format and no arguments.
            // Filtered events are dropped before any formatting or tag lookup.
            if (Filter != null && !Filter.ShouldTrace(eventCache, source, eventType, id, String.Empty, null, null, null))
            {
                return;
            }
            // The single object is wrapped in an array so it goes through the same tag lookup as
            // the params overload.
            IEnumerable<IDataTag> tags = DataTagsHelper.FindTags(new[] { data });
            SendLog(eventCache, source, eventType, id, data != null ? data.ToString() : "", tags);
        }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, params object[] data)
        {
            if (Filter != null && !Filter.ShouldTrace(eventCache, source, eventType, id, String.Empty, null, null, null))
            {
                return;
            }
            IEnumerable<IDataTag> tags = DataTagsHelper.FindTags(data);
            // Null entries are skipped, e.g. {1, null, "x"} gives "1, x". A null array gives "".
            string message = data != null
                ? String.Join(", ", data.Where(v => v != null).ToArray())
                : "";

            SendLog(eventCache, source, eventType, id, message, tags);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            if (Filter != null && !Filter.ShouldTrace(eventCache, source, eventType, id, String.Empty, null, null, null))
            {
                return;
            }
            // A plain message carries no arguments, so no tags are collected.
            SendLog(eventCache, source, eventType, id, message);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            if (Filter != null && !Filter.ShouldTrace(eventCache, source, eventType, id, String.Empty, null, null, null))
            {
                return;
            }
            IEnumerable<IDataTag> tags = DataTagsHelper.FindTags(args);
            // The raw format is the fallback. It is sent as is when args is null or formatting
            // throws, e.g. "{0} {1}" with one argument is sent unchanged.
            string message = format;
            try
            {
                if (args != null)
                {
                    message = String.Format(format, args);
                }
            }
            catch (FormatException)
            {
                // Error can happen if message has non-scalar or invalid type.
            }
            SendLog(eventCache, source, eventType, id, message, tags);
        }

        public override bool IsThreadSafe
        {
            get
            {
                // Tells callers they do not need to serialize calls into this listener.
                return true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The field is cleared so a second Dispose does nothing.
                _telemetryManager?.Dispose();
                _telemetryManager = null;
            }
        }

        private Record PrepareLogRecord(
            TraceEventCache eventCache, 
            string source, 
            TraceEventType eventType, 
            int id, 
            string message, 
            IEnumerable<IDataTag> tags)
        {
            // Example: eventName "AppLog" and Warning give "AppLog_Warning" when splitting,
            // otherwise "AppLog".
            string eventTypeString = Enum.GetName(typeof(TraceEventType), eventType);
            string recordName = _splitTracesByLevel ? _eventName + "_" + eventTypeString : _eventName;

            // The record comes from a shared pool and is reinitialized with Init before its fields
            // are set.
            Record dataModelRecord = BufferPoolInstances.Records.TakeItem();
            dataModelRecord.Init();
            dataModelRecord.EventType = recordName;
            dataModelRecord.RecordType = RecordType.TraceLog;
            dataModelRecord.Type = "Log";

            // Reads the activity id of the calling thread from Trace.CorrelationManager.
            dataModelRecord.Extension.Add(
                "Trace.CorrelationManager.ActivityId", System.Diagnostics.Trace.CorrelationManager.ActivityId.ToString());
            dataModelRecord.Extension.Add("EventSource", source);
            dataModelRecord.Extension.Add("TraceEventType", eventTypeString);
            dataModelRecord.Extension.Add("EventId", id.ToString(CultureInfo.InvariantCulture));
            // eventCache is dereferenced here, so callers must pass a non-null cache.
            dataModelRecord.Extension.Add("ProcessId", eventCache.ProcessId.ToString(CultureInfo.InvariantCulture));
            dataModelRecord.Extension.Add("ThreadId", eventCache.ThreadId);
            dataModelRecord.Extension.Add(TraceMessage, message);
            // Tags are applied after the standard fields are written.
            DataTagsHelper.ApplyTags(tags, dataModelRecord);

            return dataModelRecord;
        }

        private static void InjectSettings(TelemetryManagerSettingsBuilder settingsBuilder)
        {
            // Only unset values are filled, so values the caller set explicitly are kept.
            // Performance counters are switched off in every case.
            if (!settingsBuilder.DefaultBatchingWaitingThreshold.HasValue)
            {
                settingsBuilder.DefaultBatchingWaitingThreshold = BatchingThreshold;
            }
            if (string.IsNullOrEmpty(settingsBuilder.PerformanceCountersCategoryName))
            {
                settingsBuilder.PerformanceCountersCategoryName = DefaultPerformanceCountersCategoryName;
            }
            settingsBuilder.PerformanceCountersEnabled = false;
        }

        private void SendLog(
            TraceEventCache eventCache, 
            string source, 
            TraceEventType eventType, 
            int id, 
            string message, 
            IEnumerable<IDataTag> tags = null)
        {
            var dataModelRecord = PrepareLogRecord(
                eventCache, 
                source, 
                eventType, 
                id, 
                message, 
                tags);

            _telemetryManager.SendRecord(dataModelRecord);
        }
    }
}
