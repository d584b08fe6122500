using System;
using System.Collections.Generic;
using Microsoft.Applications.Telemetry.Diagnostics;

namespace Microsoft.Applications.Telemetry.Metrics.Core
{
    /// <summary>
    /// Utility class for merging several calls of Emit before invoking the real emit method.
    /// </summary>
    internal class AggregatedMetricMerger : IAggregatedMetricEmitter
    {
        /// <summary>
        /// Values of 1 or less emit on every call.
        /// </summary>
        private readonly int _callsToMerge;

        private readonly List<IAggregatedMetricEmitter> _emitters;

        /// <summary>
        /// Holds the merge of every call since the last emission. A key seen in only some calls is
        /// kept until the next emission.
        /// </summary>
        private Dictionary<string, AggregatedStatistics> _metricToStatistics;
        private readonly object _lock;
        private int _mergedCalls;

        /// <param name="callsToMerge">i.e. in the case of value 5 the data will be emitted once every 5 calls to Emit.</param>
        /// <param name="emitters">When emit is invoked this list will receive the emit call. </param>
        internal AggregatedMetricMerger(
            int callsToMerge,
            List<IAggregatedMetricEmitter> emitters)
        {
            _callsToMerge = callsToMerge;
            _emitters = emitters;
            _metricToStatistics = new Dictionary<string, AggregatedStatistics>();
            _lock = new object();
            _mergedCalls = 0;
        }

        /// <summary>
        /// Merges the statistics. (Merges only specific names, not affecting data for other metrics)
        /// If it's time i.e. 5 times merged, emit is called (once per emission time, in all listeners)
        /// </summary>
        /// <param name="toEmit"></param>
        public void Emit(Dictionary<string, AggregatedStatistics> toEmit)
        {
            Dictionary<string, AggregatedStatistics> toEmitMerged = null;
            lock (_lock)
            {
                foreach (KeyValuePair<string, AggregatedStatistics> statsKvp in toEmit)
                {
                    if (!_metricToStatistics.ContainsKey(statsKvp.Key))
                    {
                        // The first value for a key is stored as given; later merges create new
                        // objects, so this one is not modified.
                        _metricToStatistics[statsKvp.Key] = statsKvp.Value;
                    }
                    else
                    {
                        _metricToStatistics[statsKvp.Key] =
                            AggregatedStatistics.Merge(_metricToStatistics[statsKvp.Key], statsKvp.Value);
                    }
                }

                // With _callsToMerge at 5, the fifth call emits the merged data and the count goes
                // back to 0.
                _mergedCalls++;
                if (_mergedCalls >= _callsToMerge)
                {
                    toEmitMerged = ExtractAndResetNoLock();
                }
            } //end of lock

            // Listeners run outside the lock, so a slow listener does not block other callers of
            // Emit.
            if (toEmitMerged != null)
            {
                CallListenerExceptionSafe(toEmitMerged);
            }
        }

        /// <summary>
        /// Every listener gets the same dictionary instance. An exception from one listener is
        /// traced and does not stop the others.
        /// </summary>
        private void CallListenerExceptionSafe(Dictionary<string, AggregatedStatistics> toEmit)
        {
            foreach (IAggregatedMetricEmitter emitter in _emitters)
            {
                try
                {
                    emitter.Emit(toEmit);
                }
                catch (Exception e)
                {
                    LimitingTraceLogger.TraceWarning("Exception in the listener: {0}", e);
                }
            }
        }

        private Dictionary<string, AggregatedStatistics> ExtractAndResetNoLock()
        {
            // The old dictionary is handed out whole and a fresh one takes its place, so later
            // Emit calls never touch the data being emitted.
            Dictionary<string, AggregatedStatistics> toEmit = _metricToStatistics;
            _metricToStatistics = new Dictionary<string, AggregatedStatistics>();
            _mergedCalls = 0;
            return toEmit;
        }

    }
}
