using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Timers;

namespace Microsoft.Applications.Telemetry.Patterns.Listeners
{
    /// <summary>
    /// Samples each scheduled counter on a System.Timers.Timer and logs its NextValue as a sampled
    /// metric.
    /// </summary>
    internal class PerfCounterScheduler
    {
        /// <summary>
        /// 30 s is the minimum interval while useCadenceBounds is true. It is also the starting
        /// cadence.
        /// </summary>
        internal static readonly TimeSpan fastestAllowedCadence = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Keys are ParsedCounter.ToString() forms, so scheduling the same counter again replaces
        /// the old instance.
        /// </summary>
        internal Dictionary<string, PerformanceCounter> ScheduledCounters;
        private readonly object callbackLock;
        private Timer scheduledRecordTimer;
        private TimeSpan _cadence;
        private readonly ILogger _logger;
        private bool isInitialized;
        private bool useCadenceBounds;
        private readonly EventProperties _eventProperties;

        /// <summary>
        /// Gets/Sets the cadence at which performance counters are recorded. Getter returns frequency of PerfCounters record events. Setter sets frequency with which PerfCounters record events.
        /// </summary>
        /// <remarks>As we are unable to know when an event that contains a Performance Counter will be sent to the backend, we cannot enforce a fastest-allowed-cadence on consumers of the library.</remarks>
        internal TimeSpan Cadence
        {
            get
            {
                return _cadence;
            }
            set
            {
                // The bound applies only while useCadenceBounds is true. The timer also rejects
                // intervals of zero or less.
                External.Preconditions.IsTrue(!useCadenceBounds || value >= fastestAllowedCadence,
                    "Cadence cannot be more frequent than once every " + fastestAllowedCadence.TotalSeconds + " seconds!");

                // Interval is set before _cadence, so a rejected value leaves _cadence unchanged.
                // On a running timer, the new interval restarts the count.
                scheduledRecordTimer.Interval = value.TotalMilliseconds;
                _cadence = value;
            }
        }

        /// <summary>
        /// This class is used by the TelemetryManager to internally record performance counters.
        /// </summary>
        /// <param name="perfCounters">A <see cref="List{String}"/> of perf counters to send. The perf counter should be defined in the format '\Category(Instance)\Counter' - for example, '\Process(_Total)\Private Bytes', or be an In-proc counter defined in the format '\Category\Counter' - for example, '\Memory\Available Bytes'.</param>
        internal PerfCounterScheduler(ILogger logger, List<String> perfCounters)
        {
            ScheduledCounters = new Dictionary<string, PerformanceCounter>();
            callbackLock = new object();
            var defaultCadence = fastestAllowedCadence;
            // The timer is created stopped. SchedulePerfCounters starts it only once at least one
            // counter is given.
            scheduledRecordTimer = new Timer(defaultCadence.TotalMilliseconds);
            _cadence = defaultCadence;
            useCadenceBounds = true;
            _eventProperties = CreatePerfCounterProperties();

            External.Preconditions.IsNotNull(perfCounters, "perfCounters is required.");
            _logger = External.Preconditions.IsNotNull(logger, "Logger is required.");

            SchedulePerfCounters(perfCounters);
        }

        /// <summary>
        /// This schedules the PerfCounters for sending and resets the graceful cadence to defaults. It may be called directly to reset the cadence after standard use, or after resetting the PerfCounterScheduler fully.
        /// </summary>
        /// <param name="perfCounters">Desired perf counters to send. The perf counter should be defined in the format '\Category(Instance)\Counter' - for example, '\Process(_Total)\Private Bytes', or be an In-proc counter defined in the format '\Category\Counter' - for example, '\Memory\Available Bytes'.</param>
        internal void SchedulePerfCounters(List<String> perfCounters)
        {
            // The Elapsed callback takes the same lock, so changing the counter set never overlaps
            // a sampling pass.
            lock (callbackLock)
            {
                // Ensures the Elapsed handler is attached exactly once, however often this runs.
                if (!isInitialized)
                {
                    Initialize();
                }
                // An empty list keeps existing counters and does not start the timer.
                if (perfCounters.Count > 0)
                {
                    // A malformed name throws mid-loop. Counters added before it stay scheduled,
                    // but the timer is not started.
                    foreach (ParsedCounter perfCounter in perfCounters.Select(counterName => new ParsedCounter(counterName)))
                    {
                        //If an instance is also a wildcard, this code will break!
                        if (perfCounter.instance == "*")
                        {
                            // Expands to the instances that exist right now. Instances created
                            // later are not picked up, and a category with no instances adds
                            // nothing.
                            foreach (ParsedCounter wildcardCounter in perfCounter.GenerateWildcardInstanceParsedCounters())
                            {
                                ScheduledCounters[wildcardCounter.ToString()] = wildcardCounter.ToPerformanceCounter();
                            }
                        }
                        else
                        {
                            ScheduledCounters[perfCounter.ToString()] = perfCounter.ToPerformanceCounter();
                        }
                    }
                    scheduledRecordTimer.Start();
                }
            }
        }

