/*
 * Collects and validates the options for a telemetry manager: collector address, credentials,
 * source name, identifiers, retry backoff, batching, memory limits, performance counters and
 * cadences. The constructor takes four mandatory values and an optional value for everything else.
 * It assigns each one through its property setter so that the setter's Preconditions check runs,
 * while an omitted option keeps its field initializer, which is never run through that check. Two
 * cross-field checks run in the constructor once both values of each pair are known. After
 * construction only MaxRetries, DequeueCount and the internal performance-counter switch can
 * change, and static members supply the production collector pool and a randomly chosen default
 * address.
 */
using Microsoft.Applications.Telemetry.Diagnostics;
using Microsoft.Applications.Telemetry.External;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Applications.Telemetry.Settings
{
    public class TelemetryManagerSettings
    {
        /// <summary>
        /// Mandatory arguments are assigned in the order Source, AuthenticationSettings,
        /// CollectorUrl, Identifiers, so the first invalid one decides which exception is thrown.
        /// For every optional argument, null means keep the field default.
        /// </summary>
        public TelemetryManagerSettings(
            string source,
            AuthenticationSettings authentication,
            Uri collectorUrl,
            Dictionary<string, string> identifiers,
            int? maxRetries = null,
            TimeSpan? baseBackoffForSendingRetries = null,
            TimeSpan? maxBackoffForSendingRetries = null,
            int? parallelSenderTasksNum = null,
            long? collectorRequestSizeLimitBytes = null,
            long? dataPackageSizeLimitBytes = null,
            int? maxRecordsInBatchNum = null,
            TimeSpan? defaultBatchingWaitingThreshold = null,
            double? batchingWaitingThresholdJitter = null,
            int? batchesNumWaitingForSendingToKeepBatching = null,
            TimeSpan? singleWaitingOnDequeueDurationWhenBatching = null,
            int? recordsKeptInMemoryLimit = null,
            TimeSpan? perfCounterQueuePollingInterval = null,
            TimeSpan? statsResetInterval = null,
            bool? performanceCountersEnabled = null,
            TimeSpan? limitingTraceLoggerCachingTime = null,
            string performanceCountersCategoryName = null,
            int? maxRecordNumToDequeueAtOneTimeByBatcher = null,
            TimeSpan? waitUntilNoRecordsTimeout = null,
            TimeSpan? waitUntilNoRecordsCheckingInterval = null,
            bool? poolBuffers = null,
            bool? compressPackage = null,
            string tenantToken = null,
            string additionalPerformanceCounters = null,
            TimeSpan? defaultPerformanceCounterCadence = null,
            bool? enableBeacons = null,
            TimeSpan? metricCadence = null,
            TimeSpan? kpiCadence = null,
            bool? enableTelemetryUploaderMode = null,
            int? dequeueCount = null,
            bool? disableMultiTenantRequests = null,
            SdkModeType? telemetrySdkModeType = null)
        {
            // Each mandatory assignment goes through a validating setter, so a bad source, a null
            // authentication, a null URL or a bad identifier map throws before any option is
            // applied.
            this.Source = source;
            this.AuthenticationSettings = authentication;
            this.CollectorUrl = collectorUrl;
            this.Identifiers = identifiers;
            if (maxRetries.HasValue) { this.MaxRetries = maxRetries.Value; }
            if (baseBackoffForSendingRetries.HasValue) { this.BaseBackoffForSendingRetries = baseBackoffForSendingRetries.Value; }
            if (maxBackoffForSendingRetries.HasValue) { this.MaxBackoffForSendingRetries = maxBackoffForSendingRetries.Value; }
            // This check runs only after both backoffs are applied, because either may still hold
            // its default. With defaults, 3 s is at most 120 s and passes, but supplying only a 2
            // s maximum fails against the 3 s default base, so lowering the maximum may require
            // lowering the base too.
            Preconditions.IsTrue(this.BaseBackoffForSendingRetries <= this.MaxBackoffForSendingRetries, "BaseBackoffForSendingRetries [{0}] larger than MaxBackoffForSendingRetries [{1}]", this.BaseBackoffForSendingRetries, this.MaxBackoffForSendingRetries);
            if (parallelSenderTasksNum.HasValue) { this.ParallelSenderTasksNum = parallelSenderTasksNum.Value; }
            if (collectorRequestSizeLimitBytes.HasValue) { this.CollectorRequestSizeLimitBytes = collectorRequestSizeLimitBytes.Value; }
            if (dataPackageSizeLimitBytes.HasValue) { this.DataPackageSizeLimitBytes = dataPackageSizeLimitBytes.Value; }
            // Same pattern for sizes: the default package limit of 2,940,928 bytes must not exceed
            // the request limit. Supplying only a collectorRequestSizeLimitBytes of 1,048,576
            // therefore throws unless dataPackageSizeLimitBytes is lowered as well.
            Preconditions.IsTrue(this.DataPackageSizeLimitBytes <= this.CollectorRequestSizeLimitBytes, "DataPackageSizeLimitBytes [{0}] larger than CollectorRequestSizeLimitBytes [{1}]", this.DataPackageSizeLimitBytes, this.CollectorRequestSizeLimitBytes);
            if (maxRecordsInBatchNum.HasValue) { this.MaxRecordsInBatchNum = maxRecordsInBatchNum.Value; }
            if (defaultBatchingWaitingThreshold.HasValue) { this.DefaultBatchingWaitingThreshold = defaultBatchingWaitingThreshold.Value; }
            // The nullable itself is passed on, and the setter checks a non-null value against the
            // bounds 0 and 0.9.
            if (batchingWaitingThresholdJitter.HasValue) { this.BatchingWaitingThresholdJitter = batchingWaitingThresholdJitter; }
            if (batchesNumWaitingForSendingToKeepBatching.HasValue) { this.BatchesNumWaitingForSendingToKeepBatching = batchesNumWaitingForSendingToKeepBatching.Value; }
            if (singleWaitingOnDequeueDurationWhenBatching.HasValue) { this.SingleWaitingOnDequeueDurationWhenBatching = singleWaitingOnDequeueDurationWhenBatching.Value; }
            if (recordsKeptInMemoryLimit.HasValue) { this.RecordsKeptInMemoryLimit = recordsKeptInMemoryLimit.Value; }
            if (perfCounterQueuePollingInterval.HasValue) { this.PerfCounterQueuePollingInterval = perfCounterQueuePollingInterval.Value; }
            if (statsResetInterval.HasValue) { this.StatsResetInterval = statsResetInterval.Value; }
            if (performanceCountersEnabled.HasValue) { this.PerformanceCountersEnabled = performanceCountersEnabled.Value; }
            if (limitingTraceLoggerCachingTime.HasValue) { this.LimitingTraceLoggerCachingTime = limitingTraceLoggerCachingTime.Value; }
            // Only null keeps the default; an empty string reaches the setter and is rejected
            // there.
            if (performanceCountersCategoryName != null) { this.PerformanceCountersCategoryName = performanceCountersCategoryName; }
            if (maxRecordNumToDequeueAtOneTimeByBatcher.HasValue) { this.MaxRecordNumToDequeueAtOneTimeByBatcher = maxRecordNumToDequeueAtOneTimeByBatcher.Value; }
            if (waitUntilNoRecordsTimeout.HasValue) { this.WaitUntilNoRecordsTimeout = waitUntilNoRecordsTimeout.Value; }
            if (waitUntilNoRecordsCheckingInterval.HasValue) { this.WaitUntilNoRecordsCheckingInterval = waitUntilNoRecordsCheckingInterval.Value; }
            if (poolBuffers.HasValue) { this.PoolBuffers = poolBuffers.Value; }
            if (compressPackage.HasValue) { this.CompressPackage = compressPackage.Value; }
            // A null token keeps the empty default. A non-null token must be non-empty and then
            // pass IsValidToken, whose returned value is what gets stored, because the TenantToken
            // setter does no checking of its own.
            if (tenantToken != null)
            {
                Preconditions.IsNotNullOrEmpty(tenantToken, nameof(tenantToken));
                this.TenantToken = Preconditions.IsValidToken(tenantToken, "The tenant token ({0}) is invalid.", tenantToken);
            }
            // An empty string passes here, since the setter rejects only null.
            if (additionalPerformanceCounters != null) { this.AdditionalPerformanceCounters = additionalPerformanceCounters; }
            if (defaultPerformanceCounterCadence.HasValue) { this.DefaultPerformanceCounterCadence = defaultPerformanceCounterCadence.Value; }
            if (enableBeacons.HasValue) { this.EnableBeacons = enableBeacons.Value; }
            if (metricCadence.HasValue) { this.MetricCadence = metricCadence.Value; }
            if (kpiCadence.HasValue) { this.KpiCadence = kpiCadence.Value; }
            if (enableTelemetryUploaderMode.HasValue) { this.EnableTelemetryUploaderMode = enableTelemetryUploaderMode.Value; }
            if (dequeueCount.HasValue) { this.DequeueCount = dequeueCount.Value; }
            if (disableMultiTenantRequests.HasValue) { this.DisableMultiTenantRequests = disableMultiTenantRequests.Value; }
            if (telemetrySdkModeType.HasValue) { this.TelemetrySdkModeType = telemetrySdkModeType.Value; }
        }

        #region Private Fields

        #region Mandatory

        /// <summary>
        /// Each ConfigurationKey attribute ties the field to a primary key name and, optionally,
        /// alternate names.
        /// </summary>
        [ConfigurationKey("CollectorUrl", AlternateKeys = new[] { "EventCollectorUri" })]
        private Uri _collectorUrl;

        /// <summary>
        /// The only attribute here that lists two key names, matching the two values
        /// AuthenticationSettings takes.
        /// </summary>
        [ConfigurationKey("ClientId", "ClientKey")]
        private AuthenticationSettings _authenticationSettings;

        [ConfigurationKey("Source")]
        private string _source;

        /// <summary>
        /// The only mandatory field without a configuration attribute; it is set solely from the
        /// constructor's identifiers argument.
        /// </summary>
        private Dictionary<string, string> _identifiers;

        #endregion Mandatory

        #region Options

        /// <summary>
        /// Defaults to 4; the public setter accepts any value from 0 to int.MaxValue.
        /// </summary>
        [ConfigurationKey("MaxRetries", AlternateKeys = new[] { "RetryPolicy.MaxRetries" })]
        private int _maxRetries = 4;

        /// <summary>
        /// Defaults to 3 s. The setter allows 1 to 50,000 ms, so a supplied base above 50 s is
        /// rejected even though the maximum defaults to 120 s.
        /// </summary>
        [ConfigurationKey("BaseBackoffMillisForSendingRetriesMillis", AlternateKeys = new[] { "RetryPolicy.BaseBackoffMillisForSendingRetriesMillis" })]
        private TimeSpan _baseBackoffForSendingRetries = TimeSpan.FromSeconds(3);

        [ConfigurationKey("MaxBackoffForSendingRetriesMillis", AlternateKeys = new[] { "RetryPolicy.MaxBackoffForSendingRetriesMillis" })]
        private TimeSpan _maxBackoffForSendingRetries = TimeSpan.FromSeconds(120);

        /// <summary>
        /// Defaults to 0; the setter accepts any non-negative count.
        /// </summary>
        [ConfigurationKey("DequeueCount", AlternateKeys = new[] { "RetryPolicy.DequeueCount" } )]
        private int _dequeueCount = 0;

        /// <summary>
        /// Defaults to 2; a supplied value must lie within 1 to 20.
        /// </summary>
        [ConfigurationKey("ParallelSenderTaskNum", AlternateKeys = new[] { "Transmission.ParallelSenderTasksNum" })]
        private int _parallelSenderTasksNum = 2;

        /// <summary>
        /// 3 × 2^20 = 3,145,728 bytes, the default bound on one collector request.
        /// </summary>
        [ConfigurationKey("CollectorRequestSizeLimitBytes", AlternateKeys = new[] { "DataPackage.CollectorRequestSizeLimitBytes" })]
        private long _collectorRequestSizeLimitBytes = 3 * (1 << 20);

        /// <summary>
        /// 3,145,728 − 204,800 = 2,940,928 bytes, which keeps the package limit below the request
        /// limit as the constructor requires.
        /// </summary>
        [ConfigurationKey("DataPackageSizeLimitBytes", AlternateKeys = new[] { "Memory.DataPackageSizeLimitBytes" })]
        private long _dataPackageSizeLimitBytes = (3 * (1 << 20)) - (200 << 10); // Subtract a 200k safety margin.


        /// <summary>
        /// Defaults to 10,000; a supplied value must be at least 1.
        /// </summary>
        [ConfigurationKey("MaxRecordsInBatchNum", AlternateKeys = new[] { "DataPackage.MaxRecordsInBatch" })]
        private int _maxRecordsInBatchNum = 10000;

        [ConfigurationKey("DefaultBatchWaitingThresholdMillis", AlternateKeys = new[] { "DataPackage.DefaultBatchWaitingThresholdMillis" })]
        private TimeSpan _defaultBatchingWaitingThreshold = TimeSpan.FromSeconds(15);

        /// <summary>
        /// Has no initializer, so jitter stays null unless it is supplied, and null is a valid
        /// stored state.
        /// </summary>
        [ConfigurationKey("BatchingWaitingThresholdJitter", AlternateKeys = new[] { "DataPackage.BatchingWaitingThresholdJitter" })]
        private Double? _batchingWaitingThresholdJitter;

        public Double? BatchingWaitingThresholdJitter
        {
            get => this._batchingWaitingThresholdJitter;
            // A non-null value passes through IsInRange with bounds 0 and 0.9, and the returned
            // value is stored. Null skips the check and clears the field.
            private set => this._batchingWaitingThresholdJitter = value != null ? Preconditions.IsInRange(value.Value, "BatchingWaitingThresholdJitter", 0, 0.9) : (Double?)null;
        }

        [ConfigurationKey("BatchesNumWaitingForSendingToKeepBatching", AlternateKeys = new[] { "DataPackage.BatchesNumWaitingForSendingToKeepBatching" })]
        private int _batchesNumWaitingForSendingToKeepBatching = 2;

        /// <summary>
        /// Defaults to 50 ms; a supplied value must not be negative.
        /// </summary>
        [ConfigurationKey("SingleWaitingOnDequeueDurationWhenBatchingMillis", AlternateKeys = new[] { "DataPackage.SingleWaitingOnDequeueDurationWhenBatchingMillis" })]
        private TimeSpan _singleWaitingOnDequeueDurationWhenBatching = TimeSpan.FromMilliseconds(50);

        /// <summary>
        /// Defaults to 80,000 records; a supplied value must be at least 1.
        /// </summary>
        [ConfigurationKey("RecordsKeptInMemoryLimit", AlternateKeys = new[] { "Memory.RecordsKeptInMemoryLimit" })]
        private int _recordsKeptInMemoryLimit = 80000;

        /// <summary>
        /// Defaults to 100 ms, inside the 10 to 1000 ms range its setter enforces.
        /// </summary>
        [ConfigurationKey("PerfCounterQueuePollingIntervalMillis", AlternateKeys = new[] { "PerformanceCounter.QueuePollingInterval" })]
        private TimeSpan _perfCounterQueuePollingInterval = TimeSpan.FromMilliseconds(100);

        [ConfigurationKey("StatisticsResetIntervalMillis", AlternateKeys = new[] { "PerformanceCounter.StatisticsResetIntervalMillis" })]
        private TimeSpan _statsResetInterval = TimeSpan.FromSeconds(10);

        /// <summary>
        /// The only field marked OptionalConfigurationKey rather than ConfigurationKey. Its
        /// initializer reads the static LimitingTraceLogger.CacheExpirationTimeSpan when each
        /// instance is created. If an earlier settings object changed that static, a new object
        /// built without this option inherits the earlier value.
        /// </summary>
        [OptionalConfigurationKey("LimitingTraceLoggerCachingTimeMillis", AlternateKeys = new[] { "Transmission.LimitingTraceLoggerCachingTimeMillis" })]
        private TimeSpan _limitingTraceLoggerCachingTime = LimitingTraceLogger.CacheExpirationTimeSpan;

        [ConfigurationKey("PerformanceCountersEnabled", AlternateKeys = new[] { "PerformanceCounter.Enabled" })]
        private bool _performanceCountersEnabled;

        /// <summary>
        /// Defaults to the public constant DefaultPerformanceCountersCategoryName.
        /// </summary>
        [ConfigurationKey("PerformanceCountersCategoryName", AlternateKeys = new[] { "PerformanceCounter.CategoryName" })]
        private string _performanceCountersCategoryName = DefaultPerformanceCountersCategoryName;

        /// <summary>
        /// Defaults to 200; a supplied value must be at least 1.
        /// </summary>
        [ConfigurationKey("MaxRecordNumToDequeueAtOneTimeByBatcher", AlternateKeys = new[] { "DataPackage.MaxRecordNumToDequeueAtOneTimeByBatcher" })]
        private int _maxRecordNumToDequeueAtOneTimeByBatcher = 200;


        /// <summary>
        /// Defaults to 45 minutes; a supplied value must not be negative.
        /// </summary>
        [ConfigurationKey("WaitUntilNoRecordsTimeoutMillis", AlternateKeys = new[] { "Transmission.WaitUntilNoRecordsTimeoutMillis" })]
        private TimeSpan _waitUntilNoRecordsTimeout = TimeSpan.FromMinutes(45);

        /// <summary>
        /// Defaults to 50 ms; a supplied value must not be negative.
        /// </summary>
        [ConfigurationKey("WaitUntilNoRecordsCheckingIntervalMillis", AlternateKeys = new[] { "Transmission.WaitUntilNoRecordsCheckingIntervalMillis" })]
        private TimeSpan _waitUntilNoRecordsCheckingInterval = TimeSpan.FromMilliseconds(50);

        [ConfigurationKey("PoolBuffers", AlternateKeys = new[] { "Memory.PoolBuffers" })]
        private Boolean _poolBuffers = true;

        [ConfigurationKey("CompressPackage", AlternateKeys = new[] { "Transmission.CompressPackage" })]
        private Boolean _compressPackage = true;

        /// <summary>
        /// Stays empty until a token passes the constructor's validation.
        /// </summary>
        [ConfigurationKey("TenantToken", AlternateKeys = new[] { "Authentication.TenantToken" })]
        private String _tenantToken = String.Empty;

        [ConfigurationKey("AdditionalPerformanceCounters", AlternateKeys = new[] { "PerformanceCounter.AdditionalPerformanceCounters" })]
        private String _additionalPerformanceCounters = String.Empty;

        /// <summary>
        /// Defaults to 60 s; the setter requires at least 30 s.
        /// </summary>
        [ConfigurationKey("DefaultPerformanceCounterCadence", AlternateKeys = new[] { "PerformanceCounter.DefaultPerformanceCounterCadence" })]
        private TimeSpan _defaultPerformanceCounterCadence = TimeSpan.FromSeconds(60);

        [ConfigurationKey("MetricCadence")]
        private TimeSpan _metricCadence = TimeSpan.FromMinutes(1);

        [ConfigurationKey("KpiCadence", AlternateKeys = new[] { "Transmission.KpiCadece" })]
        private TimeSpan _kpiCadence = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Its alternate key uses the different name Transmission.EnableAutomatedTelemetry.
        /// </summary>
        [ConfigurationKey("EnableBeacons", AlternateKeys = new[] { "Transmission.EnableAutomatedTelemetry" })]
        private Boolean _enableBeacons = false;

        [ConfigurationKey("EnableTelemetryUploaderMode")]
        private Boolean _enableTelemetryUploaderMode = false;

        [ConfigurationKey("DisableMultiTenantRequests", AlternateKeys = new[] { "Transmission.DisableMultiTenantRequests" })]
        private Boolean _disableMultiTenantRequests = false;

        /// <summary>
        /// Without an initializer this holds the enum's zero value until a mode is supplied.
        /// </summary>
        [ConfigurationKey("SdkModeType", AlternateKeys = new[] { "TelemetryManager.SdkModeType" })]
        private SdkModeType _telemetrySdkModeType;

        #endregion Options

        #endregion Private Fields

        #region Public Properties

        public Dictionary<string, string> Identifiers
        {
            get { return this._identifiers; }
            private set
            {
                // A map is stored only if it is non-null, has at least one entry, and every key
                // and value is non-null and non-empty. For example, a map holding one pair whose
                // value is an empty string fails the third check.
                Preconditions.IsNotNull(value, "Identifiers must be set");
                Preconditions.IsTrue(value.Any(), "No Identifiers provided");
                Preconditions.IsTrue(
                    value.All(
                        entry => !string.IsNullOrEmpty(entry.Key) && !string.IsNullOrEmpty(entry.Value)),
                    "Some Identifiers are empty or nulls");
                this._identifiers = value;
            }
        }

        public AuthenticationSettings AuthenticationSettings
        {
            get { return this._authenticationSettings; }
            private set
            {
                // Stores the value returned by IsNotNull, so null throws before the field changes.
                this._authenticationSettings = Preconditions.IsNotNull(value, nameof(AuthenticationSettings));
            }
        }

        public string Source
        {
            get { return this._source; }
            private set
            {
                // Both checks run, and the value stored is the one IsValidSourceName returns.
                Preconditions.IsNotNullOrEmpty(value, "Source mustn't be null or empty");
                this._source = Preconditions.IsValidSourceName(value, "Source should only contain alphanumeric characters, space or underscore");
            }
        }

        public Uri CollectorUrl
        {
            get { return this._collectorUrl; }
            private set { this._collectorUrl = Preconditions.IsNotNull(value, "CollectorUrl mustn't be null"); }
        }

        public int MaxRetries
        {
            get { return this._maxRetries; }
            // A public setter, unlike most properties here, so callers may change this after
            // construction; 0 is accepted.
            set { this._maxRetries = Preconditions.IsInRange(value, nameof(this.MaxRetries), 0, int.MaxValue); }
        }

        public TimeSpan BaseBackoffForSendingRetries
        {
            get { return this._baseBackoffForSendingRetries; }
            private set
            {
                // Convert.ToInt64 rounds TotalMilliseconds to the nearest whole number. For
                // example, 0.4 ms becomes 0 and fails the lower bound of 1, while 0.6 ms rounds to
                // 1 and passes. The stored value is the original TimeSpan, not the rounded number.
                Preconditions.IsInRange(Convert.ToInt64(value.TotalMilliseconds), nameof(this.BaseBackoffForSendingRetries), 1, 50000);
                this._baseBackoffForSendingRetries = value;
            }
        }

        public TimeSpan MaxBackoffForSendingRetries
        {
            get { return this._maxBackoffForSendingRetries; }
            // Only non-negativity is checked here; the ordering against the base backoff is
            // enforced in the constructor.
            private set { this._maxBackoffForSendingRetries = Preconditions.IsNotNegative(value, nameof(this.MaxBackoffForSendingRetries)); }
        }

        public int DequeueCount
        {
            get { return this._dequeueCount; }
            // A public setter that accepts any non-negative count at any time.
            set { this._dequeueCount = Preconditions.IsInRange(value, "DeadLetterCount", 0, int.MaxValue); }
        }

        public TimeSpan PerfCounterQueuePollingInterval
        {
            get { return this._perfCounterQueuePollingInterval; }
            private set
            {
                // Rounded milliseconds must lie within 10 to 1000; for example, 5 ms fails and 500
                // ms passes.
                Preconditions.IsInRange(Convert.ToInt64(value.TotalMilliseconds), "QueuePollingInterval", 10, 1000);
                this._perfCounterQueuePollingInterval = Preconditions.IsNotNegative(value, "QueuePollingInterval");
            }
        }
        public TimeSpan StatsResetInterval
        {
            get { return this._statsResetInterval; }
            private set
            {
                // Stores the value returned by IsNotNegative, so a negative interval throws.
                this._statsResetInterval = Preconditions.IsNotNegative(value, nameof(this.StatsResetInterval));
            }
        }

        public int ParallelSenderTasksNum
        {
            get { return this._parallelSenderTasksNum; }
            // Must lie within 1 to 20.
            private set { this._parallelSenderTasksNum = Preconditions.IsInRange(value, nameof(this.ParallelSenderTasksNum), 1, 20); }
        }

        public long CollectorRequestSizeLimitBytes
        {
            get { return this._collectorRequestSizeLimitBytes; }
            // Must be at least 1 byte; its relation to DataPackageSizeLimitBytes is checked in the
            // constructor.
            private set { this._collectorRequestSizeLimitBytes = Preconditions.IsInRange(value, nameof(this.CollectorRequestSizeLimitBytes), 1, long.MaxValue); }
        }

        public long DataPackageSizeLimitBytes
        {
            get { return this._dataPackageSizeLimitBytes; }
            // Must be at least 1 byte, and the constructor then requires it not to exceed
            // CollectorRequestSizeLimitBytes.
            private set { this._dataPackageSizeLimitBytes = Preconditions.IsInRange(value, nameof(this.DataPackageSizeLimitBytes), 1, long.MaxValue); }
        }

        public int MaxRecordsInBatchNum
        {
            get { return this._maxRecordsInBatchNum; }
            // Must be at least 1.
            private set { this._maxRecordsInBatchNum = Preconditions.IsInRange(value, nameof(this.MaxRecordsInBatchNum), 1, int.MaxValue); }
        }
        public TimeSpan DefaultBatchingWaitingThreshold
        {
            get { return this._defaultBatchingWaitingThreshold; }
            private set
            {
                // Stores the value returned by IsNotNegative.
                this._defaultBatchingWaitingThreshold = Preconditions.IsNotNegative(value, nameof(this.DefaultBatchingWaitingThreshold));
            }
        }

        public int BatchesNumWaitingForSendingToKeepBatching
        {
            get { return this._batchesNumWaitingForSendingToKeepBatching; }
            // Zero passes this check, as it does for MaxRetries and DequeueCount.
            private set { this._batchesNumWaitingForSendingToKeepBatching = Preconditions.IsInRange(value, nameof(this.BatchesNumWaitingForSendingToKeepBatching), 0, int.MaxValue); }
        }

        public TimeSpan SingleWaitingOnDequeueDurationWhenBatching
        {
            get { return this._singleWaitingOnDequeueDurationWhenBatching; }
            private set { this._singleWaitingOnDequeueDurationWhenBatching = Preconditions.IsNotNegative(value, nameof(this.SingleWaitingOnDequeueDurationWhenBatching)); }
        }

        public int RecordsKeptInMemoryLimit
        {
            get { return this._recordsKeptInMemoryLimit; }
            // Must be at least 1.
            private set { this._recordsKeptInMemoryLimit = Preconditions.IsInRange(value, nameof(this.RecordsKeptInMemoryLimit), 1, int.MaxValue); }
        }

        public bool PerformanceCountersEnabled
        {
            get { return this._performanceCountersEnabled; }
            // The setter is private, so after construction only DisablePerformanceCounters changes
            // the flag, and only to false.
            private set { this._performanceCountersEnabled = value; }
        }

        /// <summary>
        /// Also serves as the initializer for the category name field.
        /// </summary>
        public const string DefaultPerformanceCountersCategoryName = "TelemetryManager";

        private const long DefaultDataPackageSizeSafetyMarginBytes = 200 << 10;

        public TimeSpan LimitingTraceLoggerCachingTime
        {
            get { return this._limitingTraceLoggerCachingTime; }
            private set
            {
                this._limitingTraceLoggerCachingTime = Preconditions.IsNotNegative(value, nameof(this.LimitingTraceLoggerCachingTime));
                // Writes the validated value into a static on LimitingTraceLogger. Constructing a
                // settings object with this option therefore changes the cache time for every user
                // of that static, including the default read by later instances.
                LimitingTraceLogger.CacheExpirationTimeSpan = this._limitingTraceLoggerCachingTime;
            }
        }

        public string PerformanceCountersCategoryName
        {
            get { return this._performanceCountersCategoryName; }
            // Stores the value returned by IsNotNullOrEmpty.
            private set { this._performanceCountersCategoryName = Preconditions.IsNotNullOrEmpty(value, nameof(this.PerformanceCountersCategoryName)); }
        }

        public int MaxRecordNumToDequeueAtOneTimeByBatcher
        {
            get { return this._maxRecordNumToDequeueAtOneTimeByBatcher; }
            private set { this._maxRecordNumToDequeueAtOneTimeByBatcher = Preconditions.IsInRange(value, nameof(this.MaxRecordNumToDequeueAtOneTimeByBatcher), 1, int.MaxValue); }
        }

        public TimeSpan WaitUntilNoRecordsTimeout
        {
            get { return this._waitUntilNoRecordsTimeout; }
            // Stores the value returned by IsNotNegative.
            private set { this._waitUntilNoRecordsTimeout = Preconditions.IsNotNegative(value, "WaitUntilNoRecordsTimeout"); }
        }

        public TimeSpan WaitUntilNoRecordsCheckingInterval
        {
            get { return this._waitUntilNoRecordsCheckingInterval; }
            // Stores the value returned by IsNotNegative.
            private set { this._waitUntilNoRecordsCheckingInterval = Preconditions.IsNotNegative(value, "WaitUntilNoRecordsCheckingInterval"); }
        }
        public Boolean PoolBuffers
        {
            get { return this._poolBuffers; }
            private set { this._poolBuffers = value; }
        }
        public Boolean CompressPackage
        {
            get { return this._compressPackage; }
            private set { this._compressPackage = value; }
        }

        public String TenantToken
        {
            get { return this._tenantToken; }
            // No check here; the constructor validates a token before assigning it.
            private set { this._tenantToken = value; }
        }

        public String AdditionalPerformanceCounters
        {
            get { return this._additionalPerformanceCounters; }
            // Null is rejected, but an empty string is allowed, matching the empty default.
            private set { this._additionalPerformanceCounters = Preconditions.IsNotNull(value, "AdditionalPerformanceCounters has somehow become null!"); }
        }

        public TimeSpan DefaultPerformanceCounterCadence
        {
            get { return this._defaultPerformanceCounterCadence; }
            private set
            {
                // For example, 29 s throws and 30 s passes.
                Preconditions.IsTrue(value >= TimeSpan.FromSeconds(30), "DefaultPerformanceCounterCadence cadence must be at least 30 seconds.");
                this._defaultPerformanceCounterCadence = value;
            }
        }

        public Boolean EnableBeacons
        {
            get { return this._enableBeacons; }
            private set { this._enableBeacons = value; }
        }

        public Boolean DisableMultiTenantRequests
        {
            get { return this._disableMultiTenantRequests; }
            private set { this._disableMultiTenantRequests = value; }
        }
        /// <summary>
        /// MetricCadence and KpiCadence are stored without any check, so a zero or negative
        /// TimeSpan is accepted as is.
        /// </summary>
        public TimeSpan MetricCadence
        {
            get { return this._metricCadence; }
            private set { this._metricCadence = value; }
        }

        public TimeSpan KpiCadence
        {
            get { return this._kpiCadence; }
            private set { this._kpiCadence = value; }
        }

        public Boolean EnableTelemetryUploaderMode
        {
            get { return this._enableTelemetryUploaderMode; }
            private set { this._enableTelemetryUploaderMode = value; }
        }

        public SdkModeType TelemetrySdkModeType
        {
            get { return this._telemetrySdkModeType; }
            private set { this._telemetrySdkModeType = value; }
        }

        #endregion Public Properties

        #region Internal Methods

        /// <summary>
        /// Writes the field directly instead of going through the private setter; it is the only
        /// member here that changes the flag after construction.
        /// </summary>
        internal void DisablePerformanceCounters()
        {
            this._performanceCountersEnabled = false;
        }

        #endregion Internal Methods

        #region Static Methods

        internal static string RandomlySelectProductionCollectorUrl()
        {
            // The seed is the current tick count cast to int, which keeps its low 32 bits in an
            // unchecked context. Two calls in the same tick get the same seed and therefore the
            // same choice.
            var randomizer = new Random((int)DateTime.UtcNow.Ticks);

            // Next(Length) returns an index from 0 to Length − 1, which is 0 to 7 for the eight
            // entries.
            return TelemetryManagerSettings.AllCollectorUrlsInProduction[randomizer.Next(TelemetryManagerSettings.AllCollectorUrlsInProduction.Length)];
        }

        #endregion Static Methods

        #region Static Fields
        /// <summary>
        /// Static initializers run in textual order, so this array must stay above
        /// DefaultCollectorUrlInProduction, whose initializer indexes into it. If it were moved
        /// below, it would still be null at that point.
        /// </summary>
        public static readonly string[] AllCollectorUrlsInProduction = new string[]
        {
            "https://server1.collector.example/Collector/3.0/",
            "https://server2.collector.example/Collector/3.0/",
            "https://server3.collector.example/Collector/3.0/",
            "https://server4.collector.example/Collector/3.0/",
            "https://server5.collector.example/Collector/3.0/",
            "https://server6.collector.example/Collector/3.0/",
            "https://server7.collector.example/Collector/3.0/",
            "https://server8.collector.example/Collector/3.0/"
        };
        public static Uri DefaultCollectorUrlInIntegration = new Uri("https://collector-int.example/Collector/3.0/");


        /// <summary>
        /// This is evaluated once when the type is initialized, so the randomly chosen address
        /// stays the same afterwards unless the field is reassigned.
        /// </summary>
        public static Uri DefaultCollectorUrlInProduction = new Uri(TelemetryManagerSettings.RandomlySelectProductionCollectorUrl());

        #endregion
    }
}
