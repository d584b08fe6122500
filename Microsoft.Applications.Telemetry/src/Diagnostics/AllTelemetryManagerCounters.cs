/*
 * Builds the TelemetryManager performance counter groups under one category while holding a named
 * mutex, so constructors in processes that open the same mutex name run one at a time. Each group
 * receives the same PerformanceCountersRegistrationTools instance, and CreateCounters is then
 * called once. The tools are kept for AllStatsCounters and released by Dispose.
 */
namespace Microsoft.Applications.Telemetry.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;
    using Microsoft.Applications.Telemetry.Events;

    /// <summary>
    /// Contains the performance counters for the TelemetryManager.
    /// </summary>
    internal class AllTelemetryManagerCounters : IDisposable
    {
        private const string PerformanceCounterCategoryMutexName = @"Microsoft.Applications.Telemetry.Diagnostics.PerfCountersCategoryMutex";

        private readonly string _categoryName;
        private PerformanceCountersRegistrationTools _registrationTools;

        public AllTelemetryManagerCounters(TelemetryManagerEvents events, bool countersEnabled, string categoryName = "TelemetryManager")
        {
            using (var mutex = new Mutex(false, PerformanceCounterCategoryMutexName))
            {
                // At most two attempts are made. The loop repeats only when WaitOne reports an
                // abandoned mutex; any other exception leaves the constructor after the finally
                // block runs.
                for (var attempt = 0; attempt < 2; ++attempt)
                {
                    var retry = false;
                    try
                    {
                        // When WaitOne throws AbandonedMutexException the calling thread still
                        // owns the mutex, so the ReleaseMutex in the finally block still has a
                        // matching acquire.
                        mutex.WaitOne();
                        _categoryName = categoryName;
                        _registrationTools = new PerformanceCountersRegistrationTools(_categoryName, countersEnabled);
                        TelemetryManagerCounters = new TelemetryManagerCounters(_registrationTools, events);
                        RecordSizeComputerTaskCounters = new RecordSizeComputerTaskCounters(_registrationTools, events);
                        RecordBatcherTaskCounters = new RecordBatcherTaskCounters(_registrationTools);
                        SendTaskCounters = new SendTaskCounters(_registrationTools, events, string.Empty);
                        BufferPoolerCounters = new BufferPoolerCounters(_registrationTools);
                        // Runs only after all five groups are built with the shared tools. A throw
                        // here skips the break and propagates once the mutex is released.
                        _registrationTools.CreateCounters();
                        break;
                    }
                    catch (AbandonedMutexException abandonedMutexException)
                    {
                        Trace.TraceWarning("Exception happened while initializing AllTelemetryManagerCounters: exception: {0}", abandonedMutexException);
                        // The next attempt rebuilds the tools and every group from scratch,
                        // replacing whatever the failed attempt assigned.
                        retry = true; // Retry after the AbandonedMutexException.
                    }
                    finally
                    {
                        mutex.ReleaseMutex();
                    }

                    if (!retry)
                    {
                        break;
                    }
                } // for
            } // using
        }

        ~AllTelemetryManagerCounters()
        {
            // The finalizer passes false, so nothing is released on this path; only the disposing
            // branch touches _registrationTools.
            Dispose(false);
        }

        public TelemetryManagerCounters TelemetryManagerCounters { get; private set; }

        public RecordSizeComputerTaskCounters RecordSizeComputerTaskCounters { get; private set; }

        public RecordBatcherTaskCounters RecordBatcherTaskCounters { get; private set; }

        public SendTaskCounters SendTaskCounters { get; private set; }

        public BufferPoolerCounters BufferPoolerCounters { get; private set; }

        public static void InstallCounterCategory(string categoryName = "TelemetryManager")
        {
            // Running the constructor with counters enabled performs the registration. The
            // instance is disposed at once, since only that side effect is needed.
            using (new AllTelemetryManagerCounters(new TelemetryManagerEvents(), true, categoryName))
            {
            }
        }

        public IEnumerable<StatsCounter> AllStatsCounters()
        {
            // Valid only before Dispose, which sets _registrationTools to null.
            return _registrationTools.GetAllStatsCounters();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_registrationTools != null)
                {
                    _registrationTools.Dispose();
                    // Clearing the field makes repeated Dispose calls skip the release.
                    _registrationTools = null;
                }
            }
        }
    }
}