        /// <summary>
        /// This stops the PerfCounterScheduler, clears the perfCounters, and resets the time gracefulness. It should be called when shutting down telemetry components.
        /// </summary>
        internal void Reset()
        {
            // Counters are cleared and the timer stopped. The Elapsed handler stays attached and
            // isInitialized stays true, so later scheduling just restarts the timer.
            ScheduledCounters.Clear();
            scheduledRecordTimer.Stop();
            useCadenceBounds = true;
            // Cadence goes back to the 30 s minimum, which passes the bound check.
            Cadence = fastestAllowedCadence;
        }

        internal bool CounterIsScheduled(string perfCounter)
        {
            return ScheduledCounters.ContainsKey(perfCounter);
        }

        /// <summary>
        /// Relaxes the check inside Cadence.Setter that ensures that the system is not sending Performance Counters more frequently than is safe.
        /// </summary>
        internal void RelaxCadenceLimitsForTest()
        {
            // From here the Cadence setter accepts intervals below 30 s.
            useCadenceBounds = false;
        }

        /// <summary>
        /// Reset the check in Cadence.Setter that ensures that the system is not sending Performance Counters more frequently than is safe.
        /// </summary>
        internal void EnforceCadenceLimits()
        {
            // A faster cadence set while relaxed is raised to the minimum before the bound is
            // restored. For example, 5 s becomes 30 s.
            Cadence = Cadence < fastestAllowedCadence ? fastestAllowedCadence : Cadence;
            useCadenceBounds = true;
        }

        /// <summary>
        /// Perform the set up for the PerfCounterScheduler. Should be called exactly once, the first time schedulePerfCounters is called.
        /// </summary>
        private void Initialize()
        {
            scheduledRecordTimer.Elapsed += scheduledRecordTimer_Elapsed;
            isInitialized = true;
        }

        /// <summary>
        /// Called at the intervals defined in scheduledRecordTimer and would normally attempt to log the
        /// performance counter. It is locked so if events are run longer than intervals, events are skipped.
        /// </summary>
        private void scheduledRecordTimer_Elapsed(System.Object sender, ElapsedEventArgs e)
        {
            // TryEnter does not wait. A tick that fires while the lock is held is dropped, not
            // queued.
            if (System.Threading.Monitor.TryEnter(callbackLock))
            {
                try
                {
                    // An exception from any counter ends the whole pass, so later counters miss
                    // this tick.
                    foreach (var perfCounter in ScheduledCounters)
                    {
                        // For calculated counters, the first NextValue returns 0 because a rate
                        // needs two samples.
                        _logger.LogSampledMetric(perfCounter.Key, perfCounter.Value.NextValue(), null, null, null, null, _eventProperties);
                    }
                }
                catch (Exception err)
                {
                    Diagnostics.LimitingTraceLogger.TraceError("An error has occurred with sending a performance counter at " + DateTime.UtcNow +
                        ". Error: " + err.GetType() + ". Stack trace: " + err.StackTrace);
                }
                finally
                {
                    System.Threading.Monitor.Exit(callbackLock);
                }
            }
        }

        /// <summary>
        /// Creates a map that can be added to a record as metadata, or provided directly for PerfCounter Logging telemetry calls.
        /// </summary>
        private static EventProperties CreatePerfCounterProperties()
        {
            // One EventProperties instance is shared by every sample the scheduler logs.
            return new EventProperties { Name = "PerformanceCounter"};
        }

        /// <summary>
        /// Class to represent either an In-proc/normal performance counter or a Process
        /// performance counter, and their instances.
        /// The instance portion of the counter string may be the wildcard '*'.
        /// </summary>
        private struct ParsedCounter
        {
            public string category;
            public string counterName;
            public string instance;

