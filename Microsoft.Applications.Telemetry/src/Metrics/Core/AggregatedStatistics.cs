/*
 * Couples running numeric statistics with a fixed-boundary histogram so that each recorded value
 * feeds both. Merge combines two instances into a new object by merging each part through its own
 * Merge. FromOptions creates an empty instance whose histogram uses the boundaries from
 * MetricOptions.
 */
using System;
using Microsoft.Applications.Telemetry.External;

namespace Microsoft.Applications.Telemetry.Metrics.Core
{
    /// <summary>
    /// Holds statistics and histogram for a metric
    /// </summary>
    public class AggregatedStatistics
    {
        public DataStatistics DataStatistics { get; private set; }
        public FixedBoundaryHistogram Histogram { get; private set; }
        public TimeSpan Duration { get; set; }

        public AggregatedStatistics(
            DataStatistics dataStatistics,
            FixedBoundaryHistogram histogram)
        {
            DataStatistics = Preconditions.IsNotNull(dataStatistics, "dataStatistics");
            Histogram = Preconditions.IsNotNull(histogram, "histogram");
        }

        public void AddValue(double value)
        {
            DataStatistics.AddValue(value);
            // The histogram takes whole numbers, so the cast truncates toward zero: 3.9 is counted
            // as 3 and -2.7 as -2, while DataStatistics keeps the exact value.
            Histogram.AddValue((long)value);
        }

        public bool IsDefaultHistogram()
        {
            // A histogram with a single bucket counts as the default one, and ToString then prints
            // NA in place of its buckets.
            return Histogram.GetCountsInEachBucket().Length == 1;
        }

        public override string ToString()
        {
            return String.Format("stats: [{0}], histogram: [{1}]]",
                DataStatistics, IsDefaultHistogram() ? "NA" : Histogram.ToString());
        }

        public static AggregatedStatistics Merge(AggregatedStatistics statistics1, AggregatedStatistics statistics2)
        {
            DataStatistics dataStatistics = DataStatistics.Merge(statistics1.DataStatistics, statistics2.DataStatistics);
            FixedBoundaryHistogram histogram = FixedBoundaryHistogram.Merge(statistics1.Histogram, statistics2.Histogram);
            // Duration is not passed on, so the merged result starts with TimeSpan.Zero.
            return new AggregatedStatistics(dataStatistics, histogram);
        }

        public static AggregatedStatistics FromOptions(MetricOptions options)
        {
            DataStatistics dataStatistics = new DataStatistics();
            FixedBoundaryHistogram histogram = new FixedBoundaryHistogram(options.HistogramBoundaries);
            return new AggregatedStatistics(dataStatistics, histogram);
        }
    }
}
