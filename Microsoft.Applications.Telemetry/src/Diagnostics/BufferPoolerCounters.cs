/*
 * Publishes buffer-pool occupancy as four item-count counters registered through the shared
 * registration tools: an available/created pair for Record objects and another for large byte
 * buffers. The pool reports a snapshot by calling RecordCounts or LargeByteCounts, which overwrite
 * the values of the matching pair.
 */
namespace Microsoft.Applications.Telemetry.Diagnostics
{
    using System;
    using System.Diagnostics;
    using Microsoft.Applications.Telemetry.External;

    internal class BufferPoolerCounters
    {
        private readonly PerformanceCounter _poolNumberOfRecordsAvailable;
        private readonly PerformanceCounter _poolNumberOfRecordsCreated;
        private readonly PerformanceCounter _poolNumberOfLargeByteBuffersAvailable;
        private readonly PerformanceCounter _poolNumberOfLargeByteBuffersCreated;

        public BufferPoolerCounters(PerformanceCountersRegistrationTools registrationTools)
        {
            // A null is rejected with ArgumentNullException before any counter is constructed with
            // the tools.
            Preconditions.IsNotNull(registrationTools, "registrationTools");

            _poolNumberOfRecordsAvailable = new PerformanceCounter(
                registrationTools,
                "Buffer pool number of Records available",
                "The number of Record objects currently available in the buffer pool.",
                PerformanceCounterType.NumberOfItems32);
            _poolNumberOfRecordsCreated = new PerformanceCounter(
                registrationTools,
                "Buffer pool number of Records created",
                "The number of Record objects created by the buffer pool.",
                PerformanceCounterType.NumberOfItems32);
            _poolNumberOfLargeByteBuffersAvailable = new PerformanceCounter(
                registrationTools, 
                "Buffer pool number of large buffers available",
                "The number of large byte buffers currently available in the buffer pool.",
                PerformanceCounterType.NumberOfItems32);
            _poolNumberOfLargeByteBuffersCreated = new PerformanceCounter(
                registrationTools, 
                "Buffer pool number of large buffers created",
                "The number of large byte buffers created by the buffer pool.",
                PerformanceCounterType.NumberOfItems32);
        }

        /// <summary>
        /// Both values are raw sets, not increments: RecordCounts(3, 10) leaves the available
        /// counter at 3 and the created counter at 10, whatever they held before.
        /// </summary>
        internal void RecordCounts(long available, long total)
        {
            _poolNumberOfRecordsAvailable.SetRawValue(available);
            _poolNumberOfRecordsCreated.SetRawValue(total);
        }

        /// <summary>
        /// Uses the same overwrite semantics as RecordCounts, applied to the large byte buffer
        /// pair.
        /// </summary>
        internal void LargeByteCounts(long available, long total)
        {
            _poolNumberOfLargeByteBuffersAvailable.SetRawValue(available);
            _poolNumberOfLargeByteBuffersCreated.SetRawValue(total);
        }
    }
}
