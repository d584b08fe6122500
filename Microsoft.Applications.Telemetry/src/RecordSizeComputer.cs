/*
 * Computes each record's serialized size and stores it in SizeBytes, which RecordBatcher requires.
 * Records over the single-record limit are dropped and reported through a package-dropped event.
 */
namespace Microsoft.Applications.Telemetry
{
    using Microsoft.Applications.Telemetry.Diagnostics;
    using Microsoft.Applications.Telemetry.External;

    using Microsoft.Applications.Telemetry.Events;
    using System.Collections.Generic;

    class RecordSizeComputer
    {
        private readonly long _singleRecordSizeLimitBytes;
        private readonly TelemetryManagerEvents _events;
        private readonly RecordSizeComputerTaskCounters _counters;

        internal enum Result
        {
            RecordDropped,
            SizeComputedAndValidated
        }

        public RecordSizeComputer(long singleRecordSizeLimitBytes, TelemetryManagerEvents events, RecordSizeComputerTaskCounters counters)
        {
            this._singleRecordSizeLimitBytes = singleRecordSizeLimitBytes;
            this._events = Preconditions.IsNotNull(events, "events");
            this._counters = Preconditions.IsNotNull(counters, "counters");
        }

        /// <summary>
        /// The counters are notified before and after the size computation. SizeBytes is set even
        /// on a record that is then dropped.
        /// </summary>
        public Result ComputeSizeAndDropIfTooBig(RecordWithMetadata record)
        {
            this._counters.RecordSizeComputingStarted();
            long sizeBytesAfterSerialization = DataPackageSizeHelper.ComputeSizeOfRecordAfterSerializationInBytes(record.Record);
            this._counters.RecordSizeComputed(sizeBytesAfterSerialization);
            record.SizeBytes = sizeBytesAfterSerialization;

            LimitingTraceLogger.TraceDebug("Size for Record [{0}] computed: {1}", record.Record.Id, sizeBytesAfterSerialization);

            // Strictly greater: with a 65536-byte limit, a 65536-byte record is kept and a
            // 65537-byte one is dropped.
            if (this._singleRecordSizeLimitBytes < sizeBytesAfterSerialization)
            {
                LimitingTraceLogger.TraceWarning("Dropping a Record because it is bigger [{0}] than single Record limit [{1}]", sizeBytesAfterSerialization, this._singleRecordSizeLimitBytes);
                this._events.TriggerPackageDropped(
                    new List<RecordWithMetadata> { record },
                    PackageDroppedArgs.Reason.SingleRecordTooBig,
                    null);
                // Only the event reports the dropped record, so the caller must use this result to
                // stop processing it.
                return Result.RecordDropped;
            }

            return Result.SizeComputedAndValidated;
        }
    }
}
