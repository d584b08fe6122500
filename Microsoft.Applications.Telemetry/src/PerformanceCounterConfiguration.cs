using System;
using Microsoft.Applications.Telemetry.External;

namespace Microsoft.Applications.Telemetry
{
    /// <summary>
    /// Allows developer to customize how frequent they want to query the PerformanceCounters
    /// , which kind of PerformanceCounters they are interested in
    /// , and where they want to output this Telemetry.
    /// </summary>
    public class PerformanceCounterConfiguration
    {
        /// <summary>
        /// False by default, so performance counters stay off unless Enabled is set.
        /// </summary>
        private bool _performanceCountersEnabled;
        private TimeSpan _perfCounterQueuePollingInterval = TimeSpan.FromMilliseconds(100.0);
        private string _performanceCountersCategoryName = "TelemetryManager";
        /// <summary>
        /// Empty by default. MapPerformanceCounterConfig copies this value with string.Copy, so it
        /// must never be null.
        /// </summary>
        private string _additionalPerformanceCounters = string.Empty;
        private TimeSpan _defaultPerformanceCounterCadence = TimeSpan.FromSeconds(60);
        private TimeSpan _statsResetInterval = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Additional PerformanceCounters you are interested are keyed as "[Category][InstanceName][CounterName]". E.g.
        /// ".NET CLR Memory(TelemetryTestRunner)#1(Gen 0 heap size)#480;Process(TelemetryTestRunner)#1(Thread Count)#15"
        /// Cadence can be different for different counters using this format.
        /// <see cref="DefaultPerformanceCounterCadence"/> will be used as the default cadence if any of the 
        /// counters in this string do not have a preferred refresh cadence.
        /// </summary>
        /// <example>
        /// For PerformanceCountersCategory = "TestLogManager", string should be "TestLogManager#99(CounterCardinality2-3_App_Visit-Tapbacks)".
        /// You can add any number of additional counters, separated by ';'. e.g
        /// "TestLogManager#99(CounterCardinality2-2_App_Visit-Tapbacks)#1;TestLogManager#99(CounterCardinality2-3_App_Visit-Tapbacks)#10".
        /// Note that there is no default generic test that verifies <see cref="AdditionalPerformanceCounters" /> for all
        /// platform scenarios - please test your scenario.
        /// </example>
        public string AdditionalPerformanceCounters
        {
            get
            {
                return _additionalPerformanceCounters;
            }
            set
            {
                // A null value keeps the previous value instead of throwing, so the field never
                // becomes null.
                _additionalPerformanceCounters = Preconditions.IsNotNull(value ?? _additionalPerformanceCounters, 
                    "AriaAdditionalPerformanceCounters has somehow become null!");
            }
        }

        /// <summary>
        /// Default time we wait between checking for new data from Performance Counters.
        /// Default Timespan is DefaultPerformanceCounterCadence = Timespan.FromSeconds(60) and it is not to be
        /// set to less than 30 seconds.
        /// </summary>
        public TimeSpan DefaultPerformanceCounterCadence
        {
            get
            {
                return _defaultPerformanceCounterCadence;
            }
            set
            {
                // The check is inclusive: exactly 30 seconds is accepted, whereas MetricCadence
                // needs more than 30.
                Preconditions.IsTrue(value >= TimeSpan.FromSeconds(30.0),
                    "DefaultPerformanceCounterCadence cadence must be at least 30 seconds.");
                _defaultPerformanceCounterCadence = value;
            }
        }

        /// <summary>
        /// Time waited between polling between internal queue with telemetry information and sending!
        /// </summary>
        /// <remarks>Default value is 100 milliseconds. SDK rejects any value outside 10 to 1000 milliseconds.
        /// </remarks>
        public TimeSpan QueuePollingInterval
        {
            get
            {
                return _perfCounterQueuePollingInterval;
            }

            set
            {
                // The range is checked in whole milliseconds after Convert.ToInt64 rounds to the
                // nearest integer, with halves going to even. Example: 9.6 ms is checked as 10,
                // and 9.4 ms is checked as 9.
                Preconditions.IsInRange(Convert.ToInt64(value.TotalMilliseconds), nameof(QueuePollingInterval), 10,
                    1000);
                // The value is stored as given, including its fractional milliseconds.
                _perfCounterQueuePollingInterval = Preconditions.IsNotNegative(value, nameof(QueuePollingInterval));
            }
        }

        /// <summary>
        /// Flag to turn PerformanceCounters on or off (false by default)
        /// Note: If you do not expect the application code or TM internals to perform a self-check and report Telemetry
        /// then you can completely disbale PerformanceCounter. E.g. For Win32 PC apps, disabling PerformanceCounters can help
        /// limiting Elevation level of connected process and TM.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return _performanceCountersEnabled;
            }

            set
            {
                _performanceCountersEnabled = value;
            }
        }

        /// <summary>
        /// Name of PerfmonCounter Category to watch - default is "TelemetryManager". All performance counters will available
        /// to query as events under this assembly.
        /// </summary>
        public string CategoryName
        {
            get
            {
                return _performanceCountersCategoryName;
            }
            set
            {
                // Null or empty throws, so a category name is always set.
                _performanceCountersCategoryName = Preconditions.IsNotNullOrEmpty(value, "PerformanceCountersCategoryName");
            }
        }

        /// <summary>
        /// Interval to Reset Internal Performance Counter stats related to queues - Enqueued, Sent, Dequeued, QueuedCount, CompressionFailures.
        /// Other counter stataistics are reset in every flush interval.
        /// </summary>
        /// <example>
        /// Default value is 10 seconds.
        /// </example>
        public TimeSpan StatsResetInterval
        {
            get
            {
                return _statsResetInterval;
            }

            set
            {
                // Zero is accepted; a negative interval throws.
                _statsResetInterval = Preconditions.IsNotNegative(value, nameof(StatsResetInterval));
            }
        }

        /// <summary>
        /// Disables performance counters.
        /// </summary>
        internal void DisablePerformanceCounters()
        {
            // This has the same effect as setting Enabled to false, but it is internal only.
            _performanceCountersEnabled = false;
        }
    }
}