            public ParsedCounter(string counter)
            {
                // The name must be exactly "\X\Y": a leading backslash, then exactly one more.
                // Either segment may be empty.
                External.Preconditions.IsTrue(System.Text.RegularExpressions.Regex.IsMatch(counter, @"^\\[^\\]*\\[^\\]*$"), "Invalid format of performance counter name");

                if (HasInstance(counter))
                {
                    //The second backslash indicates the start of the counter name. Get the substring after it.
                    //Example: \Process(_Total)\Private Bytes -> Private Bytes
                    var secondBackslashIndex = counter.IndexOf('\\', 1);
                    // For example, "\Process(_Total)\Private Bytes" gives "Process(_Total)".
                    var categoryAndInstance = counter.Substring(1, secondBackslashIndex - 1);
                    counterName = counter.Substring(secondBackslashIndex + 1);

                    //The first backslash, who's index is 0, indicates the start of the category and instance. Get the substring between it and the opening parenthesis.
                    //Example: \Process(_Total)\Private Bytes -> Process(_Total) -> Process
                    var firstBackslashIndex = categoryAndInstance.IndexOf('(');
                    category = categoryAndInstance.Substring(0, firstBackslashIndex);
                    // Takes the text between '(' and the last character, assuming ')' comes last.
                    // "Process(_Total)" has length 15 with '(' at 7, so Substring(8, 6) is
                    // "_Total".
                    instance = categoryAndInstance.Substring(firstBackslashIndex + 1, categoryAndInstance.Length - firstBackslashIndex - 2);
                }
                else
                {
                    //If the counter does not have an Instance it will be IN-proc and we should treat it accordingly
                    var firstBackslashIndex = counter.IndexOf('\\', 1);
                    // For example, "\Memory\Available Bytes" has its second backslash at 7, so
                    // Substring(1, 6) is "Memory".
                    category = counter.Substring(1, firstBackslashIndex - 1);
                    counterName = counter.Substring(firstBackslashIndex + 1);
                    // A null instance marks a single-instance counter, and ToString then omits the
                    // parentheses.
                    instance = null;
                }
            }

            /// <summary>
            /// Constructor that can be used to create an exact name for the counters. Be sure that the counter is valid
            /// as there is no check on the format of the arguments.
            /// </summary>
            /// <param name="category">Category of the performance counter (Process, Memory etc).</param>
            /// <param name="name">Name of the performance counter (Private bytes, Available bytes etc).</param>
            /// <param name="instance">Instance of the performance counter (_Total, Idle etc).</param>
            public ParsedCounter(string category, string name, string instance = null)
            {
                this.category = category;
                this.counterName = name;
                this.instance = instance;
            }

            /// <summary>
            /// Gets a list of ParsedCounters that are instance specific wildcards.
            /// </summary>
            /// <returns>a list containing all counters in this counter's category that are applicable, or an empty list if the counter cannot be wildcarded.</returns>
            public List<ParsedCounter> GenerateWildcardInstanceParsedCounters()
            {
                // Only valid when instance is "*". A null instance throws here.
                External.Preconditions.IsTrue(instance.Equals("*"), "GenerateWildcardInstanceParsedCounters may only be used by ParsedCounters with instance *.");
                var wildCards = new List<ParsedCounter>();

                // Reads instance names at this moment. A single-instance category returns none,
                // which gives an empty list.
                foreach (var instanceName in new PerformanceCounterCategory(category).GetInstanceNames())
                {
                    wildCards.Add(new ParsedCounter(category, counterName, instanceName));
                }

                return wildCards;
            }

            public override string ToString()
            {
                if (instance == null)
                {
                    // The inverse of parsing: ("Memory", "Available Bytes", null) gives
                    // "\Memory\Available Bytes". It is used as the dictionary key and metric name.
                    return "\\" + category + "\\" + counterName;
                }

                return "\\" + category + "(" + instance + ")\\" + counterName;
            }

            public PerformanceCounter ToPerformanceCounter()
            {
                return new PerformanceCounter(category, counterName, instance ?? string.Empty);
            }

            private static bool HasInstance(string counter)
            {
                // True when any '(' is later followed by a ')' anywhere in the string.
                return System.Text.RegularExpressions.Regex.IsMatch(counter, @"^.*\(.*\).*$");
            }
        }
    }
}
