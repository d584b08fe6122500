/*
 * Collects pushed double values into a Diagnostics.Stats accumulator and exposes its min, max,
 * average and sample count as a counter registered with MetricsManager. PushMetric feeds values
 * until Dispose unregisters the metric, and Reset clears the accumulated statistics.
 */
using System;

namespace Microsoft.Applications.Telemetry.Models
{
    /// <summary>
    /// Class to represent aggregated form of metrics.
    /// </summary>
    public sealed class AggregatedMetric : Metrics.BaseCounter, IDisposable
    {
        private Diagnostics.Stats statistics;
        private bool _disposed;
        private ILogger _logger;

        internal double Min { get { return statistics.GetMin(); } }

        internal double Max { get { return statistics.GetMax(); } }

        internal double Average { get { return statistics.GetAverage(); } }

        internal long SampleCount { get { return statistics.GetNumberOfSamples(); } }

        internal override bool HasSamples
        {
            get
            {
                // True once at least one value has been pushed since construction or the last
                // Reset.
                return SampleCount > 0;
            }
        }

        public AggregatedMetric(string metricName, string instanceName = null, ILogger logger = null) : base(metricName, instanceName)
        {
            // The same logger is kept so that Dispose can remove the metric under the logger it
            // was registered with.
            _logger = logger ?? InternalLogManager.GetLogger();
            Metrics.MetricsManager.RegisterMetric(_logger, this);
            statistics = new Diagnostics.Stats();
        }

        public void PushMetric(double value)
        {
            // After Dispose, values are silently dropped rather than raising an error.
            if (_disposed)
            {
                return;
            }

            statistics.Push(value);
        }

        /// <summary>
        /// Cleanup managed and unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // A repeated Dispose returns here, so the metric is removed only once.
            if (_disposed)
            {
                return;
            }

            Metrics.MetricsManager.RemoveMetric(_logger, this);
            _disposed = true;
        }

        internal void Reset()
        {
            statistics.Reset();
        }
    }
}
