/*
 * Runs LogManager's process-wide lifecycle end to end against a stub collector. Each test starts
 * the stub on a free port, initializes LogManager with the test token, logs through one or more
 * loggers and flushes, then takes what the stub received from its blocking queue to check event
 * types, typed properties and the token each record came under. Start also hooks the EventsSent
 * and EventsDropped handlers into _sent and _dropped, so tests can check the counts the library
 * reports. Dispose resets telemetry to uninitialized after each test, and tests must flush before
 * calling Next.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.Applications.Telemetry;
using Microsoft.Applications.Telemetry.DataModels;
using Microsoft.Applications.Telemetry.Desktop;
using Microsoft.Applications.Telemetry.Events;
using Microsoft.Applications.Telemetry.Models;
using Stubs.Collector;
using Xunit;
using Record = Microsoft.Applications.Telemetry.DataModels.Record;

namespace Tests
{
    /// <summary>
    /// Every class in the "LogManager" collection runs one at a time; LogManager keeps static
    /// state, so tests running in parallel would share loggers, configuration and the default
    /// collector URL.
    /// </summary>
    [CollectionDefinition("LogManager", DisableParallelization = true)]
    public class LogManagerCollection
    {
    }

    // Each test drives LogManager as a caller does, against a stub collector on a free port.
    [Collection("LogManager")]
    public class LogManagerTests : IDisposable
    {
        // Valid tokens: the part after the last '-' is the checksum of the part before.
        const string Token = "testtenant-1314";
        /// <summary>
        /// A second tenant, used to check that loggers and records stay apart by token.
        /// </summary>
        const string OtherToken = "othertenant-1469";
        // The key of the default authentication settings, which the configuration keeps.
        const string ClientKey = "YOUR_APP_SECRET";

        /// <summary>
        /// Set by Start and null until then, which is why Dispose uses the null-conditional call.
        /// </summary>
        StubCollector _collector;
        /// <summary>
        /// Filled from the library's event handler, so every read and write takes a lock on the
        /// list.
        /// </summary>
        readonly List<EventsDroppedArgs> _dropped = new List<EventsDroppedArgs>();
        /// <summary>
        /// Added to with Interlocked.Add in the EventsSent handler and read with Interlocked.Read,
        /// because the handler and the test thread can touch it at once.
        /// </summary>
        long _sent;

        /// <summary>
        /// xUnit calls this after each test; telemetry is moved back to uninitialized before the
        /// stub collector is disposed.
        /// </summary>
        public void Dispose()
        {
            TestSupport.MoveTelemetryBackToUninitialized();
            _collector?.Dispose();
        }

        /// <summary>
        /// collectorKey is the key the stub checks the HMAC with, so a different key makes it
        /// refuse requests; killed names one token the stub treats as killed; config lets a test
        /// set transmission or authentication options before the URI and Source are filled in.
        /// </summary>
        ILogger Start(string collectorKey = ClientKey, string killed = null, LogConfiguration config = null)
        {
            _collector = new StubCollector(StubCollector.FreePort(), collectorKey, killed == null ? new string[0] : new[] { killed });
            // Discards the stub's own output so it does not clutter the test run.
            _collector.Output = System.IO.TextWriter.Null;
            config = config ?? new LogConfiguration();
            config.EventCollectorUri = new Uri(_collector.Url);
            // Tests check this value back in the EventInfo.Source property of received records.
            config.Source = "LogManagerTests";
            ILogger logger = LogManager.Initialize(Token, config);
            // The handlers are attached only after Initialize, through the telemetry events object
            // LogManager returns.
            LogManager.GetTelemetryEvents().EventsSent += (s, e) => Interlocked.Add(ref _sent, e.EventsCount);
            LogManager.GetTelemetryEvents().EventsDropped += (s, e) => { lock (_dropped) _dropped.Add(e); };
            return logger;
        }

        /// <summary>
        /// Blocks up to five seconds for the next received record and fails the test if none comes;
        /// the key is the token the record arrived under.
        /// </summary>
        KeyValuePair<string, Record> Next()
        {
            KeyValuePair<string, Record> item;
            Assert.True(_collector.Records.TryTake(out item, 5000), "no record reached the collector");
            return item;
        }

        /// <summary>
        /// Tests that read records with this rely on them reaching the stub in the order they were
        /// logged, since a type mismatch fails the assertion.
        /// </summary>
        Record NextOf(string type)
        {
            Record record = Next().Value;
            Assert.Equal(type, record.Type);
            return record;
        }

        /// <summary>
        /// Polls every 20 ms for up to five seconds, then asserts the condition once more, so a
        /// condition that turns true just at the timeout still passes.
        /// </summary>
        static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(20);
            }
            Assert.True(condition());
        }

        // The context of a UI thread: what is posted to it runs only once the thread is free,
        // here once the test frees it.
        sealed class HeldThreadContext : SynchronizationContext
        {
            /// <summary>
            /// Starts unset, so every posted callback blocks until Free is called.
            /// </summary>
            readonly ManualResetEventSlim _free = new ManualResetEventSlim();

            public override void Post(SendOrPostCallback d, object state)
            {
                // The base Post queues the wrapper on the thread pool, where it waits for _free
                // before running the callback; work posted back to this context therefore stalls
                // until the test calls Free.
                base.Post(s => { _free.Wait(); d(s); }, state);
            }

            internal void Free()
            {
                _free.Set();
            }
        }

        /// <summary>
        /// Sums EventsCount over the drop notifications with the given reason; one refused batch
        /// holding one event gives 1.
        /// </summary>
        long Dropped(EventsDroppedArgs.EventsDroppedReason reason)
        {
            lock (_dropped) return _dropped.Where(e => e.DroppedReason == reason).Sum(e => e.EventsCount);
        }

        [Fact]
        public void InitializeAndGetLoggerKeepOneLoggerPerTokenAndSource()
        {
            // The token differs from Token only in the digits after the last '-', so Initialize
            // rejects it; this happens before Start, while LogManager is still uninitialized.
            Assert.Throws<ArgumentException>(() => LogManager.Initialize("testtenant-1315", new LogConfiguration()));
            ILogger logger = Start();

            // With no arguments, GetLogger returns the same logger that Initialize returned.
            Assert.Same(logger, LogManager.GetLogger());
            // Token case is ignored when loggers are looked up, so the upper-case token finds the
            // same logger.
            Assert.Same(LogManager.GetLogger(OtherToken, "a"), LogManager.GetLogger(OtherToken.ToUpper(), "a"));
            Assert.NotSame(LogManager.GetLogger(OtherToken, "a"), LogManager.GetLogger(OtherToken, "b"));
            Assert.NotSame(LogManager.GetLogger(OtherToken, "a"), LogManager.GetLogger(Token, "a"));
            // A checksum that does not match the token part makes GetLogger throw.
            Assert.Throws<ArgumentException>(() => LogManager.GetLogger("othertenant-1", "a"));

            // The one-argument overload sends to the default collector URL, pointed here at the stub.
            TestSupport.MoveTelemetryBackToUninitialized();
            // The default URL is static, so it is saved here and restored in the finally block;
            // otherwise later tests would send to this test's stub.
            Uri defaultUrl = LogConfiguration.DefaultCollectorUrlInProduction;
            LogConfiguration.DefaultCollectorUrlInProduction = new Uri(_collector.Url);
            try
            {
                // An upper-cased token is accepted here, and the record still arrives under Token
                // as written.
                LogManager.Initialize(Token.ToUpper()).LogEvent(new EventProperties("FromDefaultConfiguration"));
                LogManager.Flush();
            }
            finally
            {
                LogConfiguration.DefaultCollectorUrlInProduction = defaultUrl;
            }
            KeyValuePair<string, Record> item = Next();
            Assert.Equal(Token, item.Key);
            // The event name reaches the collector lower-cased.
            Assert.Equal("fromdefaultconfiguration", item.Value.EventType);
        }

        [Fact]
        public void CustomEventArrivesWithTypedPropertiesAndEventInfo()
        {
            // Whole seconds and UTC, so the value survives the round trip through epoch
            // milliseconds unchanged.
            var when = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            var id = Guid.NewGuid();
            Start().LogEvent(new EventProperties("Order.Placed")
                .SetProperty("Text", "hello").SetProperty("Count", 42L).SetProperty("Ratio", 0.25)
                .SetProperty("Paid", true).SetProperty("When", when).SetProperty("Id", id));
            LogManager.Flush();

            KeyValuePair<string, Record> item = Next();
            Record record = item.Value;
            Assert.Equal(Token, item.Key);
            // "Order.Placed" becomes "order_placed" as the event type, while EventInfo.Name keeps
            // the original case with the dot replaced by an underscore.
            Assert.Equal("order_placed", record.EventType);
            Assert.Equal("hello", record.Extension["Text"]);
            Assert.Equal(42L, record.TypedExtensionInt64["Count"]);
            Assert.Equal(0.25, record.TypedExtensionDouble["Ratio"]);
            Assert.True(record.TypedExtensionBoolean["Paid"]);
            Assert.Equal(when, record.TypedExtensionDateTime["When"].FromEpochMillis());
            // The GUID property arrives as bytes and is rebuilt with the Guid(byte[]) constructor.
            Assert.Equal(id, new Guid(record.TypedExtensionGuid["Id"].ToArray()));
            Assert.Equal("Order_Placed", record.Extension["EventInfo.Name"]);
            Assert.Equal("LogManagerTests", record.Extension["EventInfo.Source"]);
            // The first event after Initialize carries sequence 1.
            Assert.Equal(1L, record.TypedExtensionInt64["EventInfo.Sequence"]);
            Assert.Equal(record.Timestamp, record.TypedExtensionDateTime["EventInfo.Time"]);
            // Reuses id as the out variable; this only checks that the init id parses as a GUID.
            Assert.True(Guid.TryParse(record.Extension["EventInfo.InitId"], out id));
            Assert.Contains("EventInfo.SdkVersion", record.Extension.Keys);
        }

        [Fact]
        public void LoggersOfOneTenantShareItsInitIdAndSequence()
        {
            Start().LogEvent(new EventProperties("First"));
            // GetLogger with only the token returns a logger of the same tenant as the one
            // Initialize created.
            LogManager.GetLogger(Token).LogEvent(new EventProperties("Second"));
            LogManager.Flush();

            Record first = Next().Value, second = Next().Value;
            Assert.Equal(first.Extension["EventInfo.InitId"], second.Extension["EventInfo.InitId"]);
            // Sequences are sorted before comparing, so the test does not depend on which record
            // arrived first; together they must be 1 and 2.
            Assert.Equal(new[] { 1L, 2L }, new[] { first, second }.Select(r => r.TypedExtensionInt64["EventInfo.Sequence"]).OrderBy(x => x));
        }

        [Fact]
        public void FailureMetricsAndOperationsArriveWithTheirFields()
        {
            ILogger logger = Start();
            logger.LogFailure("Sig", "Detail", "Cat", "F1");
            logger.LogSampledMetric("Latency", 12.5, "ms", "inst", "cls", "obj", null);
            logger.LogAggregatedMetric(new AggregatedMetricData("Requests", 60, 3)
            {
                Aggregates = new Dictionary<AggregateType, double> { { AggregateType.Sum, 9 } },
                Units = "count"
            }, null);
            logger.LogOperation(new OperationData("Direct", 7, ResultType.Success) { Uri = "http://x/" }, null);
            var operation = new Operation("Timed");
            operation.Begin();
            // End comes right after Begin, so the measured duration may be zero; hence the >= 0
            // check below.
            operation.End();
            LogManager.Flush();

            // Records are read in the order they were logged, and NextOf fails if any type is out
            // of place.
            Record failure = NextOf("failure");
            Assert.Equal("Sig", failure.Extension["Failure.Signature"]);
            Assert.Equal("Detail", failure.Extension["Failure.Detail"]);
            Assert.Equal("Cat", failure.Extension["Failure.Category"]);
            Assert.Equal("F1", failure.Extension["Failure.Id"]);
            Record sampled = NextOf("sampledmetric");
            Assert.Equal("Latency", sampled.Extension["SampledMetric.Name"]);
            Assert.Equal(12.5, sampled.TypedExtensionDouble["SampledMetric.Value"]);
            Assert.Equal("ms", sampled.Extension["SampledMetric.Units"]);
            Assert.Equal("obj", sampled.Extension["SampledMetric.ObjectId"]);
            Record aggregated = NextOf("aggregatedmetric");
            Assert.Equal("Requests", aggregated.Extension["AggregatedMetric.Name"]);
            // Duration 60 and count 3 come from the AggregatedMetricData constructor arguments.
            Assert.Equal(60L, aggregated.TypedExtensionInt64["AggregatedMetric.Duration"]);
            Assert.Equal(3L, aggregated.TypedExtensionInt64["AggregatedMetric.Count"]);
            Assert.Equal(9.0, aggregated.TypedExtensionDouble["AggregatedMetric.Aggregates.Sum"]);
            Assert.Equal("count", aggregated.Extension["AggregatedMetric.Units"]);
            Record direct = NextOf("operation");
            Assert.Equal("Direct", direct.Extension["Operation.Name"]);
            Assert.Equal(7L, direct.TypedExtensionInt64["Operation.Duration"]);
            Assert.Equal("Success", direct.Extension["Operation.Result"]);
            Assert.Equal("http://x/", direct.Extension["Operation.Uri"]);
            Record timed = NextOf("operation");
            Assert.Equal("Timed", timed.Extension["Operation.Name"]);
            Assert.Equal("Success", timed.Extension["Operation.Result"]);
            Assert.True(timed.TypedExtensionInt64["Operation.Duration"] >= 0);
        }

        [Fact]
        public void ContextAndSemanticContextAreCarriedByLaterEvents()
        {
            ILogger logger = Start();
            var when = new DateTime(2021, 5, 6, 0, 0, 0, DateTimeKind.Utc);
            var id = Guid.NewGuid();
            // Context set after Start is attached to every event logged afterwards, with each
            // value kept in its typed property map.
            LogManager.SetContext("CtxString", "s");
            LogManager.SetContext("CtxLong", 5L);
            LogManager.SetContext("CtxDouble", 1.5);
            LogManager.SetContext("CtxBool", true);
            LogManager.SetContext("CtxDate", when);
            LogManager.SetContext("CtxGuid", id);
            LogManager.SetContext(new Dictionary<string, string> { { "CtxA", "a" }, { "CtxB", "b" } });
            LogManager.SemanticContext.SetCloudServiceInformation(
                new CloudServiceData("Svc") { RoleName = "Role", RoleInstanceName = "Role_0", DeploymentId = "Dep" });

            var operation = new Operation("Outer");
            operation.Begin();
            // Begin fills the operation and transaction ids in the shared correlation context, and
            // End clears both to empty strings.
            ICorrelationInfoContext correlation = LogManager.SemanticContext.CorrelationInfoContext;
            string operationId = correlation.OperationId, transactionId = correlation.TransactionId;
            Assert.NotEmpty(operationId);
            Assert.NotEmpty(transactionId);
            logger.LogEvent(new EventProperties("InsideOperation"));
            operation.End();
            Assert.Empty(correlation.OperationId);
            Assert.Empty(correlation.TransactionId);
            logger.LogEvent(new EventProperties("AfterOperation"));
            LogManager.Flush();

            // Expected order: the event logged inside the operation, then the operation record
            // from End, then the event logged after it.
            Record inside = Next().Value;
            Assert.Equal("s", inside.Extension["CtxString"]);
            Assert.Equal(5L, inside.TypedExtensionInt64["CtxLong"]);
            Assert.Equal(1.5, inside.TypedExtensionDouble["CtxDouble"]);
            Assert.True(inside.TypedExtensionBoolean["CtxBool"]);
            Assert.Equal(when, inside.TypedExtensionDateTime["CtxDate"].FromEpochMillis());
            Assert.Equal(id, new Guid(inside.TypedExtensionGuid["CtxGuid"].ToArray()));
            Assert.Equal("a", inside.Extension["CtxA"]);
            Assert.Equal("b", inside.Extension["CtxB"]);
            Assert.Equal("Svc", inside.Extension["CloudServiceInfo.ServiceName"]);
            Assert.Equal("Role", inside.Extension["CloudServiceInfo.RoleName"]);
            Assert.Equal("Role_0", inside.Extension["CloudServiceInfo.RoleInstanceName"]);
            Assert.Equal("Dep", inside.Extension["CloudServiceInfo.DeploymentId"]);
            Assert.Equal(operationId, inside.Extension["CorrelationInfo.OperationId"]);
            Assert.Equal(transactionId, inside.Extension["CorrelationInfo.TransactionId"]);
            Record operationRecord = NextOf("operation");
            Assert.Equal(operationId, operationRecord.Extension["CorrelationInfo.OperationId"]);
            Record after = Next().Value;
            Assert.Equal("afteroperation", after.EventType);
            Assert.Equal("s", after.Extension["CtxString"]);
            // Once the operation has ended, later events no longer carry its correlation id,
            // though they still keep the context values.
            Assert.DoesNotContain("CorrelationInfo.OperationId", after.Extension.Keys);
        }

        [Fact]
        public void FlushTearDownAndReinitialize()
        {
            ILogger logger = Start();
            logger.LogEvent(new EventProperties("BeforeTearDown"));
            LogManager.Flush();
            Assert.Equal("beforeteardown", Next().Value.EventType);

            logger.LogEvent(new EventProperties("FlushedOnAUiThread"));
            var uiContext = new HeldThreadContext();
            // Flush runs on a thread whose synchronization context holds back posted work; a Flush
            // that waited for work posted to that context would block until Free.
            var uiThread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(uiContext);
                LogManager.Flush();
            });
            uiThread.Start();
            // Returns false if the thread is still blocked after ten seconds.
            bool returned = uiThread.Join(10000);
            // Frees a flush that waits for its own thread, so the test ends either way.
            uiContext.Free();
            uiThread.Join();
            Assert.True(returned, "a flush on a thread with a synchronization context did not return");
            Assert.Equal("flushedonauithread", Next().Value.EventType);

            logger.LogEvent(new EventProperties("SentByTearDown"));
            // Pending events are sent before teardown.
            LogManager.FlushAndTearDown();
            Assert.Equal("sentbyteardown", Next().Value.EventType);
            logger.LogEvent(new EventProperties("AfterTearDown"));
            // With the default behaviour after teardown, Flush throws ArgumentException.
            Assert.Throws<ArgumentException>(() => LogManager.Flush());

            // The reset is needed before LogManager can be initialized again.
            TestSupport.MoveTelemetryBackToUninitialized();
            logger = LogManager.Initialize(Token, new LogConfiguration { EventCollectorUri = new Uri(_collector.Url) });
            logger.LogEvent(new EventProperties("AfterReinitialize"));
            // With this behaviour, calls after teardown are ignored instead of throwing, so the
            // Flush below returns quietly.
            LogManager.FlushAndTearDown(BehaviorAfterDispose.SilentlyIgnoreExceptionsAfterDispose);
            Assert.Equal("afterreinitialize", Next().Value.EventType);
            logger.LogEvent(new EventProperties("AfterSilentTearDown"));
            LogManager.Flush();
            // Neither the event logged after the first teardown nor the one after the silent
            // teardown reached the stub.
            Assert.Empty(_collector.Records);
        }

        [Fact]
        public void TelemetryEventsCountSentEvents()
        {
            ILogger logger = Start();
            for (int i = 0; i < 3; i++)
            {
                logger.LogEvent(new EventProperties("Counted"));
            }
            LogManager.Flush();
            // The count is polled rather than read once, with WaitFor giving the handler up to
            // five seconds to report all three events.
            WaitFor(() => Interlocked.Read(ref _sent) == 3);
            // No drop notifications at all, for any reason.
            Assert.Empty(_dropped);
        }

        [Fact]
        public void TelemetryEventsCountEventsTheCollectorRefuses()
        {
            // The collector checks the HMAC with another key and answers 400.
            Start("ANOTHER_SECRET").LogEvent(new EventProperties("Refused"));
            LogManager.Flush();
            // The stub checks the HMAC with a different key and answers 400, which is reported as
            // one event dropped for a non-retryable HTTP status; nothing is counted as sent or
            // stored.
            WaitFor(() => Dropped(EventsDroppedArgs.EventsDroppedReason.NonRetryableHttpStatus) == 1);
            Assert.Equal(0, Interlocked.Read(ref _sent));
            Assert.Empty(_collector.Records);
        }

        [Fact]
        public void TelemetryEventsCountEventsOfAKilledToken()
        {
            ILogger logger = Start(killed: Token);
            logger.LogEvent(new EventProperties("Killed"));
            LogManager.Flush();
            // The event logged under the killed token is reported as dropped for that reason.
            WaitFor(() => Dropped(EventsDroppedArgs.EventsDroppedReason.TenantTokenKilled) == 1);

            // Another token still gets through.
            LogManager.GetLogger(OtherToken).LogEvent(new EventProperties("NotKilled"));
            LogManager.Flush();
            // The next record must be the other token's, and the queue is then empty, so the
            // killed token's event never arrived.
            KeyValuePair<string, Record> item = Next();
            Assert.Equal(OtherToken, item.Key);
            Assert.Empty(_collector.Records);
        }

        [Fact]
        public void TelemetryManagerForBackwardCompatibilitySendsRecords()
        {
            Start();
#pragma warning disable 612
            ITelemetryManager manager = LogManager.GetTelemetryManagerForBackwardCompatibility();
#pragma warning restore 612
            Assert.NotNull(manager);
            // The manager uses the same collector URL as the configuration passed to Initialize.
            Assert.Equal(new Uri(_collector.Url), manager.Settings.CollectorUrl);
            // SendRecord files the record under the initialized token, while SendRecordWithToken
            // uses the token given.
            manager.SendRecord(new Record("custom", "direct_record"));
            manager.SendRecordWithToken(new Record("custom", "direct_other"), OtherToken);
            LogManager.Flush();

            // Keyed by event type, so the two records may arrive in either order.
            var items = new[] { Next(), Next() }.ToDictionary(item => item.Value.EventType, item => item.Key);
            Assert.Equal(Token, items["direct_record"]);
            Assert.Equal(OtherToken, items["direct_other"]);
        }

        [Fact]
        public void UncompressedRequestWithoutHmacArrives()
        {
            var config = new LogConfiguration();
            // Compression and HMAC are both switched off, and the record is still expected to
            // arrive at the stub started with the "NO_AUTH" key.
            config.Transmission.CompressPackage = false;
            config.Authentication.DisableHmacAuthentication();
            Start("NO_AUTH", config: config).LogEvent(new EventProperties("Plain"));
            LogManager.Flush();
            Assert.Equal("plain", Next().Value.EventType);
        }

        [Fact]
        public void ManyEventsOfSeveralTokensArriveInOrderUnderTheirTokens()
        {
            ILogger logger = Start();
            // Looked up with an upper-cased token, yet its records arrive under OtherToken, as the
            // final assertion checks.
            ILogger other = LogManager.GetLogger(OtherToken.ToUpper());
            for (int i = 0; i < 100; i++)
            {
                logger.LogEvent(new EventProperties("Mine"));
                other.LogEvent(new EventProperties("Theirs"));
            }
            LogManager.Flush();

            // 100 events from each of the two loggers give 200 records.
            var items = Enumerable.Range(0, 200).Select(i => Next()).ToList();
            foreach (var group in items.GroupBy(item => item.Key))
            {
                Assert.Equal(group.Key == Token ? "mine" : "theirs", group.First().Value.EventType);
                // Each tenant keeps its own sequence counter, so each group holds sequences 1
                // through 100 once sorted.
                Assert.Equal(Enumerable.Range(1, 100).Select(i => (long)i), group.Select(item => item.Value.TypedExtensionInt64["EventInfo.Sequence"]).OrderBy(s => s));
            }
            // Exactly two distinct tokens arrived, sorted so the comparison does not depend on
            // arrival order.
            Assert.Equal(new[] { OtherToken, Token }, items.Select(item => item.Key).Distinct().OrderBy(k => k));
        }
    }
}
