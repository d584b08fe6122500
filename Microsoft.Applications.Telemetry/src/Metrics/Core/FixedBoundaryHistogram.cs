using System;
using Microsoft.Applications.Telemetry.External;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Applications.Telemetry.Metrics.Core
{
    /// <summary>
    /// Used to create a histogram with fixed boundaries.
    /// </summary>
    public class FixedBoundaryHistogram
    {
        // Array that stores the boundaries for the histogram.
        private readonly long[] _boundaries;
        
        // Array that effectively represents the buckets in the histogram and stores the count of values that fall into each bucket.
        // Equals the count of bucket boundaries + 1, i.e. counts of values <= min and > max.
        private readonly long[] _countOfItemsInEachBucket;
        
        // Min and max are included for some optimization.
        private readonly long _min;
        private readonly long _max;

        /// <summary>
        /// Inits the FixedBoundaryHistogram, given an array of boundaries for the histogram.
        /// </summary>
        /// <param name="boundaries">Array of boundaries for creating a histogram with fixed boundaries. Boundaries need not be sorted.</param>
        public FixedBoundaryHistogram(long[] boundaries)
        {
            Preconditions.IsNotNull(boundaries, "boundaries must not be null");
            Preconditions.IsTrue(boundaries.Length != 0, "boundaries must have at least 1 value");
            // The caller's array is sorted in place, and when it already ends in long.MaxValue
            // that same array becomes _boundaries without a copy.
            Array.Sort(boundaries);
            if(boundaries[boundaries.Length - 1] == long.MaxValue)
            {
                _boundaries = boundaries;
            }
            else
            {
                // Appends long.MaxValue as the top edge so the last bucket is closed. For example,
                // {10, 5} sorts to {5, 10} and becomes {5, 10, MaxValue}, giving buckets <=5,
                // (5,10] and >10.
                _boundaries = new long[boundaries.Length + 1];
                boundaries.CopyTo(_boundaries, 0);
                _boundaries[_boundaries.Length - 1] = Int64.MaxValue;
            }

            // Smallest boundary after the sort. Any value at or below it goes to bucket 0.
            _min = boundaries [0];
            // Highest real boundary, just below the MaxValue entry: {5, 10, MaxValue} gives 10.
            // With only one real boundary there are no middle buckets, and MaxValue here makes
            // AddValue send every value above _min to the last bucket.
            _max = _boundaries.Length > 2 ? _boundaries [_boundaries.Length - 2] : Int64.MaxValue;
            // One count per _boundaries entry. Count i holds values in (_boundaries[i-1],
            // _boundaries[i]], and count 0 holds values <= _boundaries[0].
            _countOfItemsInEachBucket = new long[_boundaries.Length];
        }

        /// <summary>
        /// Increments the correct bucket for the given value.
        /// </summary>
        /// <param name="value">Value to be added.</param>
        /// <param name="count">Count of values to be added.</param>
        public void AddValue(long value, int count = 1)
        {
            // If the value is less than the current minimum, store it in the 0th bucket
            if (value <= _min)
            {
                // Counts are not checked, so a negative count lowers the bucket.
                _countOfItemsInEachBucket [0] += count;
                return;
            }

            // If the value is greater than the highest boundary, store it in the last bucket
            if (value > _max || _max == Int64.MaxValue)
            {
                // This also catches the single-boundary case, where the search range 1..Length-2
                // would be empty.
                _countOfItemsInEachBucket [_countOfItemsInEachBucket.Length - 1] += count;
                return;
            }

            // Otherwise, search for the right bucket
            // The bucket that hold the current value is always the closet bucket before first value greater than it in the boundaries array.
            // Since the count of buckets is the count of boundaries + 1, the correct bucket count for that value is the count of the upper boundary
            FindAndUpdateBucket(value, count, 1, _countOfItemsInEachBucket.Length - 2);
        }

        /// <summary>
        /// Gets the count of items stored in each bucket.
        /// </summary>
        /// <returns>Returns the count of items in each bucket.</returns>
        public long[] GetCountsInEachBucket()
        {
            // Returns a copy, so callers cannot change the live counts.
            long[] buckets = new long[_countOfItemsInEachBucket.Length];
            Array.Copy(_countOfItemsInEachBucket, buckets, _countOfItemsInEachBucket.Length);
            return buckets;
        }

        /// <summary>
        /// Gets the equivalent buckets for the histogram
        /// The buckets include both the lower and upper limit. Minimum bucket is represented by <c>(long.MinValue, 'min boundary', {count of values in min bucket}]</c> 
        /// and the maximum bucket is represented by <c>('max boundary', long.MaxValue, {count of values in max bucket}]</c>
        /// </summary>
        /// <returns>Returns an enumerable of buckets.</returns>
        public IEnumerable<Bucket> GetBuckets()
        {
            // Bucket 0 starts at long.MinValue, bucket i spans (_boundaries[i-1], _boundaries[i]],
            // and the last bucket ends at long.MaxValue.
            return _countOfItemsInEachBucket.Select((t, i) =>
                i == 0 ? new Bucket(long.MinValue, _boundaries [i], t) : new Bucket(_boundaries [i - 1], _boundaries [i], t));
        }

        /// <summary>
        /// Clears all the counts.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < _countOfItemsInEachBucket.Length; i++)
                _countOfItemsInEachBucket[i] = 0;
        }

        public override string ToString()
        {
            return string.Join (", ", GetBuckets ().Select (bucket => string.Format ("[{0},{1}): {2}", bucket.StartExclusive, bucket.EndInclusive, bucket.Count)));
        }

        /// <summary>
        /// Read-only view of one bucket's range and count at the time GetBuckets ran.
        /// </summary>
        public class Bucket
        {
            public long StartExclusive { get; private set; }
            public long EndInclusive { get; private set; }
            public long Count { get; private set; }

            public Bucket(long startExclusive, long endInclusive, long count)
            {
                StartExclusive = startExclusive;
                EndInclusive = endInclusive;
                Count = count;
            }
        }

        /// <summary>
        /// Merge Two FixedBoundaryHistogram instances.
        /// </summary>
        /// <param name="histogram1">Histogram 1 for merging.</param>
        /// <param name="histogram2">Histogram 2 for merging.</param>
        public static FixedBoundaryHistogram Merge(FixedBoundaryHistogram histogram1, FixedBoundaryHistogram histogram2)
        {
            // Both arrays are stored sorted and end in long.MaxValue, so equal arrays mean
            // identical bucket layouts and equal count lengths.
            Preconditions.IsTrue(histogram1._boundaries.SequenceEqual(histogram2._boundaries),
                "Boundaries are not equal during merge: [{0}] and [{1}]", string.Join(",", histogram1._boundaries), string.Join(",", histogram2._boundaries));

            // _boundaries already ends in long.MaxValue, so the constructor keeps this array as is
            // and the result gets the same number of buckets.
            var result = new FixedBoundaryHistogram(histogram1._boundaries);

            for (var i = 0; i < result._countOfItemsInEachBucket.Length; i++)
            {
                // Summed in the default unchecked context, so a total beyond long.MaxValue wraps.
                result._countOfItemsInEachBucket[i] = histogram1._countOfItemsInEachBucket[i] + histogram2._countOfItemsInEachBucket[i];
            }

            return result;
        }

        /// <summary>
        /// Binary search over bucket indices minIndex..maxIndex, where index i covers
        /// (_boundaries[i-1], _boundaries[i]]. It relies on AddValue having already ensured _min
        /// &lt; value &lt;= _max. Example with {5, 10, 20, MaxValue} and value 12: range 1..2, mid
        /// 1 is (5,10], 12 &gt; 10; range 2..2, mid 2 is (10,20], so it hits.
        /// </summary>
        private void FindAndUpdateBucket(long value, int count, long minIndex, long maxIndex)
        {
            // Offset from minIndex, so mid always stays inside the current range.
            long mid = ((maxIndex - minIndex) / 2) + minIndex;
            long lowLimit = _boundaries [mid - 1];
            long highLimit = _boundaries [mid];

            if (lowLimit < value && value <= highLimit)
            {
                _countOfItemsInEachBucket [mid] += count;
            }
            else if (value <= lowLimit)
            {
                FindAndUpdateBucket(value, count, minIndex, mid - 1);
            }
            else if (value > highLimit)
            {
                FindAndUpdateBucket(value, count, mid + 1, maxIndex);
            }
        }
    }
}
