/*
 * Keeps the running minimum, maximum, sample count, mean and sample variance of a stream of
 * numbers without storing the samples. Push updates the minimum and maximum and then calls
 * ComputeStatistics, which applies Welford's online update so each sample costs constant time.
 * Push and Reset take the lock exposed as SyncRoot. StatsCounter takes the same lock so it can
 * read the figures and reset them as one step.
 */
using System;

namespace Microsoft.Applications.Telemetry.Diagnostics
{
    /// <summary>
    /// This class allows statistical information to be tracked and
    /// analysed programmatically, including mean, variance, minimums 
    /// and maximums. 
    /// This class is thread safe.
    /// </summary>
    internal class Stats
    {
        /// <summary>
        /// These flags let the first sample set min and max directly. Comparing the first sample
        /// with the initial 0.0 would, for example, leave the minimum at 0 when every sample is
        /// positive.
        /// </summary>
        private bool _minActive;
        private bool _maxActive;
        private double _oldMean;
        private double _newMean;
        /// <summary>
        /// Running sum of squared deviations from the mean; dividing it by n - 1 gives the sample
        /// variance.
        /// </summary>
        private double _oldSum;
        private double _minCurrent;
        private double _maxCurrent;
        private long _numSamplesCurrent;
        private double _averageCurrent;
        private double _varianceCurrent;

        public Stats()
        {
            SyncRoot = new object();
        }

        /// <summary>
        /// Exposed so that a caller can hold the same lock across several reads and a Reset.
        /// </summary>
        public object SyncRoot
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns every field to its constructed state, so the next Push is treated as a first
        /// sample again.
        /// </summary>
        public void Reset()
        {
            lock (SyncRoot)
            {
                _oldMean = _newMean = _oldSum = 0.0;
                _minActive = _maxActive = false;
                _minCurrent = 0.0;
                _maxCurrent = 0.0;
                _numSamplesCurrent = 0L;
                _averageCurrent = 0.0;
                _varianceCurrent = 0.0;
            }
        }

        public override string ToString()
        {
            return string.Format("min: {0}, max: {1}, avg: {2}, numSamples: {3}", _minCurrent, _maxCurrent,
                                 _averageCurrent, _numSamplesCurrent);
        }

        public void Push(double number)
        {
            lock (SyncRoot)
            {
                // The count is incremented before ComputeStatistics, which relies on it being 1
                // for the first sample.
                _numSamplesCurrent++;

                if (_minActive)
                {
                    _minCurrent = Math.Min(_minCurrent, number);
                }
                else
                {
                    _minCurrent = number;
                    _minActive = true;
                }

                if (_maxActive)
                {
                    _maxCurrent = Math.Max(_maxCurrent, number);
                }
                else
                {
                    _maxCurrent = number;
                    _maxActive = true;
                }

                ComputeStatistics(number);
            }
        }

        public double GetMin()
        {
            return _minCurrent;
        }

        public double GetMax()
        {
            return _maxCurrent;
        }

        public long GetNumberOfSamples()
        {
            return _numSamplesCurrent;
        }

        public double GetAverage()
        {
            return _averageCurrent;
        }

        public double GetVariance()
        {
            return _varianceCurrent;
        }

        /// <summary>
        /// Example with samples 2, 4, 6: after 2 the mean is 2 and the sum 0. After 4 the mean is 2
        /// + 2/2 = 3 and the sum 0 + 2*1 = 2, giving variance 2. After 6 the mean is 3 + 3/3 = 4
        /// and the sum 2 + 3*2 = 8, giving variance 8/2 = 4.
        /// </summary>
        private void ComputeStatistics(double number)
        {
            double newVariance = 0.0;
            if (_numSamplesCurrent == 1L)
            {
                _oldMean = _newMean = number;
                _oldSum = 0.0;
            }
            else
            {
                _newMean = _oldMean + (number - _oldMean) / _numSamplesCurrent;
                newVariance = _oldSum + (number - _oldMean) * (number - _newMean);

                _oldMean = _newMean;
                _oldSum = newVariance;
            }

            _averageCurrent = _newMean;
            // With a single sample the variance is reported as 0 rather than dividing by zero.
            _varianceCurrent = (_numSamplesCurrent > 1) ? (newVariance / (_numSamplesCurrent - 1)) : 0.0;
        }
    }
}
