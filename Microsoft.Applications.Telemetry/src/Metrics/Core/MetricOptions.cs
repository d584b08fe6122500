using System;
using System.Diagnostics.CodeAnalysis;

namespace Microsoft.Applications.Telemetry.Metrics.Core
{
    /// <summary>
    /// Class that represents the different options associated with a metric.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class MetricOptions : Attribute
    {
        public MetricType Type { get; private set; }

        public long[] HistogramBoundaries { get; private set; }

        /// <summary>
        /// Create an instance of MetricsOption.
        /// </summary>
        /// <param name="type">type of metric.</param>
        /// <param name="histogramBoundaries">Boundaries for creating the histogram. Pass null if you don't want a histogram.</param>
        public MetricOptions(MetricType type = MetricType.Default, long[] histogramBoundaries = null)
        {
            Type = type;
            // A null argument is replaced by the shared DefaultHistogramBoundaries instance, which
            // marks "no histogram".
            HistogramBoundaries = histogramBoundaries ?? DefaultHistogramBoundaries;
        }

        /// <summary>
        /// Indicates if a histogram is required for the given metric or not.
        /// A metric is considered "required" if the histogramBoundaries given isn't null
        /// </summary>
        /// <returns>true if a histogram is required</returns>
        public bool IsHistogramRequested()
        {
            // This compares references, not contents. A caller's own { long.MaxValue } array
            // therefore counts as a requested histogram.
            return HistogramBoundaries != DefaultHistogramBoundaries;
        }
        public static MetricOptions Default()
        {
            return new MetricOptions();
        }

        /// <summary>
        /// Enum that indicates the type of metric
        /// </summary>
        public enum MetricType
        {
            /// Counts the number of times a call has been seen
            Count,

            /// Normal metric, increases perf based on the metric emitters attached.
            Default
        }

        /// <summary>
        /// A single MaxValue boundary yields a one-bucket histogram. This exact instance is the
        /// marker IsHistogramRequested checks for.
        /// </summary>
        static readonly long[] DefaultHistogramBoundaries = { long.MaxValue };
    }
}
