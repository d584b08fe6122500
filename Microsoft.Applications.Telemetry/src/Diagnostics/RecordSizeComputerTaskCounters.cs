/*
 * Groups the counters that describe the record-size computation step: records processed, inbound
 * queue length, serialized size per record, time spent sizing each record, idle time spent waiting
 * for records, and records dropped for being too large. Callers bracket each wait and each size
 * computation with paired start and end calls, and drops arrive through the PackageDropped event
 * subscribed in the constructor.
 */
namespace Microsoft.Applications.Telemetry.Diagnostics
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using Microsoft.Applications.Telemetry.DataModels;
    using Microsoft.Applications.Telemetry.Events;
    using Microsoft.Applications.Telemetry.External;

    internal class RecordSizeComputerTaskCounters
    {
        //Counters
        private readonly PerformanceCounter _recordsProcessedNum;
        /// <summary>
        /// Fed only by PackageDropped, not by the public Record methods.
        /// </summary>
        private readonly PerformanceCounter _recordSizeViolated;
        private readonly StatsCounter _inboundQueueStats;
        private readonly StatsCounter _recordSizes;
        /// <summary>
        /// Measures the span between RecordSizeComputingStarted and RecordSizeComputed.
        /// </summary>
        private readonly TimedStatsCounter _serializationTime;
        /// <summary>
        /// Measures idle time between RecordTakeStarted and RecordTakeEnd.
        /// </summary>
        private readonly TimedStatsCounter _takeTime;

        public RecordSizeComputerTaskCounters(PerformanceCountersRegistrationTools registrationTools, TelemetryManagerEvents events)
        {
            Preconditions.IsNotNull(registrationTools, "registrationTools");

            // The handler stays attached for as long as events lives, and nothing here detaches
            // it.
            events.PackageDropped += PackageDropped;

            _recordsProcessedNum = new PerformanceCounter(
                registrationTools,
                "RecordSizeComputerTask # Records processed - per interval",    // name
                "Number of Records processed by RecordSizeComputerTask - per interval",            // description
                PerformanceCounterType.CounterDelta32);  // type

            _inboundQueueStats = new StatsCounter(
                registrationTools,
                "RecordSizeComputerTask inbound queue size",    // name
                "the size of the record inbound queue in the RecordSizeComputerTask");           // description

            _serializationTime = new TimedStatsCounter(
                registrationTools,
                "RecordSizeComputerTask Time consumed in size computing record in millis",  // name
                "the time consumed for serializing a single record in millis",    // description
                false);

            _recordSizes = new StatsCounter(
                registrationTools,
                "RecordSizeComputerTask Serialized size of a record in bytes",   // name
                "the serialized size of a record in bytes");  // description

            _recordSizeViolated = new PerformanceCounter(
                registrationTools,
                "RecordSizeComputerTask # Records violated size - per interval",   // name
                "the number of records that violated the maximum message size threshold", // description
                PerformanceCounterType.CounterDelta64);

            _takeTime = new TimedStatsCounter(
                registrationTools,
                "RecordSizeComputerTask idle time ms",   // name
                "the time it took to wait for new records in the queue to arrive, measured in ms.", // description
                false);
        }

        /// <summary>
        /// Pair with RecordTakeEnd around each wait on the inbound queue.
        /// </summary>
        public void RecordTakeStarted()
        {
            _takeTime.RecordStart();
        }

        public void RecordTakeEnd()
        {
            _takeTime.RecordEnd();
        }

        public void RecordQueueSize(long queueSize)
        {
            _inboundQueueStats.Push(queueSize);
        }

        /// <summary>
        /// Pair with RecordSizeComputed around each size computation.
        /// </summary>
        public void RecordSizeComputingStarted()
        {
            _serializationTime.RecordStart();
        }

        /// <summary>
        /// One call updates three counters: the processed count, the end of the timing started by
        /// RecordSizeComputingStarted, and one size sample.
        /// </summary>
        public void RecordSizeComputed(long sizeBytes)
        {
            _recordsProcessedNum.Increment();
            _serializationTime.RecordEnd();
            _recordSizes.Push(sizeBytes);
        }

        private void PackageDropped(object sender, PackageDroppedArgs e)
        {
            // Only drops of a single oversized record count here; for example, a dropped package
            // of 3 such records adds 3. Memory-limit drops are counted by TelemetryManagerCounters
            // instead.
            if (e.DroppingReason == PackageDroppedArgs.Reason.SingleRecordTooBig)
            {
                _recordSizeViolated.IncrementBy(e.Records.ToList().Count);
            }
        }
    }
}
