using System.Collections.Generic;

namespace Microsoft.Applications.Telemetry.Metrics.Core
{
    /// <summary>
    /// Per-name options with a fallback. Names are matched with the dictionary's default
    /// case-sensitive ordinal comparison.
    /// </summary>
    public class MetricOptionsDb : IMetricOptionsDb
    {
        private readonly Dictionary<string, MetricOptions> _metricNameToOptions;

        /// <summary>
        /// Default metrics that will be returned when the db contains no entry for a metric.
        /// </summary>
        public MetricOptions DefaultMetricOptions { get; private set; }

        public MetricOptionsDb(MetricOptions defaultOptions)
        {
            DefaultMetricOptions = defaultOptions;
            _metricNameToOptions = new Dictionary<string, MetricOptions>();
        }

        /// <summary>
        /// Gets the options for the given metric name.
        /// </summary>
        /// <param name="metricName">Name of the metric whose options to retrieve.</param>
        /// <returns>The options for the metric.</returns>
        public MetricOptions GetOptions(string metricName)
        {
            // Unknown names get DefaultMetricOptions, which is whatever the constructor received,
            // null included. A null name throws from ContainsKey.
            return _metricNameToOptions.ContainsKey(metricName) ? _metricNameToOptions[metricName] : DefaultMetricOptions;
        }

        /// <summary>
        /// Adds an options for the given metric, or updates an existing options for it.
        /// </summary>
        /// <param name="metricName">Name of the metric whose options to add/update.</param>
        /// <param name="options">Options to add/update for the metric.</param>
        public void AddOrUpdate(string metricName, MetricOptions options)
        {
            // The indexer replaces an existing entry instead of throwing on duplicates as Add
            // would.
            _metricNameToOptions[metricName] = options;
        }
    }
}
