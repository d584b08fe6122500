/*
 * Publishes summary statistics of pushed samples through four Windows performance counters that
 * share one base name with Minimum, Maximum, NumberOfSamples and Average suffixes. Push only adds
 * a sample to an in-memory Stats. Nothing reaches the counters until Reset writes the current
 * minimum, maximum, count and average as raw values and then clears the Stats, so the next
 * interval starts empty. Both run under the Stats lock, so a sample pushed concurrently with Reset
 * lands either in the published interval or in the next one. The four counters are opened through
 * a callback handed to the registration tools.
 */
using System;
using System.Diagnostics;
using Microsoft.Applications.Telemetry.External;

namespace Microsoft.Applications.Telemetry.Diagnostics
{
    internal class StatsCounter : IDisposable
    {
        private readonly PerformanceCountersRegistrationTools _registrationTools;

        private System.Diagnostics.PerformanceCounter _minCounter;
        private System.Diagnostics.PerformanceCounter _maxCounter;
        private System.Diagnostics.PerformanceCounter _numSamplesCounter;
        private System.Diagnostics.PerformanceCounter _averageCounter;

        private Stats _stats;

        public StatsCounter(PerformanceCountersRegistrationTools registrationTools, string counterName, string description)
        {
            Preconditions.IsNotNullOrEmpty(counterName, "counter name");
            Preconditions.IsNotNullOrEmpty(description, "description");

            registrationTools.RegisterStatCounter(this);
            _registrationTools = Preconditions.IsNotNull(registrationTools, "registrationTools");

            CounterCreationData min = new CounterCreationData(
                counterName + " Minimum", "Minimum of " + description, PerformanceCounterType.NumberOfItems64);

            CounterCreationData max = new CounterCreationData(
                counterName + " Maximum", "Maximum of " + description, PerformanceCounterType.NumberOfItems64);

            CounterCreationData counter = new CounterCreationData(
                counterName + " NumberOfSamples", "Counter of " + description, PerformanceCounterType.NumberOfItems64);

            CounterCreationData mean = new CounterCreationData(
                counterName + " Average", "Average of " + description, PerformanceCounterType.NumberOfItems64);

            // All four counters use NumberOfItems64, so each one shows exactly the raw value that
            // Reset last wrote.
            _registrationTools.Register(new[] { min, max, counter, mean }, Dispose, () => CreateCounters(min.CounterName, max.CounterName, counter.CounterName, mean.CounterName));
            _stats = new Stats();
        }

        ~StatsCounter()
        {
            Dispose(false);
        }

        public void Reset()
        {
            lock (_stats.SyncRoot)
            {
                if (_registrationTools.CountersEnabled)
                {
                    // If a conversion overflows, the counters assigned before it keep their new
                    // values, the rest keep their old ones, and the stats are still reset below.
                    try
                    {
                        // Convert.ToInt64 rounds the double statistics half to even; for example,
                        // an average of 2.5 becomes 2 and one of 3.5 becomes 4.
                        _minCounter.RawValue = Convert.ToInt64(_stats.GetMin());
                        _maxCounter.RawValue = Convert.ToInt64(_stats.GetMax());
                        _numSamplesCounter.RawValue = _stats.GetNumberOfSamples();
                        _averageCounter.RawValue = Convert.ToInt64(_stats.GetAverage());
                    }
                    catch (OverflowException)
                    {
                    }

                    _stats.Reset();
                }
            }
        }

        /// <summary>
        /// Samples are dropped while counters are disabled. The outer lock is the same one
        /// Stats.Push takes, which a Monitor allows to be re-entered.
        /// </summary>
        public void Push(long number)
        {
            if (_registrationTools.CountersEnabled)
            {
                lock (_stats.SyncRoot)
                {
                    _stats.Push(number);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public Stats GetStats()
        {
            return _stats;
        }

        /// <summary>
        /// Runs when the tools invoke the callback. With counters disabled the four fields stay
        /// null, and Reset checks CountersEnabled before using them.
        /// </summary>
        private void CreateCounters(string minName, string maxName, string counterName, string averageName)
        {
            if (_registrationTools.CountersEnabled)
            {
                Preconditions.IsTrue(PerformanceCounterCategory.Exists(_registrationTools.CategoryName), "Failed to find category [{0}].", _registrationTools.CategoryName);

                _minCounter = new System.Diagnostics.PerformanceCounter(_registrationTools.CategoryName, minName, string.Empty, false);
                _maxCounter = new System.Diagnostics.PerformanceCounter(_registrationTools.CategoryName, maxName, string.Empty, false);
                _numSamplesCounter = new System.Diagnostics.PerformanceCounter(_registrationTools.CategoryName, counterName, string.Empty, false);
                _averageCounter = new System.Diagnostics.PerformanceCounter(_registrationTools.CategoryName, averageName, string.Empty, false);
            }
        }

        private void Dispose(bool disposing)
        {
            // Only the explicit Dispose path releases the counters. Each may be null when counters
            // were disabled, which is why NullSafeDispose is used.
            if (disposing)
            {
                NullSafeDispose(_minCounter);
                NullSafeDispose(_maxCounter);
                NullSafeDispose(_numSamplesCounter);
                NullSafeDispose(_averageCounter);
            }
        }

        private void NullSafeDispose(IDisposable disposable)
        {
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
    }
}
