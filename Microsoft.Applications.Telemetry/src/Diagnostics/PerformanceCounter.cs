/*
 * Wraps one writable Windows performance counter so callers can set, read, increment and decrement
 * it, while the shared registration tools decide whether counters are active. The constructor does
 * not open the counter. It hands the counter's creation data to the registration tools together
 * with two callbacks: this instance's Dispose, and a lambda that opens the underlying counter.
 * Each public method that touches the counter checks CountersEnabled first, so _counter can stay
 * null while counters are off.
 */
using System;
using System.Diagnostics;
using Microsoft.Applications.Telemetry.External;

namespace Microsoft.Applications.Telemetry.Diagnostics
{
    /// <summary>
    /// A performance counter instance.
    /// Acts as wrapper to telemetry library performance counter system.
    /// </summary>
    internal sealed class PerformanceCounter : IDisposable
    {
        private readonly PerformanceCountersRegistrationTools _registrationTools;
        /// <summary>
        /// Stays null until the creation callback runs with counters enabled, and is set back to
        /// null by Dispose(true).
        /// </summary>
        private System.Diagnostics.PerformanceCounter _counter;

        /// <summary>
        /// Initializes a new instance of the <see cref="PerformanceCounter"/> class.
        /// </summary>
        /// <param name="registrationTools">The object used to register the counters at creation time (or later after installation)</param>
        /// <param name="counterName">Name of the counter</param>
        /// <param name="description">Description of what the counter means</param>
        /// <param name="type">Type of the counter </param>
        public PerformanceCounter(
            PerformanceCountersRegistrationTools registrationTools,
            string counterName,
            string description,
            PerformanceCounterType type)
        {
            Preconditions.IsNotNullOrEmpty(counterName, "counter name");
            Preconditions.IsNotNullOrEmpty(description, "description");

            _registrationTools = Preconditions.IsNotNull(registrationTools, "registrationTools");
            // Opening is deferred to the tools through the lambda rather than done here. Dispose
            // is passed as well so the tools can release the counter.
            _registrationTools.Register(new CounterCreationData(counterName, description, type), Dispose, () => CreateCounter(counterName));
        }

        ~PerformanceCounter()
        {
            Dispose(false);
        }

        public void SetRawValue(long newValue)
        {
            if (_registrationTools.CountersEnabled)
            {
                _counter.RawValue = newValue;
            }
        }

        public long GetRawValue()
        {
            // The setters silently skip when counters are disabled, but reading requires counters
            // to be enabled, since a counter that was never opened has no value to return.
            Preconditions.IsTrue(_registrationTools.CountersEnabled, "Trying to get value of performance counter when it is disabled");
            return _counter.RawValue;
        }

        public void IncrementBy(long incrementBy)
        {
            if (_registrationTools.CountersEnabled)
            {
                _counter.IncrementBy(incrementBy);
            }
        }

        public void Increment()
        {
            if (_registrationTools.CountersEnabled)
            {
                _counter.Increment();
            }
        }

        public void Decrement()
        {
            if (_registrationTools.CountersEnabled)
            {
                _counter.Decrement();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void CreateCounter(string name)
        {
            // With counters disabled the field is left null, which the guarded methods above rely
            // on.
            if (!_registrationTools.CountersEnabled)
            {
                return;
            }

            // The category named by the tools must already exist; this only opens a counter inside
            // it.
            Preconditions.IsTrue(PerformanceCounterCategory.Exists(_registrationTools.CategoryName),
                "Failed to find category [{0}] for counter [{1}]. Please install the counter category first, or disable the performancecounters,", _registrationTools.CategoryName, name);

            // An empty instance name with readOnly false opens the single-instance counter for
            // writing.
            _counter = new System.Diagnostics.PerformanceCounter(_registrationTools.CategoryName, name, string.Empty, false);
        }

        private void Dispose(bool disposing)
        {
            // Only the explicit Dispose path releases the counter; the finalizer passes false and
            // leaves it alone. Nulling the field turns a second Dispose into a no-op.
            if (disposing && _counter != null)
            {
                _counter.Dispose();
                _counter = null;
            }
        }
    }
}
