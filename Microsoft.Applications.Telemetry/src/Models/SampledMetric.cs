using System;
using System.Threading;
using Microsoft.Applications.Telemetry.Metrics;

namespace Microsoft.Applications.Telemetry.Models
{
    /// <summary>
    /// SampledMetric counter class
    /// </summary>
    public sealed class SampledMetric : BaseCounter, IDisposable
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="metricName">metric name</param>
        /// <param name="instanceName">instance name</param>
        /// <param name="initialValue">Initial value of the metric</param>
        /// <param name="logger">Logger to which the metric should be logged. If this is not set, it will be logged to InternalLogManager logger</param>
        public SampledMetric(string metricName, string instanceName = null, double? initialValue = null, ILogger logger = null)
            : base(metricName, instanceName)
        {
            this._logger = logger ?? InternalLogManager.GetLogger();
            // Registered in the constructor, so MetricsManager tracks the metric from creation
            // until Dispose removes it.
            MetricsManager.RegisterMetric(_logger, this);
            // Without an initial value, HasSamples stays false until the first PushMetric.
            if (initialValue.HasValue)
            {
                this._hasSamples = true;
                this._currentValue = initialValue.Value;
            }
        }

        /// <summary>
        /// metric value
        /// </summary>
        internal double Value
        {
            get
            {
                return _currentValue;
            }
        }

        #region Internal

        private double _currentValue;
        private bool _hasSamples;

        /// <summary>
        /// HasSample
        /// </summary>
        internal override bool HasSamples
        {
            get { return this._hasSamples; }
        }

        #endregion Internal

        /// <summary>
        /// Set value of the metric.
        /// Thigs counter is used to measure the current value of the variable
        /// This should be used to measure things like
        /// a) Fetch the battery levels of the device and measure it at the point of
        ///    event. The counter will log the value of the battery ar the time of event.
        ///
        /// 
        /// </summary>
        public void PushMetric(double value)
        { 
            if (this._disposed)
            {
                return;
            }

            this._hasSamples = true;
            // Interlocked.Exchange writes the 64-bit double atomically, so a concurrent read of
            // Value never sees a half-written value.
            Interlocked.Exchange(ref _currentValue, value);
        }

        #region IDisposable Members
        /// <summary>
        /// dispose function to call to release resources.
        /// </summary>
        public void Dispose()
        {
            // Removed from MetricsManager before the flag is set; later PushMetric calls are
            // ignored.
            MetricsManager.RemoveMetric(_logger, this);
            _disposed = true;
        }
        private bool _disposed;
        private ILogger _logger;

        #endregion IDisposable Members
    }
}
