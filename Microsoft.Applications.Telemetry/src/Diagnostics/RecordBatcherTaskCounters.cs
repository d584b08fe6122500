/*
 * Groups the performance counters that describe the record batcher: how often batches are flushed
 * and for which reason, the size of each batch in records, bytes and build time, the inbound queue
 * size, and how long and how fruitlessly the batcher waits on that queue. Every counter is created
 * in the constructor against the same registration tools. Each public method turns one batcher
 * event into one or more counter updates. The take timing relies on call order: RecordTakeStarted
 * starts or restarts a stopwatch, and RecordTakeEnd pushes the elapsed milliseconds and restarts
 * it.
 */
using System;
using System.Diagnostics;
using Microsoft.Applications.Telemetry.External;

namespace Microsoft.Applications.Telemetry.Diagnostics
{
    internal class RecordBatcherTaskCounters
    {
        /// <summary>
        /// Its stopwatch is created lazily by the first RecordTakeStarted, so RecordTakeEnd needs
        /// at least one earlier RecordTakeStarted.
        /// </summary>
        private readonly TimedStatsCounter _takeTime;
        private readonly StatsCounter _inboundQueueStats;
        private readonly PerformanceCounter _tryTakeTimeouts;
        private readonly PerformanceCounter _numBatchFlushesOverall;
        private readonly PerformanceCounter _numBatchFlushesMaxRecords;
        private readonly PerformanceCounter _numBatchFlushesSizeLimit;
        private readonly PerformanceCounter _numBatchFlushesTimeout;
        private readonly StatsCounter _batchSizeBytes;
        private readonly StatsCounter _batchSizeRecords;
        private readonly StatsCounter _batchSizeTime;

        public RecordBatcherTaskCounters(PerformanceCountersRegistrationTools registrationTools)
        {
            Preconditions.IsNotNull(registrationTools, "registrationTools");
            // CounterDelta32 reports the difference between the two most recent raw values, so
            // these incremented counters show flushes per sampling interval rather than a running
            // total.
            _numBatchFlushesOverall =
                new PerformanceCounter(
                    registrationTools,
                    "Batcher # of batch flushes overall per interval",
                    "Number of flushed batches",
                    PerformanceCounterType.CounterDelta32);

            _numBatchFlushesMaxRecords =
                new PerformanceCounter(
                    registrationTools,
                    "Batcher # of batch flushes max records reached per interval",
                    "The number of batches flushed after the maximum amount of records have been reached.",
                    PerformanceCounterType.CounterDelta32);

            _numBatchFlushesSizeLimit =
                new PerformanceCounter(
                    registrationTools,
                    "Batcher # of batch flushes size limit reached per interval",
                    "The number of batches flushed after the size limit of the batch has been reached.",
                    PerformanceCounterType.CounterDelta32);

            _numBatchFlushesTimeout =
                new PerformanceCounter(
                    registrationTools,
                    "Batcher # of batch flushes timeout reached per interval",
                    "The number of batches flushed after the batch timeout has been reached.",
                    PerformanceCounterType.CounterDelta32);

            // Stats counters only accumulate samples in memory. Their minimum, maximum, sample
            // count and average reach the performance counters when StatsCounter.Reset runs.
            _inboundQueueStats = new StatsCounter(registrationTools,
                                                  "Batcher inbound queue size - per interval",
                                                  "the size of the record inbound queue in the RecordBatcherTask");

            _batchSizeBytes = new StatsCounter(registrationTools,
                                               "Batcher Batch size in bytes",
                                               "the number of bytes in a batch");

            _batchSizeRecords = new StatsCounter(registrationTools,
                                                 "Batcher Batch size in Records",
                                                 "the size of the batch in number of records");

            _batchSizeTime = new StatsCounter(registrationTools,
                                              "Batcher Batch build time in millis",
                                              " the time it took to build the batch in millis");

            _tryTakeTimeouts = new PerformanceCounter(registrationTools,
                                                      "Batcher # Take() returned no records per interval",
                                                      "the amount of times the batcher poll was running into timeouts.",
                                                      PerformanceCounterType.CounterDelta64);

            _takeTime = new TimedStatsCounter(registrationTools,
                                              "Batcher Time waiting in queue Take() in millis.",
                                              "the time it took to wait for new records in the queue to arrive, measured in ms.");
        }

        /// <summary>
        /// Must precede RecordTakeEnd for the measured wait to cover only the Take call.
        /// </summary>
        public void RecordTakeStarted()
        {
            _takeTime.RecordStart();
        }

        public void RecordTakeEnd()
        {
            _takeTime.RecordEnd();
        }

        /// <summary>
        /// One sample per call; the stats keep the min, max, count and average of the sizes seen
        /// since the last reset.
        /// </summary>
        public void RecordQueueSize(int queueSize)
        {
            _inboundQueueStats.Push(queueSize);
        }

        /// <summary>
        /// The reason is handled first, so an unrecognised reason throws before any counter or
        /// sample changes. Example: 120 records, 48000 bytes and 35 ms with reason CountLimit
        /// increment the max-records and overall counters, then push 120, 48000 and 35 to the three
        /// batch stats.
        /// </summary>
        public void RecordFlush(int numRecords, long currentBatchSizeBytes, long elapsedMilliseconds, RecordBatcher.FlushReason reason)
        {
            RecordFlushReason(reason);
            _numBatchFlushesOverall.Increment();
            _batchSizeRecords.Push(numRecords);
            _batchSizeBytes.Push(currentBatchSizeBytes);
            _batchSizeTime.Push(elapsedMilliseconds);
        }

        /// <summary>
        /// Only increments the empty-take counter; the wait time itself is recorded separately
        /// through RecordTakeEnd.
        /// </summary>
        public void TakeFromQueueReturnedNoRecord()
        {
            _tryTakeTimeouts.Increment();
        }

        /// <summary>
        /// Maps each of the three flush reasons to its own counter. Any other value throws
        /// ArgumentException, so a new RecordBatcher.FlushReason member needs a case here.
        /// </summary>
        private void RecordFlushReason(RecordBatcher.FlushReason reason)
        {
            switch (reason)
            {
                case RecordBatcher.FlushReason.SizeLimit:
                    _numBatchFlushesSizeLimit.Increment();
                    break;
                case RecordBatcher.FlushReason.CountLimit:
                    _numBatchFlushesMaxRecords.Increment();
                    break;
                case RecordBatcher.FlushReason.WaitingTime:
                    _numBatchFlushesTimeout.Increment();
                    break;
                default:
                    throw new ArgumentException("Unknown flush label " + reason);
            }
        }
    }
}
