/*
 * Turns each named AggregatedStatistics into an AggregatedMetricData and hands each to a logger.
 * Each entry carries the duration in microseconds, the sample count and the available aggregates,
 * plus histogram buckets when a non-default histogram is present. The logger is the Logger field
 * when set, otherwise one fetched for the tenant token.
 */
namespace Microsoft.Applications.Telemetry.Metrics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Applications.Telemetry.Metrics.Core;

    public class AriaAggregatedMetricEmitter : IAggregatedMetricEmitter
    {
        private readonly string _tenantToken;
        private readonly EventProperties _properties;
        /// <summary>
        /// Can be set from inside the assembly to replace the logger looked up in Emit.
        /// </summary>
        internal ILogger Logger;

        /// <summary>
        /// A tick is 100 ns, so 10 ticks make one microsecond.
        /// </summary>
        private const long TicksPerMicrosecond = 10;

        public AriaAggregatedMetricEmitter(string tenantToken = null, EventProperties properties = null)
        {
            _tenantToken = tenantToken;
            _properties = properties;
        }

        public void Emit(Dictionary<string, AggregatedStatistics> metricNameToData)
        {
            // Looked up once per Emit call, not once per metric.
            ILogger logger = Logger ?? InternalLogManager.GetLogger(_tenantToken, null);
            foreach (var metric in metricNameToData)
            {
                // Integer division truncates: a 2.5 ms duration is 25,000 ticks and is emitted as
                // 2,500, while 15 ticks becomes 1.
                var aggregatedData = new AggregatedMetricData(
                    metric.Key,
                    metric.Value.Duration.Ticks / TicksPerMicrosecond,
                    metric.Value.DataStatistics.SamplesNum)
                {
                    Aggregates = GetAggregatedMetrics(metric.Value.DataStatistics)
                };

                if (!metric.Value.IsDefaultHistogram())
                {
                    aggregatedData.Buckets = this.GetBuckets(metric.Value.Histogram);
                }

                // The same properties object is passed with every metric.
                logger.LogAggregatedMetric(aggregatedData, _properties);
            }
        }

        internal IDictionary<long, long> GetBuckets(FixedBoundaryHistogram histogram)
        {
            // Each key is a bucket's inclusive upper bound, and each value is that bucket's count.
            return
                histogram.GetBuckets()
                    .ToDictionary(
                        bucket => bucket.EndInclusive,
                        bucket => bucket.Count);
        }

        internal IDictionary<AggregateType, double> GetAggregatedMetrics(DataStatistics dataStats)
        {
            var aggregates = new Dictionary<AggregateType, double>();
            // Min, Max and Average are included only when they have values, while Sum and
            // SumOfSquares are always present.
            if (dataStats.Min.HasValue)
            {
                aggregates.Add(AggregateType.Minimum, dataStats.Min.Value);
            }

            if (dataStats.Max.HasValue)
            {
                aggregates.Add(AggregateType.Maximum, dataStats.Max.Value);
            }

            if (dataStats.Avg.HasValue)
            {
                aggregates.Add(AggregateType.Average, dataStats.Avg.Value);
            }

            aggregates.Add(AggregateType.Sum, dataStats.Sum);
            aggregates.Add(AggregateType.SumOfSquares, dataStats.SquaresSum);

            return aggregates;
        }
    }
}
