/*
 * Holds the counters for the telemetry manager's client-facing side: records handed in and how
 * many arrive per call, time spent in and between send calls, tokens (records) pending, records in
 * secondary queues, flushes in progress and their duration, and records dropped at the memory
 * limit. Each method forwards a value to one or more counters, and drops are picked up from the
 * PackageDropped event.
 */
namespace Microsoft.Applications.Telemetry.Diagnostics
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using Microsoft.Applications.Telemetry.Constants;
    using Microsoft.Applications.Telemetry.DataModels;
    using Microsoft.Applications.Telemetry.Events;
    using Microsoft.Applications.Telemetry.External;

    internal class TelemetryManagerCounters
    {
        // Counters
        private readonly PerformanceCounter _recordsAdded;
        /// <summary>
        /// Counts only MemoryLimitAchieved drops; oversized single records are counted by
        /// RecordSizeComputerTaskCounters.
        /// </summary>
        private readonly PerformanceCounter _tokenPoolRecordsDropped;
        /// <summary>
        /// A NumberOfItems32 gauge that FlushStarted raises and FlushFinished lowers, so each start
        /// needs a matching finish or the value stays high.
        /// </summary>
        private readonly PerformanceCounter _flushesInProgress;
        private readonly StatsCounter _recordListCount;
        private readonly StatsCounter _tokensInUse;
        private readonly StatsCounter _recordsInSecondaryQueues;
        private readonly StatsCounter _flushDuration;
        /// <summary>
        /// Built with true and fed through RecordFrequency once per RecordsAdded call.
        /// </summary>
        private readonly TimedStatsCounter _sendCallFrequency;
        private readonly TimedStatsCounter _sendTime;

        public TelemetryManagerCounters(PerformanceCountersRegistrationTools registrationTools, TelemetryManagerEvents events)
        {
            Preconditions.IsNotNull(registrationTools, "registrationTools");
            Preconditions.IsNotNull(events, "events");

            // Both arguments are checked before the handler is attached.
            events.PackageDropped += EventsOnPackageDropped;

            _recordsAdded = new PerformanceCounter(
                registrationTools,
                "Telemetry # Records added by Client - per interval",    // name
                "Number of Records added by Client - per interval",            // description
                PerformanceCounterType.CounterDelta32);  // type

            _flushesInProgress = new PerformanceCounter(
                registrationTools,
                "Telemetry # WaitUntilAllRecordsAreSent currently in progress",    // name
                "Number of WaitUntilAllRecordsAreSent operations currently in progress",            // description
                PerformanceCounterType.NumberOfItems32);  // type

            _recordListCount = new StatsCounter(
                registrationTools,
                "Telemetry # Records added by Client at once",    // name
                "the number of records passed to send() in a list");           // description

            _tokensInUse = new StatsCounter(
                registrationTools,
                "Telemetry # of Records currently in use / pending in the library",    // name
                "the tokens that are used, which is equal to the number of records in the whole queue.");           // description

            // Count of records residing exclusively in all secondary queues belonging to ongoing WaitUntilAllRecordsAreSent calls
            _recordsInSecondaryQueues = new StatsCounter(
                registrationTools,
                "Telemetry # of Records currently waiting in secondary queues",    // name
                "Number of records currently waiting in secondary queues - queues related to WaitUntilAllRecordsAreSent");           // description

            // Flush operation duration
            _flushDuration = new StatsCounter(
                registrationTools,
                "Telemetry duration of WaitUntilAllRecordsAreSent operation in millis",
                "duration of WaitUntilAllRecordsAreSent operation execution.");

            _tokenPoolRecordsDropped = new PerformanceCounter(
                registrationTools,
                "Telemetry # Records dropped by record limit - per interval",   // name
                "Number of Records dropped by the token pool. (e.g. not enough memory available)", // description
                PerformanceCounterType.CounterDelta32);

            _sendCallFrequency = new TimedStatsCounter(
                registrationTools,
                "Telemetry Time between calls to send in millis",   // name
                "the time passed between subsequent calls to send, measured in millis.", // description
                true);

            _sendTime = new TimedStatsCounter(
                registrationTools,
                "Telemetry Time taken in send in millis",   // name
                "the time taken in the send method, measured in millis", // description
                false);
        }

        /// <summary>
        /// Pair with RecordSendEnd around each send call to time it.
        /// </summary>
        public void RecordSendStart()
        {
            _sendTime.RecordStart();
        }

        public void RecordSendEnd()
        {
            _sendTime.RecordEnd();
        }

        public void RecordsAdded(int recordsNumber)
        {
            _recordsAdded.IncrementBy(recordsNumber);
            // Besides updating the local counters, the count is also reported to
            // StaticTelemetryManager as an internal KPI metric.
            StaticTelemetryManager.UpdateMetricForIntenalKPI(TelemetryManagerMetrics.RecordsAddedByClientCount, recordsNumber);
            // For example, sending a 10-record list adds 10 to the per-interval counter and pushes
            // one sample of 10 here.
            _recordListCount.Push(recordsNumber);
            _sendCallFrequency.RecordFrequency();
        }

        public void TokensInUse(long numTokens)
        {
            _tokensInUse.Push(numTokens);
        }

        public void ReportRecordNumInSecondaryQueues(long recordNumInSecondaryQueues)
        {
            _recordsInSecondaryQueues.Push(recordNumInSecondaryQueues);
        }

        public void FlushStarted()
        {
            _flushesInProgress.Increment();
        }

        public void FlushFinished(TimeSpan duration)
        {
            // The duration is truncated to whole milliseconds; for example, 12.7 ms is pushed as
            // 12.
            _flushesInProgress.Decrement();
            _flushDuration.Push((long)duration.TotalMilliseconds);
        }

        private void EventsOnPackageDropped(object sender, PackageDroppedArgs packageDroppedArgs)
        {
            // For example, a dropped package of 4 records adds 4; Records is materialized with
            // ToList in order to count it.
            if (packageDroppedArgs.DroppingReason == PackageDroppedArgs.Reason.MemoryLimitAchieved)
            {
                _tokenPoolRecordsDropped.IncrementBy(packageDroppedArgs.Records.ToList().Count);
            }
        }
    }
}
