/*
 * Runs the system listener and metrics features of the telemetry client end to end against a stub
 * collector on a free port, then checks the decoded records that reach it. Each test initializes
 * the static LogManager through Init, drives one feature, and waits with Await or Drain. Both move
 * records out of the collector's queue into _seen, so a record passed over by one wait is still
 * found by a later one. Dispose puts LogManager back to uninitialized and closes the collector, so
 * tests in the LogManager collection do not run in parallel. The unhandled exception test runs
 * SystemListenerTestsChild in a separate mono process that reports to the same collector.
 */
namespace Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Reflection.Emit;
    using Microsoft.Applications.Telemetry;
    using Microsoft.Applications.Telemetry.Desktop;
    using Microsoft.Applications.Telemetry.Metrics;
    using Microsoft.Applications.Telemetry.Metrics.Core;
    using Microsoft.Applications.Telemetry.Models;
    using Stubs.Collector;
    using Xunit;
    using Action = Microsoft.Applications.Telemetry.Models.ActionModel.Action;
    using Record = Microsoft.Applications.Telemetry.DataModels.Record;

    /// <summary>
    /// Metric keys for the aggregator tests, registered with the prefix "slt", so they arrive named
    /// "slt_Hits" and "slt_Latency".
    /// </summary>
    public enum SltMetric
    {
        /// <summary>
        /// Has no MetricOptions, so its aggregated record carries no bucket counts.
        /// </summary>
        Hits,
        /// <summary>
        /// Bucket bounds 10 and 100: a pushed 50 is counted under the 100 bucket and not under the
        /// 10 bucket.
        /// </summary>
        [MetricOptions(MetricOptions.MetricType.Default, new long[] { 10, 100 })]
        Latency,
    }

    /// <summary>
    /// The system listener, counters, event log, unhandled exceptions, beacons, metrics and
    /// actions, each checked at the stub collector. Needs MONO_EVENTLOG_TYPE=local:folder.
    /// </summary>
    [Collection("LogManager")]
    public class SystemListenerTests : IDisposable
    {
        /// <summary>
        /// Shared with the child process; Await asserts that every record taken from the collector
        /// arrived under this token.
        /// </summary>
        internal const string Token = "sl0123456789abcdef-1992";
        private const string CpuTotal = @"\Processor(_Total)\% Processor Time";
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own collector on a fresh
        /// port; its console output is discarded.
        /// </summary>
        private readonly StubCollector _collector = new StubCollector(StubCollector.FreePort(), "YOUR_APP_SECRET") { Output = TextWriter.Null };
        /// <summary>
        /// Every record taken from the collector so far, in arrival order, kept so that later waits
        /// can match records that earlier waits skipped.
        /// </summary>
        private readonly List<Record> _seen = new List<Record>();

        public void Dispose()
        {
            // Must run before the next test calls LogManager.Initialize, which needs an
            // uninitialized manager.
            TestSupport.MoveTelemetryBackToUninitialized();
            _collector.Dispose();
        }

        private ILogger Init(LogConfiguration configuration = null)
        {
            // Without a configuration it uses the child's Config, which points at this test's
            // collector and batches after 100 ms.
            return LogManager.Initialize(Token, configuration ?? SystemListenerTestsChild.Config(_collector.Url));
        }

        private static string Ext(Record record, string key)
        {
            string value;
            // Returns null for a missing key, so match predicates can compare with == without a
            // lookup exception.
            return record.Extension.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>Waits for a decoded record of the given type that matches.</summary>
        private Record Await(string type, Func<Record, bool> match, int seconds = 30)
        {
            // The deadline is fixed once, so the total wait stays bounded even when many
            // non-matching records arrive.
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                // The type match ignores case; the extra predicate only runs on records of that
                // type.
                var found = _seen.FirstOrDefault(r => string.Equals(r.Type, type, StringComparison.OrdinalIgnoreCase) && match(r));
                if (found != null)
                {
                    return found;
                }

                KeyValuePair<string, Record> item;
                // Once the deadline has passed this is 0, so TryTake returns at once and the
                // assertion below fails with the type in its message.
                var left = Math.Max(0, (int)(deadline - DateTime.UtcNow).TotalMilliseconds);
                Assert.True(_collector.Records.TryTake(out item, left), "no " + type + " record arrived in time");
                Assert.Equal(Token, item.Key);
                _seen.Add(item.Value);
            }
        }

        private Record AwaitMetric(string name)
        {
            // Sampled metrics are told apart only by their SampledMetric.Name extension, for
            // example a full counter path.
            return Await("SampledMetric", r => Ext(r, "SampledMetric.Name") == name);
        }

        /// <summary>Drains what has arrived so far, after a flush.</summary>
        private List<Record> Drain()
        {
            // The flush pushes out batched records first; the loop then stops after the first 500
            // ms gap with nothing new.
            LogManager.Flush();
            KeyValuePair<string, Record> item;
            while (_collector.Records.TryTake(out item, 500))
            {
                _seen.Add(item.Value);
            }

            // The result includes records gathered by earlier Await calls, not only those taken
            // here.
            return _seen;
        }

        [Fact]
        public void PerfCounters_ExactAndWildcardPaths_AreSampledAsMetrics()
        {
            Init();
            using (var listener = new SystemListener())
            {
                // The wildcard instance expands to every processor instance, and the exact _Total
                // path is one of them.
                listener.MonitorPerfCounters(new List<string> { CpuTotal, @"\Processor(*)\% Processor Time" });
                // Relaxing must come before the 200 ms cadence, since the test below shows that a
                // cadence of 29 s is already refused.
                listener.PerfCounterScheduler.RelaxCadenceLimitsForTest();
                listener.PerfCounterScheduler.Cadence = TimeSpan.FromMilliseconds(200);

                // Each instance named by the system must show up as its own sampled metric.
                foreach (var instance in new PerformanceCounterCategory("Processor").GetInstanceNames())
                {
                    var record = AwaitMetric(@"\Processor(" + instance + @")\% Processor Time");
                    Assert.Equal("performancecounter", record.EventType);
                    // The upper bound scales with the processor count, because _Total is checked
                    // against the same range.
                    Assert.InRange(record.TypedExtensionDouble["SampledMetric.Value"], 0.0, 100.0 * Environment.ProcessorCount);
                }
            }
        }

        [Fact]
        public void PerfCounters_PathThatDoesNotParse_IsRefused()
        {
            Init();
            using (var listener = new SystemListener())
            {
                // The path lacks the leading backslash, so it does not parse.
                var e = Assert.Throws<ArgumentException>(() => listener.MonitorPerfCounters(new List<string> { @"Processor\% Processor Time" }));
                Assert.Contains("Invalid format", e.Message);
                // A refused call leaves no scheduler behind.
                Assert.Null(listener.PerfCounterScheduler);
            }
        }

        [Fact]
        public void PerfCounters_CadenceUnderTheMinimum_IsRefused()
        {
            Init();
            using (var listener = new SystemListener())
            {
                Assert.Throws<ArgumentException>(() => listener.MonitorPerfCounters(new List<string> { CpuTotal }, TimeSpan.FromSeconds(29)));
            }
        }

        [Fact]
        public void EventLog_WatchedTypeBecomesFailure_OtherTypesAreNotSent()
        {
            // A fresh source name per run keeps entries from other runs and other sources out of
            // the match.
            string source = "SltSource" + Guid.NewGuid().ToString("N").Substring(0, 8);
            EventLog.CreateEventSource(source, "Application");
            Init();
            using (var listener = new SystemListener())
            {
                listener.MonitorEventLog(source);
                // Information is not a watched type; the Drain check at the end shows that it
                // never arrives as a failure.
                EventLog.WriteEntry(source, "just saying", EventLogEntryType.Information, 7);
                EventLog.WriteEntry(source, "disk gone", EventLogEntryType.Error, 1000);

                // The signature joins the entry type, the source and the event id, here
                // "Error_<source>_1000".
                var failure = Await("Failure", r => Ext(r, "Failure.Signature") == "Error_" + source + "_1000");
                Assert.Equal("disk gone", Ext(failure, "Failure.Detail"));
                Assert.Equal("Event Log Errors", Ext(failure, "Failure.Category"));
                Assert.Equal("eventlogfailure", failure.EventType);
                Assert.Equal(source, Ext(failure, "Source"));
                // The Drain runs after the error record has arrived, so it also covers anything
                // the listener sent around that time.
                Assert.DoesNotContain(Drain(), r => (Ext(r, "Failure.Signature") ?? string.Empty).StartsWith("Information_"));
            }
        }

        [Fact]
        public void EventLog_MissingSource_LogsOneSetupFailureAndStaysInert()
        {
            Init();
            using (var listener = new SystemListener())
            {
                listener.MonitorEventLog("SltNoSuchSource" + Guid.NewGuid().ToString("N"));
                // One listener is still registered for the missing source, but it has monitoring
                // switched off.
                Assert.False(listener.EventLogListenerDictionary.Values.Single().EventLogsMonitoringEnabled);
                var failure = Await("Failure", r => Ext(r, "Failure.Signature") == "Event log monitoring setup failure");
                Assert.Contains("does not exist", Ext(failure, "Failure.Detail"));
            }
        }

        [Fact]
        public void UnhandledException_IsLoggedAsFailureAndFlushedBeforeTheProcessEnds()
        {
            // A child process, since an unhandled exception ends the process it happens in: an
            // exe is emitted whose Main calls SystemListenerTestsChild.Main, and run by mono.
            string directory = Path.Combine(Path.GetTempPath(), "slt" + Guid.NewGuid().ToString("N"));
            // The emitted exe is written into a new temporary folder, which is deleted once the
            // child has exited.
            Directory.CreateDirectory(directory);
            var name = new AssemblyName("SltChild");
            var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, directory);
            // An abstract sealed type is what C# emits for a static class.
            var type = assembly.DefineDynamicModule(name.Name, name.Name + ".exe").DefineType("Child", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
            var main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), new[] { typeof(string[]) });
            var il = main.GetILGenerator();
            // Main passes its args on unchanged, so args[0] in the child is the collector URL
            // added to the command line below.
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, typeof(SystemListenerTestsChild).GetMethod(nameof(SystemListenerTestsChild.Main)));
            il.Emit(OpCodes.Ret);
            type.CreateType();
            // Without an entry point the saved exe could not be run by mono.
            assembly.SetEntryPoint(main, PEFileKinds.ConsoleApplication);
            assembly.Save(name.Name + ".exe");

            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(directory, name.Name + ".exe") + "\" " + _collector.Url)
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
            };
            // The child resolves the test assembly and the telemetry libraries from the folder the
            // test assembly was loaded from.
            start.EnvironmentVariables["MONO_PATH"] = Path.GetDirectoryName(new Uri(typeof(SystemListenerTests).Assembly.CodeBase).LocalPath);
            using (var child = Process.Start(start))
            {
                // Both streams are read to the end before waiting, and their text goes into the
                // assertion message when the child's run is not as expected.
                string error = child.StandardError.ReadToEnd() + child.StandardOutput.ReadToEnd();
                // A child that does not exit within 60 s fails the test.
                Assert.True(child.WaitForExit(60000));
                Assert.True(child.ExitCode != 0 && error.Contains("child crash"), error);
            }

            Directory.Delete(directory, true);
            // The child sent the failure before it died, so it is already in this collector's
            // queue. The signature starts with the exception's full type name.
            var failure = Await("Failure", r => (Ext(r, "Failure.Signature") ?? string.Empty).StartsWith("System.InvalidOperationException_"));
            Assert.Equal("child crash", Ext(failure, "Failure.Detail"));
            Assert.Equal("Unhandled Exceptions", Ext(failure, "Failure.Category"));
            Assert.Equal("unhandledexceptionfailure", failure.EventType);
        }

        [Fact]
        public void Beacons_MonitorDefaultAndAdditionalCounters_AtTheConfiguredCadence()
        {
            var configuration = SystemListenerTestsChild.Config(_collector.Url);
            // Automated telemetry creates the beacon system listener, whose scheduler is read
            // below.
            configuration.Transmission.EnableAutomatedTelemetry = true;
            // The additional counters are one comma-separated string, here two paths.
            configuration.PerformanceCounter.AdditionalPerformanceCounters = @"\Processor(0)\% Processor Time,\Mono Memory\Total Physical Memory";
            configuration.PerformanceCounter.DefaultPerformanceCounterCadence = TimeSpan.FromSeconds(45);
            Init(configuration);

            var scheduler = DesktopTelemetryManager.BeaconSystemListener.PerfCounterScheduler;
            // Reads back the configured 45 s cadence before the test shortens it.
            Assert.Equal(TimeSpan.FromSeconds(45), scheduler.Cadence);
            scheduler.RelaxCadenceLimitsForTest();
            scheduler.Cadence = TimeSpan.FromMilliseconds(200);

            // Every default counter must be sampled, as well as both additional ones.
            foreach (var counter in DesktopTelemetryManager.DefaultPerfCounters)
            {
                AwaitMetric(counter);
            }

            AwaitMetric(@"\Processor(0)\% Processor Time");
            Assert.True(AwaitMetric(@"\Mono Memory\Total Physical Memory").TypedExtensionDouble["SampledMetric.Value"] > 0);
        }

        [Fact]
        public void LibraryCounters_CategoryTooLargeForMono_ManagerRunsWithCountersOffAndSends()
        {
            // Mono keeps custom counter categories in a shared area of about 4 KB per process (as
            // measured); the library's 122 counters (about 15 KB of names and help) do not fit, so
            // creating the category is refused and the manager falls back to counters off.
            string category = "SltCounters" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Shows the refusal directly before the manager is asked to use the same category.
            Assert.Throws<InvalidOperationException>(() => TelemetryManager.InstallPerformanceCounterCategory(category));

            var configuration = SystemListenerTestsChild.Config(_collector.Url);
            configuration.PerformanceCounter.Enabled = true;
            configuration.PerformanceCounter.CategoryName = category;
            Init(configuration).LogEvent(new EventProperties("slt_counted"));
            // The manager came up with counters disabled rather than failing to initialize.
            Assert.False(DesktopTelemetryManager.GetImmutableTelemetryManagerSettings().PerformanceCountersEnabled);
            LogManager.Flush();
            // The custom event still arrives, so sending works with counters off.
            Await("custom", r => r.EventType == "slt_counted");
        }

        [Fact]
        public void Metrics_SampledAggregatedAndOperation_AreSnapshotAndLogged()
        {
            Init();
            using (var sampled = new SampledMetric("slt_sampled", "inst"))
            using (var aggregated = new AggregatedMetric("slt_aggregated"))
            using (var operation = new Operation("slt_operation", enableMetrics: true))
            {
                sampled.PushMetric(3.5);
                aggregated.PushMetric(1);
                // With the values 1 and 5 the record below has count 2, minimum 1, maximum 5 and
                // average 3.
                aggregated.PushMetric(5);
                operation.Begin();
                operation.End();
                operation.Begin();
                // Two operations are recorded; only the one ended with ResultType.Unknown is
                // counted in FailedCount.
                operation.End(ResultType.Unknown);

                // The cadence is at least 30 s, so its tick is driven here.
                MetricsManager.SnapshotMetrics(null, null);

                // The sampled metric keeps the last pushed value and its instance name.
                var s = AwaitMetric("slt_sampled");
                Assert.Equal(3.5, s.TypedExtensionDouble["SampledMetric.Value"]);
                Assert.Equal("inst", Ext(s, "SampledMetric.InstanceName"));

                var a = Await("AggregatedMetric", r => Ext(r, "AggregatedMetric.Name") == "slt_aggregated");
                Assert.Equal(2, a.TypedExtensionInt64["AggregatedMetric.Count"]);
                Assert.Equal(1, a.TypedExtensionDouble["AggregatedMetric.Aggregates.Minimum"]);
                Assert.Equal(5, a.TypedExtensionDouble["AggregatedMetric.Aggregates.Maximum"]);
                Assert.Equal(3, a.TypedExtensionDouble["AggregatedMetric.Aggregates.Average"]);

                // An operation with metrics enabled arrives as an AggregatedMetricQOS record
                // rather than a plain AggregatedMetric.
                var o = Await("AggregatedMetricQOS", r => Ext(r, "AggregatedMetric.Name") == "slt_operation");
                Assert.Equal(2, o.TypedExtensionInt64["AggregatedMetric.Count"]);
                Assert.Equal("1", Ext(o, "FailedCount"));
            }
        }

        [Fact]
        public void Metrics_SampledMetricNamedTwiceForOneLogger_IsRefused()
        {
            Init();
            using (new SampledMetric("slt_twice", "inst"))
            {
                // The same name and instance are refused while the first metric is still alive,
                // inside its using block.
                Assert.Throws<ArgumentException>(() => new SampledMetric("slt_twice", "inst"));
            }
        }

        [Fact]
        public void Aggregators_EmitEachInterval_AndTearDownEmitsTheLastWindow()
        {
            Init();
            // A 300 ms interval makes windows close quickly; a second configure call is refused.
            LogManager.Metrics.ConfigureAggregators(TimeSpan.FromMilliseconds(300));
            Assert.Throws<ArgumentException>(() => LogManager.Metrics.ConfigureAggregators(TimeSpan.FromMilliseconds(300)));

            var builder = LogManager.Metrics.AggregatorBuilder;
            builder.RegisterEnumBasedMetrics<SltMetric>("slt");
            var aggregator = builder.Build<SltMetric>();
            // Build comes before Start; the next test shows that registering after Build is
            // refused.
            builder.Start();
            aggregator.PushMetric(SltMetric.Hits, 2);
            aggregator.PushMetric(SltMetric.Hits, 3);

            // The pushes 2 and 3 fall in one 300 ms window here, giving count 2 and sum 5.
            var hits = Await("AggregatedMetric", r => Ext(r, "AggregatedMetric.Name") == "slt_Hits");
            Assert.Equal(2, hits.TypedExtensionInt64["AggregatedMetric.Count"]);
            Assert.Equal(5, hits.TypedExtensionDouble["AggregatedMetric.Aggregates.Sum"]);
            Assert.DoesNotContain(hits.TypedExtensionInt64.Keys, k => k.StartsWith("AggregatedMetric.Buckets"));

            aggregator.PushMetric(SltMetric.Latency, 50);
            // Tearing down emits the unfinished window, so the single Latency push still arrives
            // without waiting for an interval.
            LogManager.FlushAndTearDown();
            var latency = Await("AggregatedMetric", r => Ext(r, "AggregatedMetric.Name") == "slt_Latency");
            // 50 is above 10 and at most 100, so only the 100 bucket counts it.
            Assert.Equal(1, latency.TypedExtensionInt64["AggregatedMetric.Buckets.100"]);
            Assert.Equal(0, latency.TypedExtensionInt64["AggregatedMetric.Buckets.10"]);
        }

        [Fact]
        public void Aggregators_RegisteringAfterBuild_IsRefused()
        {
            Init();
            LogManager.Metrics.ConfigureAggregators(TimeSpan.FromMinutes(1));
            LogManager.Metrics.AggregatorBuilder.RegisterEnumBasedMetrics<SltMetric>("slt");
            LogManager.Metrics.AggregatorBuilder.Build<SltMetric>();
            // Any registration after Build is refused, even one with another enum and prefix.
            Assert.Throws<ArgumentException>(() => LogManager.Metrics.AggregatorBuilder.RegisterEnumBasedMetrics<ResultType>("late"));
        }

        [Fact]
        public void Actions_BeginAndEnd_LogActionRecordsCarryingTheActionId()
        {
            Init();
            var outer = Action.Begin("slt_outer", "slt_class");
            // The outer Begin sets the ambient action id that the nested action shares.
            Guid id = Action.ActionId;
            var inner = Action.Begin("slt_inner");
            // A Begin while another action is open yields an action that is not registered.
            Assert.False(inner.IsRegistered);
            Action.End(inner);
            Action.End(outer);
            // Ending the outer action clears the ambient id back to Guid.Empty.
            Assert.Equal(Guid.Empty, Action.ActionId);

            // Each action record becomes "Type Name Id", in the order the records arrived.
            var actions = Drain().Where(r => r.Type == "action").Select(r => Ext(r, "Action.Type") + " " + Ext(r, "Action.Name") + " " + Ext(r, "Action.Id")).ToList();
            // The nested action's End produces no record; all three records carry the outer
            // action's id.
            Assert.Equal(new[] { "Start slt_outer " + id, "NestedStart slt_inner " + id, "End slt_outer " + id }, actions);
        }
    }

    /// <summary>Entry point of the child process that the unhandled exception test runs.</summary>
    public static class SystemListenerTestsChild
    {
        public static void Main(string[] args)
        {
            // args[0] is the collector URL passed on the command line by the parent test.
            LogManager.Initialize(SystemListenerTests.Token, Config(args[0]));
            new SystemListener().MonitorUnhandledExceptions();
            // Nothing catches this, so the process ends; the listener registered above must log
            // and flush the failure before the process is gone.
            throw new InvalidOperationException("child crash");
        }

        public static LogConfiguration Config(string collectorUrl)
        {
            var configuration = new LogConfiguration { EventCollectorUri = new Uri(collectorUrl) };
            // A 100 ms batching wait sends records quickly enough for the tests' 30 s waits.
            configuration.DataPackage.DefaultBatchingWaitingThreshold = TimeSpan.FromMilliseconds(100);
            return configuration;
        }
    }
}
