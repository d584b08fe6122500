/*
 * Collects the performance counters for one sender. The identifier string prefixes every counter
 * name, so several senders can register side by side. Counters are fed from two directions: the
 * constructor subscribes to the telemetry manager's package sent, failed and retrying events, and
 * callers invoke the public Record methods with timings, sizes, queue lengths and HTTP statuses.
 * Plain counters are incremented directly, while timing and size samples go into stats counters
 * that publish only when reset. Several methods also forward the same value to
 * StaticTelemetryManager.UpdateMetricForIntenalKPI, so those figures feed both the performance
 * counters and the internal KPI metrics.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using Microsoft.Applications.Telemetry.DataModels;
using Microsoft.Applications.Telemetry.Events;
using Microsoft.Applications.Telemetry.External;

namespace Microsoft.Applications.Telemetry.Diagnostics
{
    internal class SendTaskCounters
    {
        /// <summary>
        /// Each successful package increments this and exactly one of the without-retries or
        /// with-retries counters. The with-retries count is further split into one, two and more
        /// than two retries.
        /// </summary>
        private readonly PerformanceCounter _requestsSucceeded;
        private readonly PerformanceCounter _requestsSucceededWithoutRetries;
        private readonly PerformanceCounter _requestsSucceededWithRetries;
        private readonly PerformanceCounter _requestsSucceededWithOneRetry;
        private readonly PerformanceCounter _requestsSucceededWithTwoRetries;
        private readonly PerformanceCounter _requestsSucceededWithMoreThanTwoRetries;
        private readonly PerformanceCounter _recordCounter;
        /// <summary>
        /// RateOfCountsPerSecond64 divides the change in raw value by the time between samples, so
        /// the same increments appear here as records per second.
        /// </summary>
        private readonly PerformanceCounter _recordPerSecondCounter;
        /// <summary>
        /// NumberOfItems64 shows the raw value as is, so repeated IncrementBy calls build a running
        /// total instead of a per-interval delta.
        /// </summary>
        private readonly PerformanceCounter _recordTotalCounter;
        private readonly PerformanceCounter _totalExceptions;
        private readonly PerformanceCounter _totalExceptionsNotFound;
        /// <summary>
        /// Together with the 404 and 503 counters, this is updated only by RecordHttpStatus.
        /// </summary>
        private readonly PerformanceCounter _totalExceptionsInternalServerError;
        private readonly PerformanceCounter _totalExceptionsServiceUnavailable;
        private readonly PerformanceCounter _totalRetries;
        private readonly PerformanceCounter _totalRequestsFailed;
        private readonly PerformanceCounter _contentLengthExceeded;
        private readonly StatsCounter _inboundQueueStats;
        private readonly StatsCounter _sendLatency;
        private readonly StatsCounter _serialization;
        private readonly StatsCounter _rawSending;
        private readonly StatsCounter _endToEndLatency;
        private readonly StatsCounter _backoffSleepDuration;
        private readonly StatsCounter _takeTime;
        private readonly StatsCounter _requestSizeBytes;

        /// <summary>
        /// Subscribing keeps this instance reachable from events; no method of this class detaches
        /// the three handlers.
        /// </summary>
        public SendTaskCounters(PerformanceCountersRegistrationTools registrationTools, TelemetryManagerEvents events, string identifier)
        {
            Preconditions.IsNotNull(registrationTools, "registrationTools");
            events.PackageSent += EventsOnPackageSent;
            events.PackageSendFailed += EventsOnPackageSendFailed;
            events.PackageSendRetrying += EventsOnPackageSendRetrying;

            // Every name is "Sender " plus the identifier plus a suffix. For example, identifier
            // "A" yields "Sender A # of retries per interval", which gives each sender instance
            // its own counters.
            _requestsSucceeded =
                new PerformanceCounter(registrationTools,
                                       "Sender " + identifier + " # of requests finished successfully per interval",
                                       "Number of requests that were successfully finished.",
                                       PerformanceCounterType.CounterDelta64);

            _requestsSucceededWithRetries =
                new PerformanceCounter(registrationTools,
                                       "Sender " + identifier + " # of requests finished successfully with retries per interval",
                                       "Number of requests that were successfully finished with retries.",
                                       PerformanceCounterType.CounterDelta64);

            _requestsSucceededWithoutRetries =
                new PerformanceCounter(registrationTools,
                                       "Sender " + identifier + " # of requests finished successfully without retries per interval",
                                       "Number of requests that were successfully finished without retries.",
                                       PerformanceCounterType.CounterDelta64);

            _requestsSucceededWithOneRetry =
                new PerformanceCounter(registrationTools,
                                       "Sender " + identifier + " # of requests finished successfully with 1 retry per interval",
                                       "Number of requests that were successfully finished with a single retry.",
                                       PerformanceCounterType.CounterDelta64);

            _requestsSucceededWithTwoRetries =
                new PerformanceCounter(registrationTools,
                                       "Sender " + identifier + " # of requests finished successfully with 2 retries per interval",
                                       "Number of requests that were successfully finished with two retries.",
                                       PerformanceCounterType.CounterDelta64);

            _requestsSucceededWithMoreThanTwoRetries =
                new PerformanceCounter(registrationTools,
                                       "Sender " + identifier + " # of requests finished successfully with >2 retries per interval",
                                       "Number of requests that were successfully finished with more than two retries.",
                                       PerformanceCounterType.CounterDelta64);

            _recordCounter =
                new PerformanceCounter(registrationTools,
                                       "Sender " + identifier + " # of records sent per interval",
                                       "Number of records that have been sent.",
                                       PerformanceCounterType.CounterDelta64);

            // Fed by the same IncrementBy calls as the per-interval and total record counters;
            // only the counter type differs.
            _recordPerSecondCounter = new PerformanceCounter(registrationTools,
                                                             "Sender " + identifier + " # of records sent per second",
                                                             "Number of records that have been sent per second.",
                                                             PerformanceCounterType.RateOfCountsPerSecond64);

            _recordTotalCounter = new PerformanceCounter(registrationTools,
                                                              "Sender " + identifier + " # of records sent total",
                                                              "Number of records that have been sent since the library start.",
                                                              PerformanceCounterType.NumberOfItems64);

            _totalExceptions =
                new PerformanceCounter(registrationTools,
                                       "Sender " + identifier + " # of caught exceptions per interval",
                                       "Number of exceptions caught while sending the packet to the collector.",
                                       PerformanceCounterType.CounterDelta64);

            _totalExceptionsNotFound =
                new PerformanceCounter(
                    registrationTools,
                    "Sender " + identifier + " # of caught 404s per interval",
                    "Number of 404 exceptions caught while sending the packet to the collector.",
                    PerformanceCounterType.CounterDelta64);

            _totalExceptionsInternalServerError =
                new PerformanceCounter(
                    registrationTools,
                    "Sender " + identifier + " # of caught 500s per interval",
                    "Number of 500 exceptions caught while sending the packet to the collector.",
                    PerformanceCounterType.CounterDelta64);

            _totalExceptionsServiceUnavailable =
                new PerformanceCounter(
                    registrationTools,
                    "Sender " + identifier + " # of caught 503s per interval",
                    "Number of 503 exceptions caught while sending the packet to the collector.",
                    PerformanceCounterType.CounterDelta64);

            _totalRetries =
                new PerformanceCounter(registrationTools,
                                       "Sender " + identifier + " # of retries per interval",
                                       "Number of retries while sending the packet to the collector.",
                                       PerformanceCounterType.CounterDelta64);

            _totalRequestsFailed = new PerformanceCounter(
                registrationTools,
                "Sender " + identifier + " # of failed requests per interval",
                "Number of requests failed sending to the collector.",
                PerformanceCounterType.CounterDelta64);

            _contentLengthExceeded =
                new PerformanceCounter(registrationTools,
                                       "Sender " + identifier + " # content len exceeded per interval",
                                       "Content length of the packet was too large.",
                                       PerformanceCounterType.CounterDelta64);

            // StatsCounter appends " Minimum", " Maximum", " NumberOfSamples" and " Average" to
            // these names when it registers its four counters.
            _serialization =
                new StatsCounter(registrationTools,
                                 "Sender " + identifier + " sending to collector serialization in ms",
                                 "the time it took to serialize a batch.");

            _rawSending = new StatsCounter(registrationTools,
                                           "Sender " + identifier +
                                           " sending to collector network transmission in ms",
                                           "the time it took to send records to collectors, only network transmission counted.");

            _takeTime = new StatsCounter(registrationTools,
                                         "Sender " + identifier + " idle time ms",
                                         "the time it took to wait for new records in the queue to arrive, measured in ms.");

            _inboundQueueStats = new StatsCounter(registrationTools,
                                                  "Sender " + identifier + " inbound queue size",
                                                  "the size of the inbound queue in the SendTask");

            _sendLatency = new StatsCounter(registrationTools,
                                            "Sender " + identifier + " sending to collector total latency in ms",
                                            "the time it took to send a record batch to the collector, measured in millis.");

            _endToEndLatency = new StatsCounter(registrationTools,
                                                "Sender " + identifier + " end2end latency in ms",
                                                "the time it took a record to get through the pipeline.");

            _backoffSleepDuration = new StatsCounter(registrationTools,
                                                     "Sender " + identifier + " backoff sleep duration in ms",
                                                     "the time it took to sleep in a backoff, measured in ms.");

            _requestSizeBytes = new StatsCounter(registrationTools,
                                                 "Sender " + identifier + " sending to collector request size in bytes",
                                                 "the number of bytes in the request from the sender to collector");
        }

        /// <summary>
        /// One queue length sample per call, summarised as min, max, count and average until the
        /// stats counter is reset.
        /// </summary>
        public void RecordQueueLength(int count)
        {
            _inboundQueueStats.Push(count);
        }

        /// <summary>
        /// now is read once, so every record in the batch is measured against the same instant.
        /// Records without TimeAdded are skipped. Because TimeAdded is subtracted from UtcNow, a
        /// UTC timestamp is expected. Example: a record added 1250.6 ms ago gives a sample of 1251,
        /// since Convert.ToInt64 rounds to the nearest integer.
        /// </summary>
        public void RecordEndToEndLatency(List<RecordWithMetadata> records)
        {
            DateTime now = DateTime.UtcNow;
            foreach (RecordWithMetadata record in records)
            {
                if (record.TimeAdded.HasValue)
                {
                    long endToEndLatency = Convert.ToInt64(now.Subtract(record.TimeAdded.Value).TotalMilliseconds);
                    _endToEndLatency.Push(endToEndLatency);
                }
            }
        }

        /// <summary>
        /// Only 500, 404 and 503 are counted. Any other status, including success codes, matches no
        /// case and changes nothing.
        /// </summary>
        public void RecordHttpStatus(HttpStatusCode status)
        {
            switch (status)
            {
                case HttpStatusCode.InternalServerError:
                    _totalExceptionsInternalServerError.Increment();
                    break;
                case HttpStatusCode.NotFound:
                    _totalExceptionsNotFound.Increment();
                    break;
                case HttpStatusCode.ServiceUnavailable:
                    _totalExceptionsServiceUnavailable.Increment();
                    break;
            }
        }

        /// <summary>
        /// One increment per request whose content was too large; the size itself is not recorded
        /// here.
        /// </summary>
        public void RecordContentLengthExceeded()
        {
            _contentLengthExceeded.Increment();
        }

        public void RecordSerializationEnd(long serializationDuration)
        {
            _serialization.Push(serializationDuration);
        }

        /// <summary>
        /// Pushes the network-only duration and reports the same value as the internal network
        /// transmission latency KPI.
        /// </summary>
        public void RecordRawSendingEnd(long rawSendingDuration)
        {
            _rawSending.Push(rawSendingDuration);
            StaticTelemetryManager.UpdateMetricForIntenalKPI(Constants.TelemetryManagerMetrics.NetworkTransmissionLatencyInMs, rawSendingDuration);
        }

        /// <summary>
        /// Convert.ToInt64 rounds half to even, so 250.5 ms becomes 250 and 251.5 ms becomes 252.
        /// </summary>
        public void RecordBackoffSleepDuration(double totalMilliseconds)
        {
            _backoffSleepDuration.Push(Convert.ToInt64(totalMilliseconds));
        }

        public void RecordTakeTime(long elapsedMilliseconds)
        {
            _takeTime.Push(elapsedMilliseconds);
        }

        /// <summary>
        /// Send latency is always recorded. End-to-end latency is recorded only when a records list
        /// is given, so passing null just skips it.
        /// </summary>
        public void RecordSendTime(List<RecordWithMetadata> records, long elapsedMilliseconds)
        {
            RecordSendLatency(elapsedMilliseconds);
            if (records != null)
            {
                RecordEndToEndLatency(records);
            }
        }

        /// <summary>
        /// The same byte count goes to the internal request size KPI and to the request size stats.
        /// </summary>
        public void RecordRequestSize(long currentRequestSizeBytes)
        {
            StaticTelemetryManager.UpdateMetricForIntenalKPI(Constants.TelemetryManagerMetrics.RequestSizeInBytes, currentRequestSizeBytes);
            _requestSizeBytes.Push(currentRequestSizeBytes);
        }

        /// <summary>
        /// Reached only through RecordSendTime, and reports both to the internal total latency KPI
        /// and to the send latency stats.
        /// </summary>
        private void RecordSendLatency(long elapsedMilliseconds)
        {
            StaticTelemetryManager.UpdateMetricForIntenalKPI(Constants.TelemetryManagerMetrics.SendingToCollectorTotalLatencyInMs, elapsedMilliseconds);
            _sendLatency.Push(elapsedMilliseconds);
        }

        /// <summary>
        /// Handles one successfully sent package. Example: 40 records after 3 retries adds 1 to
        /// requests succeeded, 40 to each of the per-interval, per-second and total record
        /// counters, 1 to with-retries and 1 to more-than-two retries.
        /// </summary>
        private void EventsOnPackageSent(object sender, PackageSentArgs packageSentArgs)
        {
            _requestsSucceeded.Increment();

            // Count() enumerates Records once; the result is reused for the KPI and for all three
            // record counters.
            int recordsCounter = packageSentArgs.Records.Count();
            StaticTelemetryManager.UpdateMetricForIntenalKPI(Constants.TelemetryManagerMetrics.RecordsSentCount, recordsCounter);
            _recordCounter.IncrementBy(recordsCounter);
            _recordPerSecondCounter.IncrementBy(recordsCounter);
            _recordTotalCounter.IncrementBy(recordsCounter);

            // Zero retries returns early so the with-retries counters stay untouched. Any retry
            // count other than 0, 1 or 2 lands in the more-than-two bucket.
            if (packageSentArgs.NumRetries() == 0)
            {
                _requestsSucceededWithoutRetries.Increment();
                return;
            }

            _requestsSucceededWithRetries.Increment();
            if (packageSentArgs.NumRetries() == 1)
            {
                _requestsSucceededWithOneRetry.Increment();
            }
            else if (packageSentArgs.NumRetries() == 2)
            {
                _requestsSucceededWithTwoRetries.Increment();
            }
            else
            {
                _requestsSucceededWithMoreThanTwoRetries.Increment();
            }
        }

        /// <summary>
        /// A failed package reports its record count to the internal KPI but increments the
        /// failed-requests counter only once, however many records it held.
        /// </summary>
        private void EventsOnPackageSendFailed(object sender, PackageSendFailedArgs packageSendFailedArgs)
        {
            StaticTelemetryManager.UpdateMetricForIntenalKPI(Constants.TelemetryManagerMetrics.RecordsFailedToSendCount, packageSendFailedArgs.Records.Count());
            _totalRequestsFailed.Increment();
        }

        /// <summary>
        /// One increment per retry event; the event arguments are not read.
        /// </summary>
        private void EventsOnPackageSendRetrying(object sender, PackageSendRetryingArgs packageSendRetryingArgs)
        {
            _totalRetries.Increment();
        }
    }
}
