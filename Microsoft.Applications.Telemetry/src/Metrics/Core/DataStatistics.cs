/*
 * Accumulates minimum, maximum, count, sum and sum of squares for a stream of doubles. It
 * refreshes the average on each value and derives the sample standard deviation on demand from the
 * sums alone. Because only sums are kept, Merge can combine two instances without their samples
 * and leaves both inputs unaltered.
 */
using System;

namespace Microsoft.Applications.Telemetry.Metrics.Core
{
    /// <summary>
    /// Holds statistics about specific metric, min, max, sum and stdDev
    /// </summary>
    public class DataStatistics
    {
        public double? Min { get; private set; }
        public double? Max { get; private set; }
        public double Sum { get; private set; }
        public long SamplesNum { get; private set; }
        public double SquaresSum { get; private set; }
        /// <summary>
        /// A running average
        /// </summary>
        public double? Avg { get; private set; }
        /// <summary>
        /// Sample standard deviation from the sums: for values 2 and 4, n is 2, Sum is 6 and
        /// SquaresSum is 20, so (2*20-36)/(2*1) is 2 and the result is about 1.414. Math.Max clamps
        /// a slightly negative rounding result to 0 so that Math.Sqrt never receives it.
        /// </summary>
        public double? StdDev
        {
            get
            {
                if (SamplesNum == 0)
                {
                    return null;
                }
                // One sample returns 0 directly, which also keeps n*(n-1) from being zero in the
                // divisor.
                if (SamplesNum == 1)
                {
                    return 0.0;
                }

                // -- stdDev^2 = (n*sum(x^2) - (sum(x))^2) / (n*(n - 1)) -> see http://en.wikipedia.org/wiki/Standard_deviation#Rapid_calculation_methods
                return Math.Sqrt(Math.Max(0.0, (SamplesNum * SquaresSum - Sum * Sum) / (SamplesNum * (SamplesNum - 1))));
            }
        }

        public override string ToString()
        {
            return String.Format("Min: {0}, Max: {1}, Sum: {2}, SquaresSum: {3}, SamplesNum: {4}",
                Min, Max, Sum, SquaresSum, SamplesNum);
        }

        public bool IsEmpty()
        {
            return SamplesNum == 0;
        }

        /// <summary>
        /// Min and Max are null until the first value, which then sets both.
        /// </summary>
        public void AddValue(double value)
        {
            // -- Update Min, max, sum and count
            Min = Min.HasValue ? Math.Min(Min.Value, value) : value;
            Max = Max.HasValue ? Math.Max(Max.Value, value) : value;
            SamplesNum++;
            Sum += value;
            SquaresSum += value * value;
            Avg = Sum / SamplesNum;
        }

        public static DataStatistics Merge(DataStatistics statistics1, DataStatistics statistics2)
        {
            DataStatistics dataStatistics = new DataStatistics();
            if (statistics1.IsEmpty() && statistics2.IsEmpty())
            {
                return dataStatistics;
            }

            if (statistics1.IsEmpty())
            {
                // All backing fields are value types, so a memberwise copy is fully independent of
                // its source.
                return (DataStatistics)statistics2.MemberwiseClone();
            }

            if (statistics2.IsEmpty())
            {
                return (DataStatistics)statistics1.MemberwiseClone();
            }

            dataStatistics.Min = Math.Min(statistics1.Min.Value, statistics2.Min.Value);
            dataStatistics.Max = Math.Max(statistics1.Max.Value, statistics2.Max.Value);
            dataStatistics.SamplesNum = statistics1.SamplesNum + statistics2.SamplesNum;
            dataStatistics.Sum = statistics1.Sum + statistics2.Sum;
            dataStatistics.SquaresSum = statistics1.SquaresSum + statistics2.SquaresSum;
            // Avg comes from the merged totals, not from the two averages: {2,4} with Avg 3 merged
            // with {9} gives Sum 15 over 3 samples, so Avg is 5.
            dataStatistics.Avg = dataStatistics.Sum/dataStatistics.SamplesNum;
            return dataStatistics;
        }
    }
}
