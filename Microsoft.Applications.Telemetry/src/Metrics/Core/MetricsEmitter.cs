using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using Microsoft.Applications.Telemetry.External;
using Microsoft.Applications.Telemetry.Diagnostics;

namespace Microsoft.Applications.Telemetry.Metrics.Core
{
    /// <summary>
    /// Aggregates values per metric name. Every _resetInterval it hands the finished window to each
    /// emitter and starts an empty one.
    /// </summary>
    class MetricsEmitter : IMetricEmitter
    {
        private readonly TimeSpan _resetInterval;
        private readonly IMetricOptionsDb _optionsDb;
        private readonly List<IAggregatedMetricEmitter> _emitters;

        // Dictionaries are not thread safe...
        private Dictionary<string, AggregatedStatistics> _metricToStatistics;
        private readonly object _lock;
        private readonly object _emitTimeoutLock;

        private System.Diagnostics.Stopwatch _durationWatch;
        private System.Threading.Timer _timer;
        private volatile bool _isStopped;

        /// <summary>
        /// Initializes a new instance of the <see cref="MetricsEmitter"/> class.
        /// </summary>
        /// <param name="resetInterval">Interval between successively resetting and emitting aggregated data.</param>
        /// <param name="optionsDb">Options database for the telemetry manager.</param>
        /// <param name="emitters">Emitters for pre-aggregated data.</param>
        public MetricsEmitter(TimeSpan resetInterval, IMetricOptionsDb optionsDb, IEnumerable<IAggregatedMetricEmitter> emitters)
        {
            _resetInterval = resetInterval;
            _optionsDb = optionsDb;
            // Copied once, so later changes to the passed sequence do not change the emitter set.
            _emitters = emitters.ToList();
            _metricToStatistics = new Dictionary<string, AggregatedStatistics>();
            _lock = new object();
            _emitTimeoutLock = new object();
            _timer = null;
        }

        public void EmitMetricValue(string metric, double value)
        {
            // _lock guards _metricToStatistics, which ExtractAndReset swaps out on the timer
            // thread.
            lock (_lock)
            {
                // Options are read once per metric per window, when its first value in that window
                // arrives.
                if (!_metricToStatistics.ContainsKey(metric))
                {
                    var summaryData = AggregatedStatistics.FromOptions(_optionsDb.GetOptions(metric));
                    _metricToStatistics.Add(metric, summaryData);
                }
                _metricToStatistics[metric].AddValue(value);
            }
        }

        public void Start()
        {
            // Start may run only once, since a second timer would emit the same data twice.
            Preconditions.IsNull(_timer, "Start() called twice?");
            // Started before the timer so the first window's Duration is measured from here.
            _durationWatch = System.Diagnostics.Stopwatch.StartNew();
            // timers must be abandoned as the lifetime of our class is the same as the entire process
            _timer = new System.Threading.Timer(EmitTimeout, null, _resetInterval, _resetInterval);
        }

        public void Stop()
        {
            Preconditions.IsNotNull(_timer, "Stop() called before Start()?");
            Preconditions.IsTrue(!_isStopped, "Stop() called twice?");

            // _timer.Change(-1, -1) stops further ticks. The final EmitTimeout then flushes the
            // partial window.
            _isStopped = true;
            _timer.Change(-1, -1);
            EmitTimeout(null);
        }

        /// <summary>
        /// Will invoked every ResetInterval to dispatch the metric to the registered listeners.
        /// </summary>
        /// <param name="unused"></param>
        private void EmitTimeout(object unused)
        {
            try
            {
                // Timer callbacks can overlap on pool threads, and with Stop. This lock emits one
                // window at a time.
                lock (_emitTimeoutLock)
                {
                    CallListenerExceptionSafe();
                }
            }
            catch (Exception e)
            {
                // Nothing may escape a timer callback, because an unhandled exception on a pool
                // thread ends the process.
                LimitingTraceLogger.TraceWarning("Exception while emitting aggregates:", e);
            }
        }

        private void CallListenerExceptionSafe()
        {
            // Every emitter receives the same dictionary and the same statistics objects.
            var statistics = ExtractAndReset();
            foreach (var emitter in _emitters)
            {
                try
                {
                    emitter.Emit(statistics);
                }
                catch (Exception e)
                {
                    //catch all exceptions here since we don't want to put the burden of catching them on the client.
                    LimitingTraceLogger.TraceWarning("Exception in the listener: {0}", e);
                }
            }
        }

        private Dictionary<string, AggregatedStatistics> ExtractAndReset()
        {
            lock (_lock)
            {
                // Elapsed time is read, the watch restarted and the dictionary swapped under one
                // lock, so Duration covers exactly the values in the window.
                var duration = _durationWatch.Elapsed;
                _durationWatch.Restart();
                var snapshot = _metricToStatistics;
                // Values are not copied. Each statistics object gets its Duration set, and after
                // the swap below EmitMetricValue no longer reaches them.
                var duplicate = snapshot.ToDictionary(nameAndData => nameAndData.Key, nameAndData => AddDurationToStatistics(nameAndData.Value, duration));
                _metricToStatistics = new Dictionary<string, AggregatedStatistics>();

                return duplicate;
            }
        }

        /// <summary>
        /// Mutates and returns the same instance so it can be used inside ToDictionary.
        /// </summary>
        private AggregatedStatistics AddDurationToStatistics(AggregatedStatistics statistics, TimeSpan duration)
        {
            statistics.Duration = duration;
            return statistics;
        }
    }
}
