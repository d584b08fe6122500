namespace Microsoft.Applications.Telemetry.Settings
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Applications.Telemetry;
    using Microsoft.Applications.Telemetry.External;

    /// <summary>
    /// Provides builder settings for TelemetryManager.
    /// </summary>
    public class TelemetryManagerSettingsBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetryManagerSettingsBuilder"/> class.
        /// </summary>
        /// <param name="source">The data source of the currently running application or component.</param>
        /// <param name="authentication">Authentication Settings.</param>
        /// <param name="collectorUrl">The collector address to send requests to. This is optional, default value is the collector address working in production.</param>
        /// <param name="identifiers">The identifiers to be attached to protocol header. This is optional, default value is new instance of Dictionary.</param>
        public TelemetryManagerSettingsBuilder(
            string source, 
            AuthenticationSettings authentication,
            Uri collectorUrl = null, 
            Dictionary<string, string> identifiers = null)
        {
            // Only null is checked for source, so an empty string is accepted. The tenant token in
            // the other constructor gets a stricter check.
            this.Source = Preconditions.IsNotNull(source, "source");
            this.AuthenticationSettings = Preconditions.IsNotNull(authentication, "authentication");
            // A null collectorUrl falls back to the production default. The null check after the
            // fallback therefore only matters if that default is itself null.
            this.CollectorUrl = Preconditions.IsNotNull(collectorUrl ?? TelemetryManagerSettings.DefaultCollectorUrlInProduction, "collectorUrl");
            // A null argument becomes an empty dictionary, so Build never receives null from this
            // constructor. A supplied dictionary is stored by reference, not copied, so changes
            // the caller makes afterwards are seen by Build.
            this.Identifiers = identifiers ?? new Dictionary<string, string>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetryManagerSettingsBuilder"/> class.
        /// </summary>
        /// <param name="source">The data source of the currently running application or component.</param>
        /// <param name="tenantToken">Tenant Token for collector to send data to.</param>
        /// <param name="authentication">Authentication Settings.</param>
        /// <param name="collectorUrl">The collector address to send requests to. This is optional, default value is the collector address working in production.</param>
        /// <param name="identifiers">The identifiers to be attached to protocol header. This is optional, default value is new instance of Dictionary.</param>
        public TelemetryManagerSettingsBuilder(
            string source, 
            string tenantToken, 
            AuthenticationSettings authentication, 
            Uri collectorUrl = null, 
            Dictionary<string, string> identifiers = null)
        {
            // As in the other constructor, an empty source passes and only null is rejected.
            this.Source = Preconditions.IsNotNull(source, "source");
            this.AuthenticationSettings = Preconditions.IsNotNull(authentication, "authentication");
            // The tenant token must be neither null nor empty. The constructor without a token
            // leaves TenantToken null.
            this.TenantToken = Preconditions.IsNotNullOrEmpty(tenantToken, "tenantToken");
            // Same fallback as the other constructor: a null collectorUrl means the production
            // default.
            this.CollectorUrl = Preconditions.IsNotNull(collectorUrl ?? TelemetryManagerSettings.DefaultCollectorUrlInProduction, "collectorUrl");
            // Null identifiers become an empty dictionary. A supplied dictionary is kept by
            // reference, so later changes by the caller reach Build.
            this.Identifiers = identifiers ?? new Dictionary<string, string>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetryManagerSettingsBuilder"/> class. Used for Unit Tests
        /// </summary>
        /// <param name="isTestClass">Whether to use test class for initialization.</param>
        internal TelemetryManagerSettingsBuilder(bool isTestClass = false)
        {
            // This constructor validates nothing and leaves Source, AuthenticationSettings and
            // TenantToken null. Those stay null in the built settings unless they are set through
            // the properties first. Identifiers is still initialized, so it is never null here.
            this.Identifiers = new Dictionary<string, string>();

            // If this is a test class then, we use Integration or else we use the production URL.
            this.CollectorUrl = isTestClass ? TelemetryManagerSettings.DefaultCollectorUrlInIntegration : TelemetryManagerSettings.DefaultCollectorUrlInProduction;
        }

        /// <summary>
        /// Gets or sets the authentication settings.
        /// </summary>
        public AuthenticationSettings AuthenticationSettings { get; set; }

        /// <summary>
        /// Gets or sets the Source.
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Gets or sets the CollectorUrl.
        /// </summary>
        public Uri CollectorUrl { get; set; }

        /// <summary>
        /// Gets or sets the Identifiers.
        /// </summary>
        public Dictionary<string, string> Identifiers { get; set; }

        /// <summary>
        /// Gets or sets the MaxRetries.
        /// </summary>
        public int? MaxRetries { get; set; }

        /// <summary>
        /// Gets or sets the DequeueCount.
        /// </summary>
        public int? DequeueCount { get; set; }

        /// <summary>
        /// Gets or sets the BaseBackoffForSendingRetries.
        /// </summary>
        public TimeSpan? BaseBackoffForSendingRetries { get; set; }

        /// <summary>
        /// Gets or sets the MaxBackoffForSendingRetries.
        /// </summary>
        public TimeSpan? MaxBackoffForSendingRetries { get; set; }

        /// <summary>
        /// Gets or sets the ParallelSenderTasksNum.
        /// </summary>
        public int? ParallelSenderTasksNum { get; set; }

        /// <summary>
        /// Gets or sets the CollectorRequestSizeLimitBytes.
        /// </summary>
        public long? CollectorRequestSizeLimitBytes { get; set; }

        /// <summary>
        /// Gets or sets the DataPackageSizeLimitBytes.
        /// </summary>
        public long? DataPackageSizeLimitBytes { get; set; } 

        /// <summary>
        /// Gets or sets the MaxRecordsInBatchNum.
        /// </summary>
        public int? MaxRecordsInBatchNum { get; set; }

        /// <summary>
        /// Gets or sets the DefaultBatchingWaitingThreshold.
        /// </summary>
        public TimeSpan? DefaultBatchingWaitingThreshold { get; set; }

        /// <summary>
        /// Gets or sets the BatchingWaitingThresholdJitter.
        /// </summary>
        public double? BatchingWaitingThresholdJitter { get; set; }

        /// <summary>
        /// Gets or sets the BatchesNumWaitingForSendingToKeepBatching.
        /// </summary>
        public int? BatchesNumWaitingForSendingToKeepBatching { get; set; }

        /// <summary>
        /// Gets or sets the SingleWaitingOnDequeueDurationWhenBatching.
        /// </summary>
        public TimeSpan? SingleWaitingOnDequeueDurationWhenBatching { get; set; }

        /// <summary>
        /// Gets or sets the RecordsKeptInMemoryLimit.
        /// </summary>
        public int? RecordsKeptInMemoryLimit { get; set; }

        /// <summary>
        /// Gets or sets the PerfCounterQueuePollingInterval.
        /// </summary>
        public TimeSpan? PerfCounterQueuePollingInterval { get; set; }

        /// <summary>
        /// Gets or sets the StatsResetInterval.
        /// </summary>
        public TimeSpan? StatsResetInterval { get; set; }

        /// <summary>
        /// Gets or sets the PerformanceCountersEnabled.
        /// </summary>
        public bool? PerformanceCountersEnabled { get; set; }

        /// <summary>
        /// Gets or sets the LimitingTraceLoggerCachingTime.
        /// </summary>
        public TimeSpan? LimitingTraceLoggerCachingTime { get; set; }

        /// <summary>
        /// Gets or sets the PerformanceCountersCategoryName.
        /// </summary>
        public string PerformanceCountersCategoryName { get; set; }

        /// <summary>
        /// Gets or sets the MaxRecordNumToDequeueAtOneTimeByBatcher.
        /// </summary>
        public int? MaxRecordNumToDequeueAtOneTimeByBatcher { get; set; }

        /// <summary>
        /// Gets or sets the WaitUntilNoRecordsTimeout.
        /// </summary>
        public TimeSpan? WaitUntilNoRecordsTimeout { get; set; }

        /// <summary>
        /// Gets or sets the WaitUntilNoRecordsCheckingInterval.
        /// </summary>
        public TimeSpan? WaitUntilNoRecordsCheckingInterval { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether buffers will be pooled.
        /// </summary>
        public bool? PoolBuffers { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether package will be compressed.
        /// </summary>
        public bool? CompressPackage { get; set; }

        /// <summary>
        /// Gets or sets the client-supplied tenantToken to use for uploads to the agent sharing single channel.
        /// </summary>
        public string TenantToken { get; set; } 

        /// <summary>
        /// Gets or sets a comma-separated list of additional performance counters to be collected.
        /// </summary>
        public string AdditionalPerformanceCounters { get; set; }

        /// <summary>
        /// Gets or sets default cadence of aria performance counters, in seconds.
        /// </summary>
        public TimeSpan? DefaultPerformanceCounterCadence { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether enable beacons.
        /// </summary>
        public bool? EnableBeacons { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether DisableMultiTenantRequests
        /// </summary>
        public bool? DisableMultiTenantRequests { get; set; }

        /// <summary>
        /// Gets or sets for metric average cadence.
        /// </summary>
        public TimeSpan? MetricCadence { get; set; }

        /// <summary>
        /// Gets or sets for kpi average cadence.
        /// </summary>
        public TimeSpan? KpiCadence { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether EnableTelemetryUploaderMode.
        /// </summary>
        public bool EnableTelemetryUploaderMode { get; set; }

        /// <summary>
        /// Gets or sets Telemetry SDK Mode type. Used mainly for 'bond' switch.
        /// </summary>
        public SdkModeType TelemetrySdkModeType { get; set; }

        /// <summary>
        /// Builds TelemetryManagerSettings.
        /// </summary>
        /// <returns>TelemetryManagerSettings.</returns>
        public TelemetryManagerSettings Build()
        {
            // We pass each attribute set in this builder class to a constructor in TelemetryManagerSetting class.
            return new TelemetryManagerSettings(
                this.Source,
                this.AuthenticationSettings,
                this.CollectorUrl,
                this.Identifiers,
                this.MaxRetries,
                this.BaseBackoffForSendingRetries,
                this.MaxBackoffForSendingRetries,
                this.ParallelSenderTasksNum,
                this.CollectorRequestSizeLimitBytes,
                this.DataPackageSizeLimitBytes,
                this.MaxRecordsInBatchNum,
                this.DefaultBatchingWaitingThreshold,
                this.BatchingWaitingThresholdJitter,
                this.BatchesNumWaitingForSendingToKeepBatching,
                this.SingleWaitingOnDequeueDurationWhenBatching,
                this.RecordsKeptInMemoryLimit,
                this.PerfCounterQueuePollingInterval,
                this.StatsResetInterval,
                this.PerformanceCountersEnabled,
                this.LimitingTraceLoggerCachingTime,
                this.PerformanceCountersCategoryName,
                this.MaxRecordNumToDequeueAtOneTimeByBatcher,
                this.WaitUntilNoRecordsTimeout,
                this.WaitUntilNoRecordsCheckingInterval,
                this.PoolBuffers,
                this.CompressPackage,
                this.TenantToken,
                this.AdditionalPerformanceCounters,
                this.DefaultPerformanceCounterCadence,
                this.EnableBeacons,
                this.MetricCadence,
                this.KpiCadence,
                this.EnableTelemetryUploaderMode,
                this.DequeueCount,
                this.DisableMultiTenantRequests,
                this.TelemetrySdkModeType);
        }

        /// <summary>
        /// Returns a new dictionary holding the reserved identifiers plus every user identifier.
        /// Any user key that matches a reserved key fails the merge instead of replacing the
        /// reserved value.
        /// </summary>
        internal static Dictionary<string, string> MergeWithReservedIdentifiers(Dictionary<string, string> reservedIdentifiers, Dictionary<string, string> userIdentifiers)
        {
            Preconditions.IsNotNull(reservedIdentifiers, "reservedIdentifiers");
            // Copy the reserved identifiers so that neither input dictionary is changed. The copy
            // uses the default string comparer, not any comparer the reserved dictionary was built
            // with, so keys differing only in case are treated as distinct.
            var identifiers = new Dictionary<string, string>(reservedIdentifiers);

            // A null user dictionary is allowed and yields just the reserved identifiers. An empty
            // one gives the same result.
            if (userIdentifiers != null)
            {
                foreach (var pair in userIdentifiers)
                {
                    // Reject any user key that is already present before adding it. Without this
                    // check, Add would still throw on a reserved key, but with a generic
                    // duplicate-key error that does not name the identifier as reserved. For
                    // example, reserved {A:1} and user {B:2} merge to {A:1, B:2}, while user {A:3}
                    // is rejected.
                    Preconditions.IsTrue(!identifiers.ContainsKey(pair.Key), "Identifier {0} is reserved and can't be used in Identifiers provided by the user", pair.Key);
                    // Add is used rather than the indexer so that a collision can never silently
                    // overwrite a reserved value.
                    identifiers.Add(pair.Key, pair.Value);
                }
            }

            // The caller owns the returned dictionary, and later changes to either input do not
            // affect it.
            return identifiers;
        }
    }
}
