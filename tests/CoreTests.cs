using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.Applications.Telemetry;
using Microsoft.Applications.Telemetry.DataModels;
using Microsoft.Applications.Telemetry.DataTags;
using Microsoft.Applications.Telemetry.Diagnostics;
using Microsoft.Applications.Telemetry.Events;
using Microsoft.Applications.Telemetry.External;
using Microsoft.Applications.Telemetry.Metrics.Core;
using Microsoft.Applications.Telemetry.Settings;
using Xunit;
using Record = Microsoft.Applications.Telemetry.DataModels.Record;
using TelemetryAction = Microsoft.Applications.Telemetry.Models.ActionModel.Action;

namespace Tests
{
    /// <summary>Records what a logger hands on, with the token it came with.</summary>
    internal class CaptureSink : IRecordSink
    {
        public readonly List<Tuple<Record, string>> Sent = new List<Tuple<Record, string>>();

        public void SendRecord(Record r, string tenantToken = null)
        {
            // The lock keeps the list consistent if records arrive from more than one thread.
            lock (Sent) { Sent.Add(Tuple.Create(r, tenantToken)); }
        }

        public Record this[int i] => Sent[i].Item1;
    }

    internal static class CoreTestsHelpers
    {
        // "a-b": 'a' 97 and '-' 45 are odd, 'b' 98 doubles to 196 whose digit characters sum to 160.
        internal const string Token = "a-b-302";
        /// <summary>
        /// A token with no hyphen has an empty key and checksum 0, so "0" is valid.
        /// </summary>
        internal const string OtherToken = "0";

        internal static TelemetryManagerSettingsBuilder Builder(string tenantToken = null)
        {
            var auth = new AuthenticationSettings("id", "key");
            var url = new Uri("http://127.0.0.1:1/");
            var ids = new Dictionary<string, string> { { "RoleName", "role" } };
            // The overload without a token leaves TenantToken unset.
            return tenantToken == null ? new TelemetryManagerSettingsBuilder("src", auth, url, ids) : new TelemetryManagerSettingsBuilder("src", tenantToken, auth, url, ids);
        }

        internal static Record ValidRecord(string eventType = "order_placed") => new Record("custom", eventType);

        /// <summary>Every field of a record as "map:key=value" (s string, i long, d double, b bool, t time, p PII kind/content).</summary>
        internal static HashSet<string> Flat(Record r)
        {
            Func<string, IEnumerable<KeyValuePair<string, string>>, IEnumerable<string>> f = (m, kv) => kv.Select(p => m + ":" + p.Key + "=" + p.Value);
            return new HashSet<string>(f("s", r.Extension)
                .Concat(f("i", r.TypedExtensionInt64.Select(p => new KeyValuePair<string, string>(p.Key, p.Value.ToString()))))
                .Concat(f("d", r.TypedExtensionDouble.Select(p => new KeyValuePair<string, string>(p.Key, p.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)))))
                .Concat(f("b", r.TypedExtensionBoolean.Select(p => new KeyValuePair<string, string>(p.Key, p.Value.ToString()))))
                .Concat(f("t", r.TypedExtensionDateTime.Select(p => new KeyValuePair<string, string>(p.Key, p.Value.ToString()))))
                .Concat(f("p", (r.PIIExtensions ?? new Dictionary<string, PII>()).Select(p => new KeyValuePair<string, string>(p.Key, (int)p.Value.Kind + "/" + p.Value.ScrubType + "/" + p.Value.RawContent)))));
        }

        /// <summary>
        /// Each listed field must be present. Other fields may also exist.
        /// </summary>
        internal static void Has(Record r, params string[] fields)
        {
            var flat = Flat(r);
            // Asserting the missing fields are empty makes a failure list exactly which fields are
            // absent.
            Assert.Empty(fields.Where(x => !flat.Contains(x)));
        }

