/*
 * Samples existing system performance counters on a long-running background task and accumulates
 * each reading into a Stats object per counter. Start opens read-only counters for the listed
 * CounterData entries and launches the poller. Stop clears the shared _shouldPull flag, waits for
 * the poller and disposes the counters. GetStats or PrintStats then expose the accumulated Stats.
 */
namespace Microsoft.Applications.Telemetry.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.Applications.Telemetry.External;

    internal class CountersMonitor
    {
        internal class CounterData
        {
            public CounterData(string category, string name, string instanceName)
            {
                Category = category;
                Name = name;
                InstanceName = instanceName;
            }

            public override string ToString()
            {
                return string.Format("\\{0}\\{1}\\{2}", Category, Name, InstanceName);
            }

            public string Category { get; private set; }

            public string Name { get; private set; }

            public string InstanceName { get; private set; }
        }

        private List<CounterData> _counterList;
        /// <summary>
        /// CounterData does not override Equals or GetHashCode, so keys compare by reference. Two
        /// equal-looking entries in the list therefore get separate slots.
        /// </summary>
        private Dictionary<CounterData, Tuple<System.Diagnostics.PerformanceCounter, Stats>> _counters;
        private TimeSpan _pullingTime;
        private Task _puller;
        private bool _shouldPull;
        private int _skipFirstNum;

        public CountersMonitor(List<CounterData> counterList, TimeSpan pullingTime, int skipFirstNum = 0)
        {
            _counterList = counterList;
            _pullingTime = pullingTime;
            _skipFirstNum = skipFirstNum;
            _counters = new Dictionary<CounterData, Tuple<System.Diagnostics.PerformanceCounter, Stats>>();
        }

        public void Start()
        {
            foreach (var counterData in _counterList)
            {
                try
                {
                    var counterInstance = new System.Diagnostics.PerformanceCounter(
                        counterData.Category,
                        counterData.Name,
                        counterData.InstanceName,
                        readOnly: true);
                    // Primes the counter. A calculated counter's first NextValue has no earlier
                    // sample to compare with, so the poller's first reading is measured against
                    // this one.
                    counterInstance.NextValue();
                    var stat = new Stats();
                    _counters[counterData] = Tuple.Create(counterInstance, stat);
                }
                catch (Exception ex)
                {
                    // A counter that cannot be opened is traced and left out of _counters, so it
                    // never appears in GetStats.
                    Trace.TraceWarning("Exception happened while adding counter to CountersMonitor: {0}, exception: {1}", counterData, ex);
                }
            }

            // A second call to Start throws ArgumentException here.
            Preconditions.IsNull(_puller, "Start() can be called once only?");
            _shouldPull = true;
            _puller = Task.Factory.StartNew(PullValues, TaskCreationOptions.LongRunning);
        }

        public void Stop()
        {
            Preconditions.IsTrue(_shouldPull, "Start() not called?");
            Preconditions.IsNotNull(_puller, "Start() not called?");
            _shouldPull = false;
            // The poller sees the cleared flag only after it finishes its current sleep and sweep,
            // so Stop can block for up to one pulling interval plus a sweep. Disposal waits until
            // then, so the poller never reads a disposed counter.
            _puller.Wait();
            foreach (var counterInstanceAndStat in _counters.Values)
            {
                counterInstanceAndStat.Item1.Dispose();
            }
        }

        public IEnumerable<Tuple<CounterData, Stats>> GetStats()
        {
            return _counters.Select(s => Tuple.Create(s.Key, s.Value.Item2));
        }

        public void PrintStats()
        {
            Trace.TraceInformation("CounterMonitor gathered following results:");
            foreach (var counterDataAndStat in GetStats())
            {
                Trace.TraceInformation("{0} => {1}", counterDataAndStat.Item1, counterDataAndStat.Item2);
            }
        }

        private void PullValues()
        {
            while (_shouldPull)
            {
                Thread.Sleep(_pullingTime);
                foreach (var counterInstanceAndStat in _counters.Values)
                {
                    var val = counterInstanceAndStat.Item1.NextValue();
                    // Example with skipFirstNum 2: rounds one and two read every counter but push
                    // nothing, and the count decrements to 0. From round three on, each reading is
                    // pushed, truncated from float to long.
                    if (_skipFirstNum == 0)
                    {
                        counterInstanceAndStat.Item2.Push((long)val);
                    }
                }
                if (_skipFirstNum > 0)
                {
                    _skipFirstNum--;
                }
            }
        }
    }
}
