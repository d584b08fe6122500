using Microsoft.Applications.Telemetry.Diagnostics;
using System.Diagnostics;
using System.Threading;

namespace Microsoft.Applications.Telemetry.Metrics
{
    /// <summary>
    /// Times one operation with a single stopwatch. Overlapping Begin calls on the same instance
    /// restart that stopwatch rather than timing each call separately.
    /// </summary>
    internal sealed class OperationMetric : BaseCounter, System.IDisposable
    {
        private long _failureCount = 0;
        internal EventProperties Properties { get; private set; }
        internal string ObjectClass { get; private set; }
        internal string ObjectId { get; private set; }
        
        private readonly Stats _statistics;

        private readonly Stopwatch _metricStopwatch;

        /// <summary>
        /// Whole milliseconds are pushed, so a 0.9 ms call records 0.
        /// </summary>
        private void RecordTime()
        {
            _metricStopwatch.Stop();
            _statistics.Push(_metricStopwatch.ElapsedMilliseconds);
        }

        /// <summary>
        /// The number of times this check point was marked failed.
        /// </summary>
        internal long FailCount { get { return _failureCount; } }
        
        /// <summary>
        /// Min execution of this check point
        /// </summary>

        internal double MinDuration { get { return _statistics.GetMin(); } }
        
        /// <summary>
        /// Max execution of this checkpoint
        /// </summary>
        internal double MaxDuration { get { return _statistics.GetMax(); } }
        
        /// <summary>
        /// Average execution of this checkpoint
        /// </summary>
        internal double AverageDuration { get { return _statistics.GetAverage(); } }
        
        /// <summary>
        /// Number of times this checkpoint was invoked.
        /// </summary>
        internal long TotalCount { get { return _statistics.GetNumberOfSamples(); } }

        internal override bool HasSamples { get { return _statistics.GetNumberOfSamples()>0; } }

        /// <summary>
        /// Starts with no samples and a fail count of zero.
        /// </summary>
        internal OperationMetric(string operationName, string instanceName = null, string objectClass = null, string objectId = null, EventProperties properties = null) : base(operationName, instanceName)
        {
            _statistics = new Stats();
            _failureCount = 0;
            _metricStopwatch = new Stopwatch();

            ObjectClass = objectClass;
            ObjectId = objectId;
            Properties = properties;
        }

        /// <summary>
        /// Begin a metric
        /// </summary>
        public void Begin()
        {
            _metricStopwatch.Restart();
        }

        /// <summary>
        /// end a metric
        /// </summary>
        /// <param name="result">result of operation</param>
        public void End(ResultType result = ResultType.Success)
        {
            // End without a matching Begin pushes whatever the stopwatch last measured: zero after
            // a Reset, otherwise the previous duration again.
            RecordTime();
            // Any result other than Success counts as a failure; the duration is recorded in both
            // cases.
            if (result != ResultType.Success)
            {
                Interlocked.Increment(ref _failureCount);
            }
        }

        /// <summary>
        /// Clear all the metrics collected.
        /// </summary>
        internal void Reset()
        {
            _metricStopwatch.Reset();
            _statistics.Reset();
            // Interlocked keeps this consistent with concurrent increments from End.
            Interlocked.Exchange(ref _failureCount, 0);
        }

        public void Dispose()
        {
        }
    }
}
