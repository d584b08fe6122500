/*
 * Keeps a process-wide registry of metrics per logger in three concurrent maps keyed by
 * name_instance, and periodically reports them. Initialize starts a repeating timer at the given
 * cadence. Its Elapsed handler, SnapshotMetrics, logs sampled values, then aggregated and
 * operation statistics, and restarts a stopwatch that measures each reporting window. Metrics
 * enter through RegisterMetric or GetorAddOperationMetric and leave through RemoveMetric.
 * BackToUninitialized discards all of this state, after which Initialize must run again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using Microsoft.Applications.Telemetry.External;
using Microsoft.Applications.Telemetry.Models;

namespace Microsoft.Applications.Telemetry.Metrics
{
    internal static class MetricsManager
    {
        internal static ConcurrentDictionary<ILogger, ConcurrentDictionary<string, SampledMetric>> AllSampledMetrics = new ConcurrentDictionary<ILogger, ConcurrentDictionary<string, SampledMetric>>();
        internal static ConcurrentDictionary<ILogger, ConcurrentDictionary<string, AggregatedMetric>> AllAggregatedMetrics = new ConcurrentDictionary<ILogger, ConcurrentDictionary<string, AggregatedMetric>>();
        internal static ConcurrentDictionary<ILogger, ConcurrentDictionary<string, OperationMetric>> AllOperationMetrics = new ConcurrentDictionary<ILogger, ConcurrentDictionary<string, OperationMetric>>();

        /// <summary>
        /// Taken with Monitor.TryEnter so that a timer tick arriving while a snapshot is still
        /// running is skipped instead of waiting.
        /// </summary>
        private static readonly object MetricsCallbackLock = new object();
        /// <summary>
        /// Measures the current reporting window; it starts in Initialize and is restarted after
        /// each completed snapshot.
        /// </summary>
        private static Stopwatch _durationTimer = new Stopwatch();
        private static TimeSpan _cadence;
        private static System.Timers.Timer _scheduleTimerMetrics = new System.Timers.Timer();

        internal static void Initialize(TimeSpan cadence)
        {
            _cadence = cadence;
            // System.Timers.Timer raises Elapsed on thread-pool threads, so ticks can overlap,
            // which the callback lock handles.
            _scheduleTimerMetrics.Elapsed += new System.Timers.ElapsedEventHandler(SnapshotMetrics);
            _scheduleTimerMetrics.AutoReset = true;
            // The interval is in milliseconds, so a one-minute cadence becomes 60000.
            _scheduleTimerMetrics.Interval = _cadence.TotalMilliseconds;
            _scheduleTimerMetrics.Enabled = true;
            _durationTimer.Start();
        }

        /// <summary>
        /// Only a runtime type of exactly SampledMetric goes to the sampled map; every other type
        /// is stored as an AggregatedMetric. The key is CounterName_InstanceName, so Latency and eu
        /// give Latency_eu, and a null instance gives Latency_. A key already present for the
        /// logger throws ArgumentException.
        /// </summary>
        internal static void RegisterMetric<T>(ILogger logger, T metric) where T: BaseCounter, IDisposable
        {
            if (metric.GetType() == typeof(SampledMetric))
            {
                if (!AllSampledMetrics.GetOrAdd(logger, t => new ConcurrentDictionary<string, SampledMetric>()).TryAdd(metric.CounterName + "_" + metric.InstanceName, (SampledMetric)Convert.ChangeType(metric, typeof(SampledMetric))))
                {
                    throw new ArgumentException("SampledMetric ({0}) with this name and instance is already registered with this logger.", metric.CounterName + "_" + metric.InstanceName);
                }
                
            }
            else
            {
                if (!AllAggregatedMetrics.GetOrAdd(logger, t => new ConcurrentDictionary<string, AggregatedMetric>()).TryAdd(metric.CounterName + "_" + metric.InstanceName, (AggregatedMetric)Convert.ChangeType(metric, typeof(AggregatedMetric))))
                {
                    throw new ArgumentException("AggregatedMetric ({0}) with this name and instance is already registered with this logger.", metric.CounterName + "_" + metric.InstanceName);
                }
                    
            }
        }

        /// <summary>
        /// An unknown logger or key is ignored, and an emptied inner map stays in place.
        /// </summary>
        internal static void RemoveMetric<T>(ILogger logger, T metric) where T: BaseCounter, IDisposable
        {
            if (metric.GetType() == typeof(SampledMetric))
            {
                ConcurrentDictionary<string, SampledMetric> sampledMetrics;
                if (AllSampledMetrics.TryGetValue(logger, out sampledMetrics))
                {
                    SampledMetric removed;
                    sampledMetrics.TryRemove(metric.CounterName + "_" + metric.InstanceName, out removed);
                }
            }
            else
            {
                ConcurrentDictionary<string, AggregatedMetric> aggregatedMetrics;
                if (AllAggregatedMetrics.TryGetValue(logger, out aggregatedMetrics))
                {
                    AggregatedMetric removed;
                    aggregatedMetrics.TryRemove(metric.CounterName + "_" + metric.InstanceName, out removed);
                }
            }
        }

        /// <summary>
        /// Returns the existing metric for the same logger, name and instance; objectClass,
        /// objectId and properties apply only when it is first created. Under a race
        /// ConcurrentDictionary may run the factory more than once, but only one instance is stored
        /// and returned.
        /// </summary>
        internal static OperationMetric GetorAddOperationMetric(ILogger logger, string operationName, string instanceName = null, string objectClass = null, string objectId = null, EventProperties properties = null)
        {
            return AllOperationMetrics
                .GetOrAdd(logger, t => new ConcurrentDictionary<string, OperationMetric>())
                .GetOrAdd(operationName + "_" + instanceName, t => new OperationMetric(operationName, instanceName, objectClass, objectId, properties));
        }

        internal static void SnapshotMetrics(Object source, System.Timers.ElapsedEventArgs e)
        {
            // A false result means another snapshot holds the lock, so this tick does nothing and
            // the stopwatch keeps running.
            if (Monitor.TryEnter(MetricsCallbackLock))
            {
                try
                {
                    SnapshotSampledMetrics();
                    SnapshotAggregatedMetrics();
                    SnapshotOperations();
                    // Restarting only after all three passes begins the next window; the two
                    // aggregate passes each read the elapsed time at their own start.
                    _durationTimer.Restart();
                }
                finally
                {
                    Monitor.Exit(MetricsCallbackLock);
                }
            }
        }

        internal static void SnapshotSampledMetrics()
        {
            foreach (KeyValuePair<ILogger, ConcurrentDictionary<string, SampledMetric>> singleLogger in AllSampledMetrics)
            {
                ILogger logger = singleLogger.Key;
                // Only metrics with samples are logged, and nothing is reset here, so each
                // snapshot reports the current Value.
                foreach (SampledMetric sampledMetric in singleLogger.Value.Select(sampledMetricPair => sampledMetricPair.Value).Where(sampledMetric => sampledMetric.HasSamples))
                {
                    logger.LogSampledMetric(sampledMetric.CounterName, sampledMetric.Value, null, sampledMetric.InstanceName, null, null, null);
                }
            }
        }

        internal static void SnapshotAggregatedMetrics()
        {
            // Elapsed time of the current window in 100ns ticks, divided by 10.
            long duration = _durationTimer.Elapsed.Ticks/10;
            foreach (KeyValuePair<ILogger, ConcurrentDictionary<string, AggregatedMetric>> singleLogger in AllAggregatedMetrics)
            {
                ILogger logger = singleLogger.Key;
                foreach (AggregatedMetric aggregatedMetric in singleLogger.Value.Select(aggregatedMetricPair => aggregatedMetricPair.Value).Where(aggregatedMetric => aggregatedMetric.HasSamples))
                {
                    Dictionary<AggregateType, double> aggregates = new Dictionary<AggregateType, double>();

                    aggregates.Add(AggregateType.Maximum, aggregatedMetric.Max);
                    aggregates.Add(AggregateType.Minimum, aggregatedMetric.Min);
                    aggregates.Add(AggregateType.Average, aggregatedMetric.Average);
                    
                    // Values are copied into extractedData before Reset, so the logged record
                    // carries this window's figures.
                    AggregatedMetricData extractedData = new AggregatedMetricData(aggregatedMetric.CounterName, duration, aggregatedMetric.SampleCount)
                    {
                        InstanceName = aggregatedMetric.InstanceName,
                        Aggregates = aggregates,
                    };

                    aggregatedMetric.Reset();
                    logger.LogAggregatedMetric(extractedData, null);
                }
            }
        }

        internal static void SnapshotOperations()
        {
            // Ticks are 100 ns, so dividing by 10 gives microseconds: a 60 s window is 600,000,000
            // ticks and is reported as 60,000,000.
            long duration = _durationTimer.Elapsed.Ticks/10;
            foreach (KeyValuePair<ILogger, ConcurrentDictionary<string, OperationMetric>> singleLogger in AllOperationMetrics)
            {
                ILogger logger = singleLogger.Key;
                // Unlike the other passes, every operation metric is logged even when TotalCount
                // is zero.
                foreach (KeyValuePair<string, OperationMetric> operationMetricPair in singleLogger.Value)
                {
                    OperationMetric operationMetric = operationMetricPair.Value;

                    Dictionary<AggregateType, double> aggregates = new Dictionary<AggregateType, double>();

                    aggregates.Add(AggregateType.Minimum, operationMetric.MinDuration);
                    aggregates.Add(AggregateType.Maximum, operationMetric.MaxDuration);
                    // Sum is rebuilt from the average: 4 calls averaging 12.5 ms give 50.
                    aggregates.Add(AggregateType.Sum, operationMetric.AverageDuration * operationMetric.TotalCount);
                    aggregates.Add(AggregateType.Average, operationMetric.AverageDuration);
                    
                    AggregatedMetricData extractedData = new AggregatedMetricData(operationMetric.CounterName, duration, operationMetric.TotalCount)
                    {
                        Aggregates = aggregates,
                        InstanceName = operationMetric.InstanceName,
                        ObjectClass = operationMetric.ObjectClass,
                        ObjectId = operationMetric.ObjectId,
                    };

                    // When the metric was created with properties, that same object receives
                    // FailedCount and the event type on each snapshot; otherwise a new one is made
                    // every time.
                    EventProperties properties = operationMetric.Properties ?? new EventProperties();

                    properties.SetProperty("FailedCount", operationMetric.FailCount.ToString(), PiiType.None);
                    properties.SetTypeInternallyWithoutPrefix("AggregatedMetricQOS");

                    Preconditions.IsNotNull(logger, "Currently we do not support custom ILogger implementations.");
                    logger.LogAggregatedMetric(extractedData, properties);
                    // Reset runs after logging here, clearing recorded durations and the failure
                    // count for the next window.
                    operationMetric.Reset();
                }
            }
        }

        /// <summary>
        /// Replaces every map and the stopwatch, leaving the new stopwatch unstarted, and disposes
        /// the timer along with its Elapsed subscription. The new timer stays unconfigured and
        /// disabled until Initialize runs again.
        /// </summary>
        internal static void BackToUninitialized()
        {
            AllAggregatedMetrics = new ConcurrentDictionary<ILogger, ConcurrentDictionary<string, AggregatedMetric>>();
            AllOperationMetrics = new ConcurrentDictionary<ILogger, ConcurrentDictionary<string, OperationMetric>>();
            AllSampledMetrics = new ConcurrentDictionary<ILogger, ConcurrentDictionary<string, SampledMetric>>();
            _durationTimer = new Stopwatch();
            _scheduleTimerMetrics.Dispose();
            _scheduleTimerMetrics = new System.Timers.Timer();
        }
    }
}
