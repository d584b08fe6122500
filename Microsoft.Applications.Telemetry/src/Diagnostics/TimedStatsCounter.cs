using System.Diagnostics;
using Microsoft.Applications.Telemetry.External;

namespace Microsoft.Applications.Telemetry.Diagnostics
{
    /// <summary>
    /// Times the span from RecordStart (or the previous RecordEnd) to RecordEnd and pushes it as
    /// whole milliseconds.
    /// </summary>
    internal sealed class TimedStatsCounter
    {
        private readonly StatsCounter _statsCounter;
        private Stopwatch _stopwatch;

        /// <summary>
        /// Passing initStopWatch true starts timing at construction, so RecordEnd or
        /// RecordFrequency can be called without RecordStart.
        /// </summary>
        public TimedStatsCounter(PerformanceCountersRegistrationTools registrationTools, string counterName, string description, bool initStopWatch = false)
        {
            _statsCounter = new StatsCounter(registrationTools, counterName, description);
            if (initStopWatch)
            {
                _stopwatch = Stopwatch.StartNew();
            }
        }

        public void RecordStart()
        {
            if (_stopwatch == null)
            {
                _stopwatch = Stopwatch.StartNew();
            }
            else
            {
                _stopwatch.Restart();
            }
        }

        /// <summary>
        /// This uses the existing stopwatch on the counter to provide a times frequency. 
        /// The stopwatch needs to be initialized and needs to be running as well.
        /// </summary>
        public void RecordFrequency()
        {
            Preconditions.IsNotNull(_stopwatch, "stopwatch");
            Preconditions.IsTrue(_stopwatch.IsRunning, "stopwatch isn't running");
            // RecordEnd restarts the stopwatch, so repeated calls record the time between
            // consecutive calls.
            RecordEnd();
        }

        public void RecordEnd()
        {
            // Push before Restart. The other order would record about 0 ms every time.
            _statsCounter.Push(_stopwatch.ElapsedMilliseconds);
            _stopwatch.Restart();
        }
    }
}