        internal static void Lacks(Record r, params string[] keyPrefixes)
        {
            // Substring(2) strips the one-letter map and colon, so a prefix matches its key in any
            // map. StartsWith also matches longer keys such as "Failure.IdX".
            Assert.Empty(Flat(r).Where(x => keyPrefixes.Any(k => x.Substring(2).StartsWith(k))));
        }
    }

    /// <summary>
    /// The shared collection keeps these tests from running at the same time as CoreTestsManagers,
    /// which uses the same static state.
    /// </summary>
    [Collection("LogManager")]
    public class CoreTestsLogger : IDisposable
    {
        private readonly CaptureSink _sink = new CaptureSink();

        /// <summary>
        /// The manager's context, action id and initialization are static, so each test begins and
        /// ends uninitialized.
        /// </summary>
        public CoreTestsLogger() { InternalLogManager.BackToUninitialized(); }

        public void Dispose() { InternalLogManager.BackToUninitialized(); }

        private InternalLogger Logger(string token = null) => new InternalLogger(_sink, null, "src", token);

        [Fact]
        public void LogEventNamesTheRecordAndCountsEventInfoPerToken()
        {
            var time = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            var logger = Logger(CoreTestsHelpers.Token);
            // "__Order.Placed__" becomes the name "Order_Placed" and the event type
            // "order_placed". Type "Shop_Event" becomes "custom.shop_event".
            logger.LogEvent(new EventProperties("__Order.Placed__") { Type = "Shop_Event", Timestamp = time });
            logger.LogEvent(new EventProperties());
            // A logger without a token starts its own sequence at 1 and has its own InitId.
            Logger().LogEvent(null);

            Record first = _sink[0], second = _sink[1], other = _sink[2];
            Assert.Equal(new[] { CoreTestsHelpers.Token, CoreTestsHelpers.Token, null }, _sink.Sent.Select(x => x.Item2));
            Assert.Equal("custom.shop_event/order_placed", first.Type + "/" + first.EventType);
            Assert.Equal(time.ToEpochMillis(), first.Timestamp);
            CoreTestsHelpers.Has(first, "s:EventInfo.Name=Order_Placed", "t:EventInfo.Time=" + time.ToEpochMillis(), "s:EventInfo.Source=src",
                "s:EventInfo.SdkVersion=" + LibraryInfo.LibraryName + "-" + LibraryInfo.LibraryVersion, "i:EventInfo.Sequence=1");
            // No name and no type: both come from the API.
            Assert.Equal("custom/custom", second.Type + "/" + second.EventType);
            CoreTestsHelpers.Has(second, "s:EventInfo.Name=Custom", "i:EventInfo.Sequence=2");
            CoreTestsHelpers.Has(other, "i:EventInfo.Sequence=1");
            // One InitId per token.
            Guid.Parse(first.Extension["EventInfo.InitId"]);
            Assert.Equal(first.Extension["EventInfo.InitId"], second.Extension["EventInfo.InitId"]);
            Assert.NotEqual(first.Extension["EventInfo.InitId"], other.Extension["EventInfo.InitId"]);
        }

        [Fact]
        public void LogEventMergesContextTypedAndPiiPropertiesWithoutChangingTheCallers()
        {
            var guid = Guid.NewGuid();
            var when = new DateTime(2021, 5, 6, 0, 0, 0, DateTimeKind.Utc);
            InternalLogManager.SetContext("ctx", "fromContext");
            // "shared" appears in both context and properties. The property's long wins, and no
            // string copy remains.
            InternalLogManager.SetContext("shared", "fromContext");
            // A context PII goes to the PII map, not to Extension.
            InternalLogManager.SetContext("ctxMail", "c@d", (PiiType)2);
            var properties = new EventProperties("Evt1").SetProperty("shared", 5L).SetProperty("s", "v").SetProperty("d", 1.5)
                .SetProperty("b", true).SetProperty("dt", when).SetProperty("g", guid).SetProperty("mail", "a@b", (PiiType)3);

            Logger().LogEvent(properties);

            Record r = _sink[0];
            CoreTestsHelpers.Has(r, "s:ctx=fromContext", "i:shared=5", "s:s=v", "d:d=1.5", "b:b=True", "t:dt=" + when.ToEpochMillis(),
                "p:mail=3/O365/a@b", "p:ctxMail=2/O365/c@d");
            // The GUID is stored as bytes, so it is compared byte by byte.
            Assert.Equal(guid.ToByteArray(), r.TypedExtensionGuid["g"].ToArray());
            Assert.False(r.Extension.ContainsKey("shared") || r.Extension.ContainsKey("mail") || r.Extension.ContainsKey("ctxMail"));
            // The caller's properties gained nothing from the context.
            Assert.Equal(new[] { "b", "d", "dt", "g", "mail", "s", "shared" }, properties.Properties.Keys.OrderBy(k => k, StringComparer.Ordinal));

            // Mixed properties keep the numbers of every width as numbers.
            Logger().LogEvent(new EventProperties("Mixed", new Dictionary<string, object> { { "f", 1.5f }, { "u8", (byte)7 }, { "i8", (sbyte)-3 } }));
            CoreTestsHelpers.Has(_sink[1], "d:f=1.5", "i:u8=7", "i:i8=-3");
        }

        [Fact]
        public void LogFailureAndLogSampledMetricWriteTheirFields()
        {
            var logger = Logger();
            logger.LogFailure("sig", "detail", "crash", null);
            logger.LogFailure("sig2", "detail2", "hang", "id2", new EventProperties("MyFailure"));
            logger.LogSampledMetric("cpu", 42.5, "percent", "inst", "machine", "m1", null);

            Record f4 = _sink[0], f5 = _sink[1], m = _sink[2];
            Assert.Equal("failure/failure", f4.Type + "/" + f4.EventType);
            CoreTestsHelpers.Has(f4, "s:Failure.Signature=sig", "s:Failure.Detail=detail", "s:Failure.Category=crash");
            // A null id writes no Failure.Id key at all.
            CoreTestsHelpers.Lacks(f4, "Failure.Id");
            Assert.Equal("failure/myfailure", f5.Type + "/" + f5.EventType);
            CoreTestsHelpers.Has(f5, "s:Failure.Signature=sig2", "s:Failure.Detail=detail2", "s:Failure.Category=hang", "s:Failure.Id=id2");
            Assert.Equal("sampledmetric", m.Type);
            CoreTestsHelpers.Has(m, "s:SampledMetric.Name=cpu", "d:SampledMetric.Value=42.5", "s:SampledMetric.Units=percent",
                "s:SampledMetric.InstanceName=inst", "s:SampledMetric.ObjectClass=machine", "s:SampledMetric.ObjectId=m1");
        }

        [Fact]
        public void LogAggregatedMetricWritesAggregatesAndBucketsByKey()
        {
            var logger = Logger();
            logger.LogAggregatedMetric(new AggregatedMetricData("latency", 300, 4)
            {
                Aggregates = new Dictionary<AggregateType, double> { { AggregateType.Sum, 50 }, { AggregateType.Maximum, 20 } },
                Buckets = new Dictionary<long, long> { { 10, 3 }, { 100, 1 } },
                Units = "ms", InstanceName = "inst", ObjectClass = "svc", ObjectId = "s1"
            }, null);
            // Empty aggregates, no buckets and no units must leave those keys out.
            logger.LogAggregatedMetric(new AggregatedMetricData("latency", 1, 1) { Aggregates = new Dictionary<AggregateType, double>() }, null);

            Assert.Equal("aggregatedmetric", _sink[0].Type);
            CoreTestsHelpers.Has(_sink[0], "s:AggregatedMetric.Name=latency", "i:AggregatedMetric.Duration=300", "i:AggregatedMetric.Count=4",
                "d:AggregatedMetric.Aggregates.Sum=50", "d:AggregatedMetric.Aggregates.Maximum=20", "i:AggregatedMetric.Buckets.10=3",
                "i:AggregatedMetric.Buckets.100=1", "s:AggregatedMetric.Units=ms", "s:AggregatedMetric.InstanceName=inst",
                "s:AggregatedMetric.ObjectClass=svc", "s:AggregatedMetric.ObjectId=s1");
            CoreTestsHelpers.Lacks(_sink[1], "AggregatedMetric.Buckets", "AggregatedMetric.Aggregates", "AggregatedMetric.Units");
        }

        [Fact]
        public void LogOperationWritesOptionalFieldsOnlyWhenSet()
        {
            var logger = Logger();
            logger.LogOperation(new OperationData("GetItems", 124, ResultType.Success)
            {
                ObjectClass = "db", ObjectId = "db1", ResultSignature = "200", ResultDetail = "ok",
                RetryAttempt = 2, InputSize = 10, OutputSize = 20, Uri = "http://x/"
            }, null);
            // Unset optional fields are left out, but a zero Duration is still written.
            logger.LogOperation(new OperationData("Bare", 0, ResultType.Unknown), null);

            Assert.Equal("operation", _sink[0].Type);
            CoreTestsHelpers.Has(_sink[0], "s:Operation.Name=GetItems", "i:Operation.Duration=124", "s:Operation.ObjectClass=db",
                "s:Operation.ObjectId=db1", "s:Operation.Result=Success", "s:Operation.ApiType=0", "s:Operation.ResultSignature=200",
                "s:Operation.ResultDetail=ok", "i:Operation.RetryAttempt=2", "i:Operation.InputSize=10", "i:Operation.OutputSize=20",
                "s:Operation.Uri=http://x/");
            CoreTestsHelpers.Has(_sink[1], "i:Operation.Duration=0", "s:Operation.Result=Unknown");
            CoreTestsHelpers.Lacks(_sink[1], "Operation.RetryAttempt", "Operation.InputSize", "Operation.OutputSize", "Operation.Uri", "Operation.ObjectId");
        }

        [Fact]
        public void LogActionCarriesTheThreadsActionIdFromBeginToEnd()
        {
            var action = TelemetryAction.Begin("Checkout", "Cart", logger: Logger());
            // Stops the action's finalizer from running later, while another test owns the log
            // manager.
            GC.SuppressFinalize(action);
            // Read between Begin and End, because End resets it to Guid.Empty.
            Guid id = InternalLogManager.ActionId;
            TelemetryAction.End(action);

            Assert.NotEqual(Guid.Empty, id);
            Assert.Equal(Guid.Empty, InternalLogManager.ActionId);
            Assert.Equal(new[] { "Start", "End" }, _sink.Sent.Select(s => s.Item1.Extension["Action.Type"]));
            Assert.All(_sink.Sent, s => CoreTestsHelpers.Has(s.Item1, "s:Action.Id=" + id, "s:Action.Class=Cart", "s:Action.Name=Checkout"));
            Assert.Equal("action", _sink[0].Type);
        }

        [Fact]
        public void ARefusedActionNameLeavesNothingForTheFinalizerToFail()
        {
            Assert.Throws<ArgumentException>(() => TelemetryAction.Begin("", logger: Logger()));
            // The refused constructor set no field; an exception from the finalizer would end the
            // process (the test's own AppDomain hides that), so it is called here directly.
            var refused = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(TelemetryAction));
            // Keeps the GC from running the same finalizer again on this half-built object.
            GC.SuppressFinalize(refused);
            // Any exception from the finalizer arrives wrapped in TargetInvocationException and
            // fails the test here, not the process.
            typeof(TelemetryAction).GetMethod("Finalize", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(refused, null);
            Assert.Empty(_sink.Sent);
        }

        [Fact]
        public void AfterInitializeRecordsCarryCloudServiceInfoAndOpenOperationIds()
        {
            var logger = Logger();
            // Logged before Initialize, so it carries no cloud service information.
            logger.LogEvent(null);
            InternalLogManager.Initialize(CoreTestsHelpers.Builder().Build());
            InternalLogManager.SemanticContext.SetCloudServiceInformation(new CloudServiceData("svc")
            {
                DeploymentId = "dep", RoleInstanceName = "inst", RoleVersion = "1.0", RoleLocation = "west", DeploymentEnvironment = "prod"
            });
            logger.LogEvent(null);
            var correlation = InternalLogManager.SemanticContext.CorrelationInfoContext;
            // Two nested operations make ParentId differ from OperationId.
            correlation.StartOperation();
            correlation.StartOperation();
            try
            {
                logger.LogEvent(null);
            }
            finally
            {
                // Both operations are ended even on failure, so none stays open for later tests.
                correlation.EndOperation();
                correlation.EndOperation();
            }

            CoreTestsHelpers.Lacks(_sink[0], "CloudServiceInfo", "CorrelationInfo");
            // RoleName comes from the settings' identifiers.
            CoreTestsHelpers.Has(_sink[1], "s:CloudServiceInfo.ServiceName=svc", "s:CloudServiceInfo.RoleName=role", "s:CloudServiceInfo.RoleInstanceName=inst",
                "s:CloudServiceInfo.DeploymentId=dep", "s:CloudServiceInfo.DeploymentEnvironment=prod", "s:CloudServiceInfo.RoleVersion=1.0",
                "s:CloudServiceInfo.RoleLocation=west");
            CoreTestsHelpers.Lacks(_sink[1], "CorrelationInfo");
            var ids = _sink[2].Extension;
            Assert.NotEqual(ids["CorrelationInfo.OperationId"], ids["CorrelationInfo.ParentId"]);
            foreach (var key in new[] { "TransactionId", "OperationId", "ParentId" }) Guid.Parse(ids["CorrelationInfo." + key]);
        }

        [Fact]
        public void DisabledLoggerSendsNothing()
        {
            var logger = Logger();
            // Disabling must cover every log path, actions included.
            logger.LoggingEnabled = false;
            logger.LogEvent(new EventProperties("Evt1"));
            logger.LogFailure("s", "d", "c", "i");
            logger.LogSampledMetric("n", 1, "u", "i", "c", "o", null);
            logger.LogAggregatedMetric(new AggregatedMetricData("n", 1, 1) { Aggregates = new Dictionary<AggregateType, double>() }, null);
            logger.LogOperation(new OperationData("op", 1, ResultType.Success), null);
            var action = TelemetryAction.Begin("Act1", logger: logger);
            GC.SuppressFinalize(action);
            TelemetryAction.End(action);

            Assert.Empty(_sink.Sent);
        }
    }

    public class CoreTestsSendPath
    {
        [Fact]
        public void TenantTokenMustEndWithTheChecksumOfItsKey()
        {
            Assert.Equal(CoreTestsHelpers.Token, Preconditions.IsValidToken(CoreTestsHelpers.Token, "bad {0}", "x"));
            Assert.Equal("a-b-c-2-636", Preconditions.IsValidToken("a-b-c-2-636", "bad"));  // ...+99+45+('2' 50 -> "100" -> 145)
            Assert.Equal("0", Preconditions.IsValidToken("0", "bad"));                     // no hyphen: empty key, checksum 0
            var e = Assert.Throws<ArgumentException>(() => Preconditions.IsValidToken("a-b-303", "bad {0}", "a-b-303"));
            Assert.Equal("bad a-b-303", e.Message);
            // The checksum depends on the characters' case, so the same trailing number no longer
            // fits.
            Assert.Throws<ArgumentException>(() => Preconditions.IsValidToken("A-b-302", "bad"));
        }

        [Fact]
        public void SettingsBuilderRejectsValuesOutsideTheirRules()
        {
            var auth = new AuthenticationSettings("id", "key");
            Assert.Throws<ArgumentNullException>(() => new TelemetryManagerSettingsBuilder(null, auth));
            Assert.Throws<ArgumentException>(() => new TelemetryManagerSettingsBuilder("src", "", auth));
            // Each case starts from a fresh valid builder and breaks one rule. Its index appears
            // in the failure message.
            var cases = new Action<TelemetryManagerSettingsBuilder>[]
            {
                b => { b.BaseBackoffForSendingRetries = TimeSpan.FromSeconds(5); b.MaxBackoffForSendingRetries = TimeSpan.FromSeconds(4); },
                b => b.MaxBackoffForSendingRetries = TimeSpan.FromSeconds(2),   // below the default base
                b => { b.DataPackageSizeLimitBytes = 2000; b.CollectorRequestSizeLimitBytes = 1000; },
                b => b.BatchingWaitingThresholdJitter = 0.95,
                b => b.ParallelSenderTasksNum = 21,
                b => b.Source = "bad-source!",
                b => b.TenantToken = "a-b-303",
                b => b.Identifiers = new Dictionary<string, string> { { "k", "" } },
                b => b.Identifiers = new Dictionary<string, string>(),
                b => b.DefaultPerformanceCounterCadence = TimeSpan.FromSeconds(29),
            };
            for (int i = 0; i < cases.Length; i++)
            {
                var builder = CoreTestsHelpers.Builder();
                cases[i](builder);
                // Record.Exception returns null when nothing is thrown, and "is" is false for
                // null. ArgumentNullException also counts, since it derives from
                // ArgumentException.
                Assert.True(Xunit.Record.Exception(() => builder.Build()) is ArgumentException, "case " + i);
            }

            var ok = CoreTestsHelpers.Builder(CoreTestsHelpers.Token);
            ok.BaseBackoffForSendingRetries = TimeSpan.FromSeconds(50);
            // 0.9 is accepted where 0.95 is refused.
            ok.BatchingWaitingThresholdJitter = 0.9;
            var settings = ok.Build();
            Assert.Equal(CoreTestsHelpers.Token, settings.TenantToken);
            Assert.Equal(SdkModeType.Normal, settings.TelemetrySdkModeType);
        }

        [Fact]
        public void ReservedIdentifiersCannotBeOverriddenByTheUser()
        {
            var reserved = new Dictionary<string, string> { { "A", "1" } };
            // The merge returns a new map and leaves the reserved one at one entry. A user key
            // equal to a reserved one throws.
            var merged = TelemetryManagerSettingsBuilder.MergeWithReservedIdentifiers(reserved, new Dictionary<string, string> { { "B", "2" } });
            Assert.Equal(new[] { "A=1", "B=2" }, merged.Select(p => p.Key + "=" + p.Value).OrderBy(s => s).ToArray());
            Assert.Single(reserved);
            Assert.Throws<ArgumentException>(() => TelemetryManagerSettingsBuilder.MergeWithReservedIdentifiers(reserved, new Dictionary<string, string> { { "A", "3" } }));
        }

        [Theory]
        [InlineData(400, false)]
        [InlineData(301, false)]
        [InlineData(501, false)]
        [InlineData(505, false)]
        [InlineData(408, true)]
        [InlineData(500, true)]
        [InlineData(204, true)]
        [InlineData(306, true)]  // Unused counts as no status
        [InlineData(null, true)]
        public void RetryPolicyStopsOnNonRetryableStatus(int? status, bool retries)
        {
            var policy = new ExponentialRetryPolicy(TimeSpan.FromMilliseconds(100), 3, TimeSpan.FromSeconds(1));
            // 306 is cast to HttpStatusCode.Unused, which the policy treats like no status.
            HttpStatusCode? code = status.HasValue ? (HttpStatusCode)status.Value : (HttpStatusCode?)null;
            Assert.Equal(retries, policy.ShouldRetry(out TimeSpan wait, code));
            Assert.Equal(!retries, policy.ShouldNotRetryBecauseNonRetryableStatus(code));
            // The wait is positive only when a retry is allowed.
            Assert.Equal(retries, wait > TimeSpan.Zero);
        }

        [Fact]
        public void RetryPolicyDoublesItsBackoffUpToTheCapAndTheRetryLimit()
        {
            // Base 100 ms, three retries, cap 250 ms. The waits are 100 and 200 ms, each within
            // ±20 percent, then 400 ms cut to exactly 250 ms. The fourth call returns false.
            var policy = new ExponentialRetryPolicy(TimeSpan.FromMilliseconds(100), 3, TimeSpan.FromMilliseconds(250));
            // A success status is refused as a reason to retry.
            Assert.Throws<ArgumentException>(() => policy.ShouldRetry(out TimeSpan _, HttpStatusCode.OK));
            var waits = new List<double>();
            while (policy.ShouldRetry(out TimeSpan wait, HttpStatusCode.ServiceUnavailable))
            {
                waits.Add(wait.TotalMilliseconds);
            }

            Assert.Equal(3, waits.Count);
            Assert.InRange(waits[0], 80, 120);
            Assert.InRange(waits[1], 160, 240);
            Assert.Equal(250, waits[2]);
            // A new instance starts with a fresh retry count.
            Assert.True(((IRetryPolicy)policy.CreateRetryPolicyInstance()).ShouldRetry(out TimeSpan _, null));
            // A base backoff above the cap is refused.
            Assert.Throws<ArgumentException>(() => new ExponentialRetryPolicy(TimeSpan.FromSeconds(2), 1, TimeSpan.FromSeconds(1)));
        }

        // Tests.csproj has no System.Net.Http reference, so the response is built and passed by reflection.
        private static readonly System.Reflection.MethodInfo SetKill = typeof(KillSwitchManager).GetMethod("SetKillSwitchTenants");

        private static IEnumerable<string> SetKillSwitch(KillSwitchManager manager, string duration, params string[] tokens)
        {
            object response = null;
            // With no tokens and no duration, a null response is passed.
            if (tokens.Length > 0 || duration != null)
            {
                response = Activator.CreateInstance(SetKill.GetParameters()[0].ParameterType);
                object headers = response.GetType().GetProperty("Headers").GetValue(response);
                var add = headers.GetType().GetMethod("Add", new[] { typeof(string), typeof(IEnumerable<string>) });
                if (tokens.Length > 0) add.Invoke(headers, new object[] { KillSwitchManager.KillTokensHeader, tokens });
                if (duration != null) add.Invoke(headers, new object[] { KillSwitchManager.KillDurationSecondsHeader, new[] { duration } });
            }
            // Returns the tokens killed for this request only, and null otherwise.
            return (IEnumerable<string>)SetKill.Invoke(manager, new[] { response });
        }

        [Fact]
        public void KillSwitchKillsListedTokensForNumericSecondsOnly()
        {
            var manager = new KillSwitchManager();
            Assert.Null(SetKillSwitch(manager, "3600", "t1", "t2"));
            Assert.Null(SetKillSwitch(manager, "0", "t3"));
            Assert.Equal(new[] { "t4" }, SetKillSwitch(manager, KillSwitchManager.KillSwitchThisRequest, "t4"));
            Assert.Null(SetKillSwitch(manager, "soon", "t5"));
            Assert.Null(SetKillSwitch(manager, null, "t6"));
            Assert.Null(SetKillSwitch(manager, "60"));
            Assert.Null(SetKillSwitch(manager, null));

            // A duration of "0" ends at once. A non-numeric duration or a missing duration kills
            // nothing.
            Assert.Equal(new[] { true, true, false }, new[] { "t1", "t2", "t3" }.Select(manager.IsTenantKilled));  // t3 expired at once
            // Only t1 and t2 stay stored. The per-request token t4 is never kept.
            Assert.Equal(new[] { "t1", "t2" }, manager._tenantKillSwitchDictionary.Keys.OrderBy(k => k));
            // Token lookup is case-sensitive.
            Assert.False(manager.IsTenantKilled("T1"));
        }

        /// <summary>
        /// SizeBytes is set directly so the batcher uses the given size.
        /// </summary>
        private static RecordWithMetadata Sized(long size, string token = "t1") =>
            new RecordWithMetadata(CoreTestsHelpers.ValidRecord(), token) { SizeBytes = size };

        private static RecordBatcher Batcher(List<List<List<RecordWithMetadata>>> flushed, Func<bool> enoughWork, int maxRecords = 100, TimeSpan? wait = null)
        {
            var builder = CoreTestsHelpers.Builder();
            builder.MaxRecordsInBatchNum = maxRecords;
            // A one-hour wait keeps time-based flushing out of the size tests.
            builder.DefaultBatchingWaitingThreshold = wait ?? TimeSpan.FromHours(1);
            var counters = new RecordBatcherTaskCounters(new PerformanceCountersRegistrationTools("CoreTests", false));
            return new RecordBatcher(builder.Build(), counters, 100, flushed.Add, enoughWork);
        }

        [Fact]
        public void BatcherFlushesBeforeOverflowingAndAtTheExactSizeLimit()
        {
            var flushed = new List<List<List<RecordWithMetadata>>>();
            var batcher = Batcher(flushed, () => true);
            batcher.AddRecord(Sized(40));
            batcher.AddRecord(Sized(40));
            Assert.Empty(flushed);
            batcher.AddRecord(Sized(30));   // 110 would overflow: the 80 go first
            Assert.Equal(new long[] { 40, 40 }, flushed.Single().SelectMany(l => l).Select(r => r.SizeBytes.Value).ToArray());
            batcher.AddRecord(Sized(70));   // exactly 100: flushed at once, even with consumers busy
            Assert.Equal(2, flushed.Count);
            Assert.Equal(new long[] { 30, 70 }, flushed[1].SelectMany(l => l).Select(r => r.SizeBytes.Value).ToArray());

            // A record larger than the limit and a zero-size record are both refused.
            Assert.Throws<ArgumentException>(() => batcher.AddRecord(Sized(101)));
            Assert.Throws<ArgumentException>(() => batcher.AddRecord(Sized(0)));
            // Nothing is pending, so a forced flush adds no batch.
            batcher.ForceFlush();
            Assert.Equal(2, flushed.Count);
        }

        [Fact]
        public void BatcherFlushesOnCountOrWaitOnlyWhenConsumersNeedWorkAndGroupsByToken()
        {
            var flushed = new List<List<List<RecordWithMetadata>>>();
            bool enoughWork = true;
            // Three records with busy consumers stay queued. The fourth, once consumers need work,
            // flushes all four as one batch split by token.
            var batcher = Batcher(flushed, () => enoughWork, maxRecords: 3);
            batcher.AddRecord(Sized(1, "t1"));
            batcher.AddRecord(Sized(1, "t2"));
            batcher.AddRecord(Sized(1, "t1"));
            Assert.Empty(flushed);
            enoughWork = false;
            batcher.AddRecord(Sized(1, "t2"));
            var batch = flushed.Single();
            Assert.Equal(new[] { "t1:2", "t2:2" }, batch.Select(l => l[0].TenantToken + ":" + l.Count).OrderBy(s => s).ToArray());
            Assert.All(batch, l => Assert.All(l, r => Assert.Equal(l[0].TenantToken, r.TenantToken)));

            flushed.Clear();
            enoughWork = true;
            // A zero wait makes records old enough at once, yet flushing still waits until
            // consumers need work.
            var timed = Batcher(flushed, () => enoughWork, wait: TimeSpan.Zero);
            timed.AddRecord(Sized(1));
            timed.FlushIfRecordsWaitLongEnough();
            Assert.Empty(flushed);
            enoughWork = false;
            timed.FlushIfRecordsWaitLongEnough();
            Assert.Single(flushed);
        }
    }

    public class CoreTestsMetrics
    {
        public enum Net
        {
            /// <summary>
            /// Boundaries 10 and 100 give three buckets: 5 falls in the first and 50 in the second.
            /// </summary>
            [MetricOptions(MetricOptions.MetricType.Default, new long[] { 10, 100 })]
            Latency,
            Timeout
        }

        private class Collect : IAggregatedMetricEmitter
        {
            public readonly List<Dictionary<string, AggregatedStatistics>> Calls = new List<Dictionary<string, AggregatedStatistics>>();
            public bool Throw;

            public void Emit(Dictionary<string, AggregatedStatistics> data)
            {
                Calls.Add(data);
                // The call is recorded before the throw, so the test can see the failing listener
                // was called once and the next listener still ran.
                if (Throw) throw new InvalidOperationException("listener failed");
            }
        }

        private static DataStatistics Stats(params double[] values)
        {
            var s = new DataStatistics();
            foreach (var v in values) s.AddValue(v);
            return s;
        }

        [Fact]
        public void DataStatisticsTrackAndMergeFromTotals()
        {
            var a = Stats(10);
            var b = Stats(1, 2, 3);
            // With no samples StdDev is null, and with one sample it is 0. For 1, 2, 3 it is the
            // sample deviation: the squared gaps 1+0+1 = 2, divided by n-1 = 2, give 1.
            Assert.Null(new DataStatistics().StdDev);
            Assert.Equal(0.0, a.StdDev);
            Assert.Equal(1.0, b.StdDev.Value, 9);
            // Five equal values must give exactly zero, not a tiny nonzero deviation left by
            // rounding.
            Assert.Equal(0.0, Stats(0.7, 0.7, 0.7, 0.7, 0.7).StdDev);

            // Built from totals only: min 1, max 10, sum 16, four samples, average 4. The
            // deviation must equal the one computed from the four raw values.
            var m = DataStatistics.Merge(a, b);
            Assert.Equal(1, m.Min);
            Assert.Equal(10, m.Max);
            Assert.Equal(16, m.Sum);
            Assert.Equal(4, m.SamplesNum);
            Assert.Equal(4, m.Avg);
            Assert.Equal(Stats(10, 1, 2, 3).StdDev.Value, m.StdDev.Value, 9);

            var copy = DataStatistics.Merge(new DataStatistics(), b);
            Assert.NotSame(b, copy);
            Assert.Equal(b.ToString(), copy.ToString());
            Assert.True(DataStatistics.Merge(new DataStatistics(), new DataStatistics()).IsEmpty());
        }

        [Fact]
        public void HistogramCountsEachValueInItsClosedUpperBucketAndMergesEqualLayouts()
        {
            // Boundaries are sorted, giving buckets (-inf,5], (5,10], (10,20] and (20,+inf); each
            // bucket includes its upper bound. MinValue and 5 give 2; 6, 10 and three 7s give 5;
            // 12 and 20 give 2; 21 and MaxValue give 2.
            var h = new FixedBoundaryHistogram(new long[] { 20, 5, 10 });
            foreach (var v in new long[] { long.MinValue, 5, 6, 10, 12, 20, 21, long.MaxValue }) h.AddValue(v);
            h.AddValue(7, 3);
            Assert.Equal(new long[] { 2, 5, 2, 2 }, h.GetCountsInEachBucket());
            Assert.Equal(new[] { long.MinValue, 5, 10, 20 }, h.GetBuckets().Select(b => b.StartExclusive).ToArray());

            // Eight boundaries give nine buckets, one for each value 1 to 9.
            var many = new FixedBoundaryHistogram(new long[] { 1, 2, 3, 4, 5, 6, 7, 8 });
            for (long v = 1; v <= 9; v++) many.AddValue(v);
            Assert.Equal(Enumerable.Repeat(1L, 9).ToArray(), many.GetCountsInEachBucket());

            // Value 5 lands in the first bucket because the bound is inclusive. 6 and 1000 land in
            // the second.
            var single = new FixedBoundaryHistogram(new long[] { 5 });
            single.AddValue(6);
            single.AddValue(1000);
            single.AddValue(5);
            Assert.Equal(new long[] { 1, 2 }, single.GetCountsInEachBucket());

            // Merging sums equal layouts into a new histogram and refuses different ones.
            var other = new FixedBoundaryHistogram(new long[] { 10, 20, 5 });
            other.AddValue(1);
            Assert.Equal(new long[] { 3, 5, 2, 2 }, FixedBoundaryHistogram.Merge(h, other).GetCountsInEachBucket());
            // Merge returns a new histogram and leaves its inputs unchanged.
            Assert.Equal(new long[] { 2, 5, 2, 2 }, h.GetCountsInEachBucket());
            Assert.Throws<ArgumentException>(() => FixedBoundaryHistogram.Merge(h, single));
        }

        private static AggregatedStatistics Agg(params double[] values)
        {
            // The single boundary 10 gives two buckets.
            var s = AggregatedStatistics.FromOptions(new MetricOptions(histogramBoundaries: new long[] { 10 }));
            foreach (var v in values) s.AddValue(v);
            return s;
        }

        [Fact]
        public void MergerEmitsTheMergeOfEveryNthCallToAllListenersDespiteFailures()
        {
            var failing = new Collect { Throw = true };
            var listener = new Collect();
            // Merges every third call. On the third call, "a" holds 1, 2 and 20: three samples,
            // sum 23, and buckets [2,1] around boundary 10. "b", seen only in the first call, is
            // still emitted.
            var merger = new AggregatedMetricMerger(3, new List<IAggregatedMetricEmitter> { failing, listener });
            merger.Emit(new Dictionary<string, AggregatedStatistics> { { "a", Agg(1) }, { "b", Agg(100) } });
            merger.Emit(new Dictionary<string, AggregatedStatistics> { { "a", Agg(2) } });
            Assert.Empty(listener.Calls);
            merger.Emit(new Dictionary<string, AggregatedStatistics> { { "a", Agg(20) } });

            var emitted = listener.Calls.Single();
            Assert.Single(failing.Calls);
            Assert.Equal(3, emitted["a"].DataStatistics.SamplesNum);
            Assert.Equal(23, emitted["a"].DataStatistics.Sum);
            Assert.Equal(new long[] { 2, 1 }, emitted["a"].Histogram.GetCountsInEachBucket());
            Assert.Equal(100, emitted["b"].DataStatistics.Sum);

            // The count starts again after an emission.
            merger.Emit(new Dictionary<string, AggregatedStatistics> { { "a", Agg(5) } });
            Assert.Single(listener.Calls);
        }

        [Fact]
        public void AggregatorBuiltForARegisteredEnumEmitsNamedStatisticsWithTheirOptions()
        {
            var builder = new MetricsAggregatorBuilder(TimeSpan.FromHours(1), MetricOptions.Default());
            var direct = new Collect();
            var merged = new Collect();
            // The second argument sets how many emissions pass per call: 1 means every emission, 2
            // means every second one.
            builder.AddAggregatedMetricEmitter((names, db) => direct, 1);
            builder.AddAggregatedMetricEmitter((names, db) => merged, 2);
            builder.RegisterEnumBasedMetrics<Net>("Net");
            // Building for an enum that was not registered throws.
            Assert.Throws<ArgumentException>(() => builder.Build<ResultType>());

            var aggregator = builder.Build<Net>();
            // Registering after Build throws.
            Assert.Throws<ArgumentException>(() => builder.RegisterEnumBasedMetrics<ApiType>("Api"));
            aggregator.PushMetric(Net.Latency, 5);
            aggregator.PushMetric(Net.Latency, 50);
            // A push without a value counts 1.
            aggregator.PushMetric(Net.Timeout);
            // Start then Stop yields exactly one emission to the every-time emitter.
            builder.Start();
            builder.Stop();

            var data = direct.Calls.Single();
            // Names are the registered prefix, an underscore, and the enum member.
            Assert.Equal(new[] { "Net_Latency", "Net_Timeout" }, data.Keys.OrderBy(k => k).ToArray());
            Assert.Equal(55, data["Net_Latency"].DataStatistics.Sum);
            Assert.Equal(new long[] { 1, 1, 0 }, data["Net_Latency"].Histogram.GetCountsInEachBucket());
            Assert.Equal(1, data["Net_Timeout"].DataStatistics.Sum);
            // Timeout has no MetricOptions, so it gets the default histogram.
            Assert.True(data["Net_Timeout"].IsDefaultHistogram());
            Assert.Empty(merged.Calls);   // merged every second emission
        }
    }

    /// <summary>The managers touch process-wide state (buffer pools, KPI metrics, Console), so they share the LogManager collection.</summary>
    [Collection("LogManager")]
    public class CoreTestsManagers
    {
        [Fact]
        public void TelemetryManagerRejectsAWholeBatchWithAnInvalidRecordAndDropsPastTheMemoryLimit()
        {
            var builder = CoreTestsHelpers.Builder(CoreTestsHelpers.Token);   // SendTask skips batches without a token
            // With no retries, each send ends after one attempt.
            builder.MaxRetries = 0;
            builder.ParallelSenderTasksNum = 1;
            // One record fits in memory at a time.
            builder.RecordsKeptInMemoryLimit = 1;
            // Bounds how long WaitUntilAllRecordsAreSent may block.
            builder.WaitUntilNoRecordsTimeout = TimeSpan.FromSeconds(20);
            using (var manager = new TelemetryManagerImpl(builder.Build()))
            {
                var sending = new List<Record>();
                var dropped = new List<PackageDroppedArgs>();
                manager.GetTelemetryManagerEvents().PackageSending += (s, e) => { lock (sending) sending.AddRange(e.Records); };
                manager.GetTelemetryManagerEvents().PackageDropped += (s, e) => { lock (dropped) dropped.Add(e); };

                var badName = CoreTestsHelpers.ValidRecord();
                badName.EventType = "a!";
                var old = CoreTestsHelpers.ValidRecord();
                old.Timestamp = new DateTime(1999, 12, 31, 0, 0, 0, DateTimeKind.Utc).ToEpochMillis();
                var noId = CoreTestsHelpers.ValidRecord();
                noId.Id = " ";
                var noType = CoreTestsHelpers.ValidRecord();
                noType.Type = "";
                // Each bad record is sent alongside a valid one. The whole call throws, with a
                // message naming the rule.
                var reasons = new Dictionary<Record, string> { { badName, "regular expression" }, { old, "older than" }, { noId, "Guid was empty" }, { noType, "Type was null" } };
                foreach (var bad in reasons)
                {
                    var e = Assert.Throws<ArgumentException>(() => manager.SendRecords(new[] { CoreTestsHelpers.ValidRecord(), bad.Key }));
                    Assert.Contains(bad.Value, e.Message);
                }
                Assert.Throws<ArgumentException>(() => manager.SendRecordWithToken(CoreTestsHelpers.ValidRecord(), "a-b-303"));
                manager.WaitUntilAllRecordsAreSent();
                // Rejected batches reach neither the sending nor the dropped events.
                Assert.Empty(sending);
                Assert.Empty(dropped);

                // One memory token: the first record is taken, the other two are dropped.
                var records = new[] { CoreTestsHelpers.ValidRecord(), CoreTestsHelpers.ValidRecord(), CoreTestsHelpers.ValidRecord() };
                manager.SendRecords(records);
                var drop = dropped.Single();
                Assert.Equal(PackageDroppedArgs.Reason.MemoryLimitAchieved, drop.DroppingReason);
                // The dropped records are the second and third, in order.
                Assert.Equal(records.Skip(1), drop.Records);
                manager.WaitUntilAllRecordsAreSent();
                // Distinct allows the same record to appear in more than one sending event.
                Assert.Equal(records[0], sending.Distinct().Single());
            }
        }

        [Fact]
        public void DbaSendRecordsWritesEachRecordsFieldsAndTokenAsOneJsonLine()
        {
            var builder = CoreTestsHelpers.Builder(CoreTestsHelpers.Token);
            // In this mode records are written to the console as JSON lines.
            builder.TelemetrySdkModeType = SdkModeType.DataBusAgent;
            var first = CoreTestsHelpers.ValidRecord("first_event");
            first.Extension["name"] = "value";
            first.TypedExtensionInt64["count"] = 7;
            first.TypedExtensionBoolean["flag"] = true;
            first.AddPII("mail", "a@b", (PIIKind)1);
            var second = CoreTestsHelpers.ValidRecord("second_event");
            second.TypedExtensionDouble["ratio"] = 0.5;
            var invalid = CoreTestsHelpers.ValidRecord();
            invalid.EventType = "x";

            var stdout = new StringWriter();
            var stderr = new StringWriter();
            TextWriter oldOut = Console.Out, oldErr = Console.Error;
            // Console is process-wide, so it is swapped and restored in finally.
            Console.SetOut(stdout);
            Console.SetError(stderr);
            try
            {
                using (var manager = new DBATelemetryManager(builder.Build()))
                {
                    manager.SendRecords(new[] { first, second });
                    manager.SendRecordWithToken(CoreTestsHelpers.ValidRecord("third_event"), CoreTestsHelpers.OtherToken);
                    // The whole batch is refused, so "never_event" writes no line.
                    Assert.Throws<ArgumentException>(() => manager.SendRecords(new[] { CoreTestsHelpers.ValidRecord("never_event"), invalid }));
                }
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetError(oldErr);
            }

            // Splitting on '\n' and trimming '\r' handles both line endings.
            var lines = stdout.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).ToArray();
            Assert.Equal(3, lines.Length);
            Assert.Contains("\"eventName\":\"first_event\"", lines[0]);
            Assert.Contains("\"id\":\"" + first.Id + "\"", lines[0]);
            Assert.Contains("\"name\":\"value\"", lines[0]);
            Assert.Contains("\"count\":7", lines[0]);
            Assert.Contains("\"flag\":true", lines[0]);
            Assert.Contains("\"TenantToken\":\"" + CoreTestsHelpers.Token + "\"", lines[0]);
            // The PII value itself must not be written.
            Assert.DoesNotContain("a@b", lines[0]);
            Assert.Contains("\"eventName\":\"second_event\"", lines[1]);
            Assert.Contains("\"ratio\":0.5", lines[1]);
            Assert.Contains("\"TenantToken\":\"" + CoreTestsHelpers.Token + "\"", lines[1]);
            Assert.Contains("\"eventName\":\"third_event\"", lines[2]);
            Assert.Contains("\"TenantToken\":\"" + CoreTestsHelpers.OtherToken + "\"", lines[2]);
            // The PII field is reported once on stderr.
            Assert.Single(stderr.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries), l => l.Contains("PII"));
        }
    }
}
