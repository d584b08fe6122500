/*
 * Tests how the telemetry client gets records to a collector and what it does when the collector
 * refuses them. The Transmission helpers build tenant tokens that pass the client's checksum, stub
 * collectors, records and managers. Responder stands in for a collector when a test needs chosen
 * HTTP statuses or kill headers, and counts the requests it answers. TransmissionTests drive the
 * static LogManager through WithLogManager, which resets it afterwards, so they share the
 * LogManager collection. TransmissionTestsDirect each build their own TelemetryManager and dispose
 * it, then check what the collector or Responder saw and which events the manager raised.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Microsoft.Applications.Telemetry;
using Microsoft.Applications.Telemetry.DataModels;
using Microsoft.Applications.Telemetry.DataTags;
using Microsoft.Applications.Telemetry.Desktop;
using Microsoft.Applications.Telemetry.Events;
using Microsoft.Applications.Telemetry.Settings;
using Stubs.Collector;
using Xunit;
using Record = Microsoft.Applications.Telemetry.DataModels.Record;

namespace Tests
{
    /// <summary>
    /// Shared helpers: valid tenant tokens, a collector, and a small HTTP listener that answers each
    /// request as the test says (for statuses and kill headers the stub collector does not give).
    /// </summary>
    internal static class Transmission
    {
        // The desktop front's default client key, which signs the trace listener's and LogManager's requests.
        internal const string DesktopKey = "YOUR_APP_SECRET";

        // A token passes the client's checksum rule: key "-" checksum of the key.
        internal static string Token(string key)
        {
            // Odd character codes add as they are; even ones are doubled, written in decimal, and
            // the codes of those digit characters are added. For "ab": 'a' 97 adds 97; 'b' 98
            // gives "196", adding 49+57+54=160; the token is "ab-257".
            int sum = key.Sum(c => c % 2 != 0 ? c : (c * 2).ToString(CultureInfo.InvariantCulture).Sum(d => (int)d));
            return key + "-" + sum.ToString(CultureInfo.InvariantCulture);
        }

        internal static StubCollector Collector(string key, params string[] killed)
        {
            // Tokens passed as killed get a 403 from the collector, which writes a "403 killed"
            // line to its output.
            return new StubCollector(StubCollector.FreePort(), key, killed) { Output = TextWriter.Null };
        }

        internal static Record NewRecord(string name, string key = "k", string value = "v")
        {
            // The collector reports event types in lower case, so a record named "Plain" is
            // asserted as "plain".
            var record = new Record("custom", name);
            record.Extension[key] = value;
            return record;
        }

        internal static TelemetryManager Manager(string url, string token, Action<TelemetryManagerSettingsBuilder> tune = null)
        {
            // The built settings take no empty identifier set.
            var identifiers = new Dictionary<string, string> { { "TestSuite", "TransmissionTests" } };
            var builder = new TelemetryManagerSettingsBuilder("TransmissionTests", token, new AuthenticationSettings("client", "secret"), new Uri(url), identifiers);
            if (tune != null)
            {
                // Runs before Build, so limits such as the package size or memory quota are part
                // of the built settings.
                tune(builder);
            }
            return new TelemetryManager(builder.Build());
        }

        // Runs body against a freshly initialized LogManager and always leaves it uninitialized.
        internal static void WithLogManager(string token, LogConfiguration configuration, Action<ILogger> body)
        {
            ILogger logger = LogManager.Initialize(token, configuration);
            try
            {
                body(logger);
            }
            finally
            {
                // Runs even when the body throws, so a failing test does not leave LogManager
                // initialized for the next one.
                TestSupport.MoveTelemetryBackToUninitialized();
            }
        }

        internal static RetryConfiguration FastRetries(int maxRetries, int dequeueCount)
        {
            // Backoff of 20 to 100 ms keeps retry runs short. DequeueCount is how many times a
            // record goes back to the queue after its retries run out.
            return new RetryConfiguration
            {
                MaxRetries = maxRetries,
                DequeueCount = dequeueCount,
                BaseBackoffForSendingRetries = TimeSpan.FromMilliseconds(20),
                MaxBackoffForSendingRetries = TimeSpan.FromMilliseconds(100)
            };
        }
    }

    internal sealed class Responder : IDisposable
    {
        /// <summary>
        /// HttpListenerResponse starts at status 200, so requests the answer leaves untouched are
        /// accepted.
        /// </summary>
        private readonly HttpListener _listener = new HttpListener();
        private int _requests;

        // answer gets the 1-based number of the request and the response to fill.
        internal Responder(Action<int, HttpListenerResponse> answer)
        {
            // Only the loopback address on a free port, so each Responder listens on its own URL.
            Url = string.Format("http://127.0.0.1:{0}/", StubCollector.FreePort());
            _listener.Prefixes.Add(Url);
            _listener.Start();
            // One background thread answers requests one at a time and does not keep the test
            // process alive.
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    // GetContext throws once Dispose has closed the listener, which ends the
                    // thread.
                    try { context = _listener.GetContext(); }
                    catch (Exception) { return; }
                    // The request body is read to the end before the answer is sent.
                    context.Request.InputStream.CopyTo(Stream.Null);
                    // Interlocked.Increment numbers requests from 1, so "n <= 2" means the first
                    // two requests.
                    answer(Interlocked.Increment(ref _requests), context.Response);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        internal string Url { get; private set; }

        /// <summary>
        /// The count is written on the listener thread, so it is read with Volatile.Read.
        /// </summary>
        internal int Requests { get { return Volatile.Read(ref _requests); } }

        public void Dispose()
        {
            _listener.Close();
        }
    }

    /// <summary>
    /// Jobs that run through the static LogManager or a trace listener.
    /// </summary>
    [Collection("LogManager")]
    public class TransmissionTests
    {
        [Fact]
        public void TraceListenerSendsTaggedTracesAtAndAboveItsLevel()
        {
            string token = Transmission.Token("tracetenant");
            using (var collector = Transmission.Collector(Transmission.DesktopKey))
            {
                // With level Warning only Warning, Error and Critical traces are sent; splitting
                // by level gives event types such as "AppTrace_Error".
                var listener = new AriaTraceListener("AppTrace", token, SourceLevels.Warning, new Uri(collector.Url), splitTracesByLevel: true);
                var source = new TraceSource("TransmissionTests", SourceLevels.All);
                source.Listeners.Clear();
                source.Listeners.Add(listener);

                // A tag used as a format argument is rendered into the message as "Ext(k->v)", and
                // is also applied to the record as a field.
                source.TraceEvent(TraceEventType.Error, 7, "failed {0}", Tag.WithExt("k", "v"), Tag.WithExtDouble("d", 1.5),
                    Tag.WithPII("a@b.example", PIIKind.NotSet), Tag.WithInitUser("alice"), Tag.WithTargetUser("bob"),
                    Tag.WithPstn("p", "+15550100"), Tag.WithConference("sip:conf", "example", "sip"),
                    Tag.WithException(new InvalidOperationException("boom")), Tag.WithContexId("c", "ctx1"));
                // TraceData arguments are joined with ", " into the message, and tags among them
                // are applied.
                source.TraceData(TraceEventType.Warning, 8, "data", 42, Tag.WithExt("w", "x"));
                source.TraceEvent(TraceEventType.Information, 9, "below the level");
                source.TraceEvent(TraceEventType.Verbose, 10, "below the level {0}", Tag.WithExt("k", "v"));
                // Called on the listener directly with null data; it is still sent, under event id
                // 11.
                listener.TraceData(new TraceEventCache(), "TransmissionTests", TraceEventType.Critical, 11, (object)null);
                // Disposing the listener sends what it holds (TraceListener.Close does nothing).
                listener.Dispose();
                // A second Dispose must not throw.
                listener.Dispose();

                var records = collector.Records.ToArray();
                // Three records: the Information and Verbose traces are below the listener's
                // level.
                Assert.Equal(3, records.Length);
                Assert.All(records, r => Assert.Equal(token, r.Key));
                Assert.All(records, r => Assert.Equal(RecordType.TraceLog, r.Value.RecordType));
                Assert.All(records, r => Assert.Equal("Log", r.Value.Type));

                Record error = records.Single(r => r.Value.EventType == "AppTrace_Error").Value;
                Assert.StartsWith("failed Ext(k->v)", error.Extension["Message"]);
                Assert.Equal("7", error.Extension["EventId"]);
                Assert.Equal("v", error.Extension["k"]);
                Assert.Equal(1.5, error.ExtensionDouble["d"]);
                Assert.Equal("a@b.example", error.PIIExtensions["2"].RawContent);
                Assert.Equal("alice", error.InitiatingUserComposite.Username);
                Assert.Equal("bob", error.TargetUsersComposite.Single().Username);
                Assert.Equal("+15550100", error.PstnNumbersComposite["p"].PstnNumber);
                Assert.Equal("example", error.ConferenceComposite.DomainName);
                Assert.Equal("boom", error.ExceptionInfo.Message);
                Assert.Equal("ctx1", error.ContextIds["c"]);

                Record warning = records.Single(r => r.Value.EventType == "AppTrace_Warning").Value;
                Assert.StartsWith("data, 42", warning.Extension["Message"]);
                Assert.Equal("x", warning.Extension["w"]);
                Assert.Equal("11", records.Single(r => r.Value.EventType == "AppTrace_Critical").Value.Extension["EventId"]);
            }
        }

        [Fact]
        public void DataBusAgentModeHandsEventsToTheDataLoaderWithoutHttp()
        {
            string token = Transmission.Token("dbatenant");
            // Data bus agent mode writes events as JSON lines to the console instead of sending
            // HTTP, so both streams are captured.
            var output = new StringWriter();
            var errors = new StringWriter();
            TextWriter oldOut = Console.Out, oldError = Console.Error;
            using (var responder = new Responder((n, response) => response.StatusCode = 200))
            {
                var configuration = new LogConfiguration { TelemetrySdkModeType = SdkModeType.DataBusAgent, EventCollectorUri = new Uri(responder.Url) };
                Console.SetOut(output);
                Console.SetError(errors);
                try
                {
                    Transmission.WithLogManager(token, configuration, logger =>
                    {
                        logger.LogEvent(new EventProperties("DbaEvent").SetProperty("k", "v"));
                        var withPii = Transmission.NewRecord("DbaPii", "k2", "v2");
                        withPii.AddPII("mail", "a@b.example", PIIKind.NotSet);
#pragma warning disable 612 // A record, not an event, goes through the manager LogManager runs.
                        // Sends a record, PII included, through the manager that LogManager runs.
                        LogManager.GetTelemetryManagerForBackwardCompatibility().SendRecord(withPii);
#pragma warning restore 612
                    });
                }
                finally
                {
                    // Restored in finally so a failure does not leave the console redirected for
                    // other tests.
                    Console.SetOut(oldOut);
                    Console.SetError(oldError);
                }
                // No request reached the HTTP endpoint, although one was configured.
                Assert.Equal(0, responder.Requests);
            }

            // Only lines for the two test events, whose lowercased names start with "dba", are
            // kept.
            var lines = output.ToString().Split('\n').Where(l => l.StartsWith("{\"eventName\":\"dba")).ToList();
            Assert.Equal(2, lines.Count);
            string tokenField = "\"TenantToken\":\"" + token + "\"";
            Assert.Contains("\"eventName\":\"dbaevent\"", lines[0]);
            Assert.Contains("\"k\":\"v\"", lines[0]);
            Assert.Contains(tokenField, lines[0]);
            Assert.Contains("\"eventName\":\"dbapii\"", lines[1]);
            Assert.Contains("\"k2\":\"v2\"", lines[1]);
            Assert.Contains(tokenField, lines[1]);
            // The PII value is left out of the output, and an error is written to the error stream
            // instead.
            Assert.DoesNotContain("a@b.example", lines[1]);
            Assert.Contains("PII field is not supported by DBA sdk", errors.ToString());
        }

        [Fact]
        public void UploaderModeSendsWithoutHmacAndTheCollectorAcceptsIt()
        {
            string token = Transmission.Token("uploadtenant");
            using (var collector = Transmission.Collector("NO_AUTH"))
            {
                var configuration = new LogConfiguration { EnableTelemetryUploaderMode = true, EventCollectorUri = new Uri(collector.Url) };
                Transmission.WithLogManager(token, configuration, logger => logger.LogEvent(new EventProperties("UploadedEvent")));

                // The collector accepted the request and decoded exactly one record under the
                // tenant token.
                var record = collector.Records.Single();
                Assert.Equal(token, record.Key);
                Assert.Equal("uploadedevent", record.Value.EventType);
            }
        }

        // Two retryable answers, then OK: EventsRetrying twice, delivered on the third request.
        [Fact]
        public void RetryableStatusIsRetriedWithBackoffThenDelivered()
        {
            var retrying = new ConcurrentQueue<EventsRetryingArgs.EventsRetryReason>();
            long sent = 0;
            // Requests 1 and 2 get 503, and request 3 gets 200.
            using (var responder = new Responder((n, response) => response.StatusCode = n <= 2 ? 503 : 200))
            {
                // Two retries: the first send plus two retries makes the three requests asserted
                // below.
                var configuration = new LogConfiguration { EventCollectorUri = new Uri(responder.Url), RetryPolicy = Transmission.FastRetries(2, 0) };
                Transmission.WithLogManager(Transmission.Token("retrytenant"), configuration, logger =>
                {
                    LogManager.GetTelemetryEvents().EventsRetrying += (s, e) => retrying.Enqueue(e.RetryReason);
                    LogManager.GetTelemetryEvents().EventsSent += (s, e) => Interlocked.Add(ref sent, e.EventsCount);
                    logger.LogEvent(new EventProperties("RetriedEvent"));
                });
                Assert.Equal(3, responder.Requests);
            }
            Assert.Equal(new[] { EventsRetryingArgs.EventsRetryReason.RetryableHttpStatus, EventsRetryingArgs.EventsRetryReason.RetryableHttpStatus }, retrying.ToArray());
            // The sent count is 1: one event, delivered once.
            Assert.Equal(1, sent);
        }

        // Always retryable: after its retries a record goes back to the queue DequeueCount times, then is dropped.
        [Fact]
        public void RetriesExhaustedRequeueUpToDequeueCountThenDrop()
        {
            var dropped = new ConcurrentQueue<EventsDroppedArgs>();
            var retrying = new ConcurrentQueue<EventsRetryingArgs.EventsRetryReason>();
            using (var responder = new Responder((n, response) => response.StatusCode = 503))
            {
                // One retry and one requeue: send plus retry, then after the requeue send plus
                // retry again, four requests in all.
                var configuration = new LogConfiguration { EventCollectorUri = new Uri(responder.Url), RetryPolicy = Transmission.FastRetries(1, 1) };
                Transmission.WithLogManager(Transmission.Token("deadtenant"), configuration, logger =>
                {
                    LogManager.GetTelemetryEvents().EventsDropped += (s, e) => dropped.Enqueue(e);
                    LogManager.GetTelemetryEvents().EventsRetrying += (s, e) => retrying.Enqueue(e.RetryReason);
                    logger.LogEvent(new EventProperties("DeadEvent"));
                });
                // Two sends (first and requeued), each with one retry.
                Assert.Equal(4, responder.Requests);
            }
            var drop = Assert.Single(dropped);
            Assert.Equal(EventsDroppedArgs.EventsDroppedReason.DequeueCountExceeded, drop.DroppedReason);
            // The drop after the requeue reports the single event and the dequeue reason.
            Assert.Equal(1, drop.EventsCount);
            Assert.Contains(EventsRetryingArgs.EventsRetryReason.EventsRetriedAfterDequeue, retrying);
        }

        [Fact]
        public void NonRetryableStatusDropsAtOnce()
        {
            var dropped = new ConcurrentQueue<EventsDroppedArgs.EventsDroppedReason>();
            long retrying = 0;
            using (var responder = new Responder((n, response) => response.StatusCode = 400))
            {
                // Generous retry settings show that a 400 is dropped without using any of them.
                var configuration = new LogConfiguration { EventCollectorUri = new Uri(responder.Url), RetryPolicy = Transmission.FastRetries(3, 3) };
                Transmission.WithLogManager(Transmission.Token("badtenant"), configuration, logger =>
                {
                    LogManager.GetTelemetryEvents().EventsDropped += (s, e) => dropped.Enqueue(e.DroppedReason);
                    LogManager.GetTelemetryEvents().EventsRetrying += (s, e) => Interlocked.Increment(ref retrying);
                    logger.LogEvent(new EventProperties("BadEvent"));
                });
                Assert.Equal(1, responder.Requests);
            }
            Assert.Equal(new[] { EventsDroppedArgs.EventsDroppedReason.NonRetryableHttpStatus }, dropped.ToArray());
            // No EventsRetrying was raised for a non-retryable status.
            Assert.Equal(0, retrying);
        }
        // Faults in the rules the jobs rest on.

        // In uploader mode a full memory quota makes the caller wait for a flush instead of losing records.
        [Fact]
        public void UploaderModeFlushesInsteadOfDroppingWhenTheMemoryQuotaIsFull()
        {
            long dropped = 0;
            using (var collector = Transmission.Collector("NO_AUTH"))
            {
                var configuration = new LogConfiguration { EnableTelemetryUploaderMode = true, EventCollectorUri = new Uri(collector.Url) };
                // A quota of one record with three events logged forces the full-quota path twice.
                configuration.Memory.RecordsKeptInMemoryLimit = 1;
                Transmission.WithLogManager(Transmission.Token("fulltenant"), configuration, logger =>
                {
                    LogManager.GetTelemetryEvents().EventsDropped += (s, e) => Interlocked.Add(ref dropped, e.EventsCount);
                    for (int i = 0; i < 3; i++)
                    {
                        logger.LogEvent(new EventProperties("Queued" + i));
                    }
                });
                // All three events arrived, and no EventsDropped was raised.
                Assert.Equal(new[] { "queued0", "queued1", "queued2" }, collector.Records.Select(r => r.Value.EventType).OrderBy(n => n));
            }
            Assert.Equal(0, dropped);
        }
    }

    /// <summary>
    /// Jobs that use their own TelemetryManager.
    /// </summary>
    public class TransmissionTestsDirect
    {
        [Fact]
        public void KillHeadersWithDurationStopTheTokenUntilTheDurationEnds()
        {
            string killed = Transmission.Token("killedtenant");
            var dropped = new ConcurrentQueue<EventsDroppedArgs.EventsDroppedReason>();
            var failed = new ConcurrentQueue<PackageSendFailedArgs>();
            // Only request 1 carries the kill headers for this token for two seconds, with a 403;
            // later requests get the default 200.
            using (var responder = new Responder((n, response) =>
            {
                if (n == 1)
                {
                    response.Headers.Add("kill-tokens", killed);
                    response.Headers.Add("kill-duration-seconds", "2");
                    response.StatusCode = 403;
                }
            }))
            using (var manager = Transmission.Manager(responder.Url, killed))
            {
                manager.GetTelemetryEvents().EventsDropped += (s, e) => dropped.Enqueue(e.DroppedReason);
                manager.GetTelemetryManagerEvents().PackageSendFailed += (s, e) => failed.Enqueue(e);
                // Started before the first send, so the two-second kill has not yet run out at any
                // point this stopwatch measures as under two seconds.
                var killedAt = Stopwatch.StartNew();
                manager.SendRecord(Transmission.NewRecord("First"));
                manager.WaitUntilAllRecordsAreSent();
                manager.SendRecord(Transmission.NewRecord("WhileKilled"));
                manager.WaitUntilAllRecordsAreSent();
                // The record sent while the token is killed never reaches the responder.
                Assert.Equal(1, responder.Requests);
                // Guards that the second send really fell inside the kill, and keeps the sleep
                // below positive at about 0.2 s or more.
                Assert.True(killedAt.Elapsed < TimeSpan.FromSeconds(2), "the kill ran out before the second send");

                // Sleeps until about 2.2 s after the start, past the kill duration.
                Thread.Sleep(TimeSpan.FromSeconds(2.2) - killedAt.Elapsed);
                manager.SendRecord(Transmission.NewRecord("AfterKill"));
                manager.WaitUntilAllRecordsAreSent();
                // After the kill has run out, the token's record is sent again.
                Assert.Equal(2, responder.Requests);
            }
            // The first record was dropped for the 403 status, and the second because its token
            // was killed.
            Assert.Equal(new[] { EventsDroppedArgs.EventsDroppedReason.NonRetryableHttpStatus, EventsDroppedArgs.EventsDroppedReason.TenantTokenKilled }, dropped.ToArray());
            // PackageSendFailed reports the record that was stopped by the kill.
            Assert.Equal("whilekilled", failed.Last().Records.Single().EventType);
        }

        // "this-request-only" fails the killed token's records in that request and is not remembered.
        [Fact]
        public void KillForThisRequestOnlyFailsThatRequestOnly()
        {
            string killed = Transmission.Token("oncekilled");
            var dropped = new ConcurrentQueue<EventsDroppedArgs.EventsDroppedReason>();
            var output = new StringWriter();
            // The collector kills this token and writes a line per answer into a synchronized
            // writer, since it writes from its own threads.
            using (var collector = new StubCollector(StubCollector.FreePort(), "secret", killed) { Output = TextWriter.Synchronized(output) })
            using (var manager = Transmission.Manager(collector.Url, killed))
            {
                manager.GetTelemetryEvents().EventsDropped += (s, e) => dropped.Enqueue(e.DroppedReason);
                for (int i = 0; i < 2; i++)
                {
                    // Each record is sent and waited for before the next, so there are two
                    // separate requests.
                    manager.SendRecord(Transmission.NewRecord("Killed"));
                    manager.WaitUntilAllRecordsAreSent();
                }
            }
            // The second send went out again: the collector saw two requests.
            Assert.Equal(2, output.ToString().Split('\n').Count(l => l.StartsWith("403 killed")));
            // Each request's record is dropped with TenantTokenKilled, once per request.
            Assert.Equal(new[] { EventsDroppedArgs.EventsDroppedReason.TenantTokenKilled, EventsDroppedArgs.EventsDroppedReason.TenantTokenKilled }, dropped.ToArray());
        }

        [Fact]
        public async System.Threading.Tasks.Task TelemetryManagerUsedDirectlySendsRecordsOfTwoTokensAndRejectsOversizedOnes()
        {
            string first = Transmission.Token("firsttenant"), second = Transmission.Token("secondtenant");
            var order = new ConcurrentQueue<string>();
            var droppedReasons = new ConcurrentQueue<PackageDroppedArgs.Reason>();
            var rejected = new ConcurrentQueue<EventsRejectedArgs.EventsRejectedReason>();
            using (var collector = Transmission.Collector("secret"))
            {
                // One sender, so two requests would show as sending, sent, sending, sent.
                using (var manager = Transmission.Manager(collector.Url, first, b => { b.DataPackageSizeLimitBytes = 20000; b.ParallelSenderTasksNum = 1; }))
                {
                    TelemetryManagerEvents events = manager.GetTelemetryManagerEvents();
                    events.PackageSending += (s, e) => order.Enqueue("sending");
                    events.PackageSent += (s, e) => order.Enqueue("sent");
                    events.PackageDropped += (s, e) => droppedReasons.Enqueue(e.DroppingReason);
                    manager.GetTelemetryEvents().EventsRejected += (s, e) => rejected.Enqueue(e.RejectedReason);

                    var tagged = Transmission.NewRecord("Tagged");
                    tagged.AddPII("mail", "a@b.example", PIIKind.NotSet);
                    Tag.WithExtDouble("d", 2.5).ApplyTo(tagged);
                    Tag.WithTargetUser("bob").ApplyTo(tagged);
                    manager.SendRecord(tagged);
                    manager.SendRecords(new[] { Transmission.NewRecord("Plain") });
                    // Records sent with another token arrive under that token's key at the
                    // collector.
                    manager.SendRecordWithToken(Transmission.NewRecord("OtherToken"), second);
                    manager.SendRecordsWithToken(new[] { Transmission.NewRecord("OtherTokens") }, second);
                    // A single record over the package limit cannot be sent in any package, so it
                    // is dropped and rejected.
                    manager.SendRecord(Transmission.NewRecord("Oversized", "big", new string('x', 30000)));
                    // Waits for every send to end, so the events asserted next have all been
                    // raised.
                    await manager.WaitUntilAllRecordsAreSentAsync();

                    Assert.Equal(new[] { PackageDroppedArgs.Reason.SingleRecordTooBig }, droppedReasons.ToArray());
                    Assert.Equal(new[] { EventsRejectedArgs.EventsRejectedReason.SizeLimitExceeded }, rejected.ToArray());
                    Assert.Equal(new[] { "sending", "sending", "sent", "sent" }, order.ToArray());
                    // The using block disposes it a second time.
                    manager.Dispose();
                }

                var records = collector.Records.ToArray();
                // The collector groups records by the token they were sent with: two records for
                // each token.
                Assert.Equal(new[] { "plain", "tagged" }, records.Where(r => r.Key == first).Select(r => r.Value.EventType).OrderBy(n => n));
                Assert.Equal(new[] { "othertoken", "othertokens" }, records.Where(r => r.Key == second).Select(r => r.Value.EventType).OrderBy(n => n));
                Record received = records.Single(r => r.Value.EventType == "tagged").Value;
                // The PII, double extension and target user applied before sending all survive the
                // round trip.
                Assert.Equal("a@b.example", received.PIIExtensions["mail"].RawContent);
                Assert.Equal(2.5, received.ExtensionDouble["d"]);
                Assert.Equal("bob", received.TargetUsersComposite.Single().Username);
            }
        }

        // Faults in the rules the jobs rest on.

        [Fact]
        public void RetryPolicyDoublesTheBackoffUpToItsCapAndStopsOnNonRetryableStatuses()
        {
            // Base backoff 100 ms, at most three retries, backoff capped at 300 ms.
            var factory = new ExponentialRetryPolicy(TimeSpan.FromMilliseconds(100), 3, TimeSpan.FromMilliseconds(300));
            IRetryPolicy policy = factory.CreateRetryPolicyInstance();
            var waits = new List<double>();
            TimeSpan wait;
            // Each call counts a retry on this instance; the fourth call returns false.
            while (policy.ShouldRetry(out wait, HttpStatusCode.ServiceUnavailable))
            {
                waits.Add(wait.TotalMilliseconds);
            }
            Assert.Equal(3, waits.Count);
            // The first two waits have jitter: about 100 ms, then about 200 ms.
            Assert.InRange(waits[0], 80, 120);
            Assert.InRange(waits[1], 160, 240);
            // Doubling again would give about 400 ms, so the cap gives exactly 300.
            Assert.Equal(300, waits[2]);

            foreach (var status in new[] { HttpStatusCode.NotFound, HttpStatusCode.Moved, HttpStatusCode.NotImplemented, HttpStatusCode.HttpVersionNotSupported })
            {
                // A fresh instance each time, since the one above has used up its retries; these
                // statuses are refused at once.
                Assert.False(factory.CreateRetryPolicyInstance().ShouldRetry(out wait, status), status.ToString());
                // This check depends only on the status, so the used-up instance gives the same
                // answer.
                Assert.True(policy.ShouldNotRetryBecauseNonRetryableStatus(status), status.ToString());
            }
            // A timeout, a server error and no status at all are retried.
            foreach (var status in new HttpStatusCode?[] { HttpStatusCode.RequestTimeout, HttpStatusCode.InternalServerError, null })
            {
                Assert.True(factory.CreateRetryPolicyInstance().ShouldRetry(out wait, status), status.ToString());
            }
        }

        // The memory quota grants part of a call: the records that fit are sent, the rest dropped.
        [Fact]
        public void RecordsOverTheMemoryQuotaAreDroppedAndTheRestSent()
        {
            var dropped = new ConcurrentQueue<EventsDroppedArgs>();
            using (var collector = Transmission.Collector("secret"))
            {
                // A quota of two records against three records in one call.
                using (var manager = Transmission.Manager(collector.Url, Transmission.Token("quotatenant"), b => b.RecordsKeptInMemoryLimit = 2))
                {
                    manager.GetTelemetryEvents().EventsDropped += (s, e) => dropped.Enqueue(e);
                    // The quota grants part of the call: the first two records are sent and the
                    // third is dropped.
                    manager.SendRecords(new[] { "First", "Second", "Third" }.Select(n => Transmission.NewRecord(n)).ToList());
                    manager.WaitUntilAllRecordsAreSent();
                }
                Assert.Equal(new[] { "first", "second" }, collector.Records.Select(r => r.Value.EventType).OrderBy(n => n));
            }
            var drop = Assert.Single(dropped);
            Assert.Equal(EventsDroppedArgs.EventsDroppedReason.MemoryLimitReached, drop.DroppedReason);
            // One drop event for the one record over the quota.
            Assert.Equal(1, drop.EventsCount);
        }

        // One invalid record refuses the whole call: none of its records is queued.
        [Fact]
        public void AnInvalidRecordRefusesTheWholeCall()
        {
            using (var collector = Transmission.Collector("secret"))
            {
                using (var manager = Transmission.Manager(collector.Url, Transmission.Token("validtenant")))
                {
                    var invalid = Transmission.NewRecord("Invalid");
                    // An event type containing spaces fails validation.
                    invalid.EventType = "no spaces allowed";
                    // The valid record in the same call is not queued either.
                    Assert.Throws<ArgumentException>(() => manager.SendRecords(new[] { Transmission.NewRecord("Valid"), invalid }));
                    manager.SendRecord(Transmission.NewRecord("Later"));
                    manager.WaitUntilAllRecordsAreSent();
                }
                // Only the record from the later call arrives, so the manager still sends after
                // the refused call.
                Assert.Equal("later", collector.Records.Single().Value.EventType);
            }
        }
    }
}
