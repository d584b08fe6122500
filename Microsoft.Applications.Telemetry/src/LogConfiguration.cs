using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Applications.Telemetry.External;
using Microsoft.Applications.Telemetry.Settings;

namespace Microsoft.Applications.Telemetry
{
    /// <summary>
    /// Configuration holder for <see cref="LogManager"/>, which allows the developer to control TelemetryManager behavior.
    /// </summary>
    public class LogConfiguration
    {
        /// <summary>
        /// Use this for your integration testing.
        /// </summary>
        internal static Uri DefaultCollectorUrlInIntegration = TelemetryManagerSettings.DefaultCollectorUrlInIntegration;

        /// <summary>
        /// Use this for your production testing.
        /// </summary>
        internal static Uri DefaultCollectorUrlInProduction = TelemetryManagerSettings.DefaultCollectorUrlInProduction;

        /// <summary>
        /// Use this to target US region.
        /// </summary>
        public static Uri CollectorUrlUnitedStates = new Uri("https://us.pipe.aria.microsoft.com/Collector/3.0/");

        /// <summary>
        /// Use this to target Germany region.
        /// </summary>
        public static Uri CollectorUrlGermany = new Uri("https://de.pipe.aria.microsoft.com/Collector/3.0/");

        /// <summary>
        /// Use this to target Australia region.
        /// </summary>
        public static Uri CollectorUrlAustralia = new Uri("https://au.pipe.aria.microsoft.com/Collector/3.0/");

        /// <summary>
        /// Use this to target Japan region.
        /// </summary>
        public static Uri CollectorUrlJapan = new Uri("https://jp.pipe.aria.microsoft.com/Collector/3.0/");

        /// <summary>
        /// Use this to target EU.
        /// </summary>
        public static Uri CollectorUrlEurope = new Uri("https://eu.pipe.aria.microsoft.com/Collector/3.0/");

        /// <summary>
        /// The production collector is the default. The regional URLs above can replace it through
        /// EventCollectorUri.
        /// </summary>
        private Uri _collectorUrl = DefaultCollectorUrlInProduction;
        /// <summary>
        /// The setter requires a non-empty name made of letters, digits, spaces or underscores.
        /// </summary>
        private string _source = "Ast_Default_Source";
        /// <summary>
        /// The uploader-mode defaults below apply only where the builder still has no value: a
        /// 90-minute wait, 10 parallel senders and 3 dequeues.
        /// </summary>
        private static readonly TimeSpan _telemetryUploaderModeWaitUntilNoRecordsTimeout = TimeSpan.FromMinutes(90.0);
        private static readonly int _telemetryUploaderModeParallelSenderTasksNum = 10;
        private static readonly int _telemetryUploaderModeDeadLetterCount = 3;
        /// <summary>
        /// The default is 1 minute. The setter rejects 30 seconds or less.
        /// </summary>
        private TimeSpan _metricCadence = TimeSpan.FromMinutes(1.0);
        
        /// <summary>
        /// All settings in <see cref="LogConfiguration"/> are for LogManager.
        /// LogManager will initialize SDK based on the settings here.
        /// </summary>
        public LogConfiguration()
        {
        }

        /// <summary>
        /// Source is user arbitrary - recommended to set it your completed assembly Name
        /// as this allows you to group different records from the same underlying assembly.
        /// Default is "Ast_Default_Source".
        /// </summary>
        /// <example>I.e. if I were to set log configuration on the
        /// <see cref="System.Reflection.Assembly.GetAssembly(Type)"/> for Track() API,
        /// I would look into the generated data under same source.</example>
        public string Source
        {
            get
            {
                return _source;
            }
            set
            {
                // Null or empty is rejected before the character check runs.
                Preconditions.IsNotNullOrEmpty(value, "Source mustn't be null or empty");                
                _source = Preconditions.IsValidSourceName(value, "Source should only contain alphanumeric characters, space or underscore");
            }
        }

        /// <summary>
        /// Interval at which TM sends out counter Telemetry periodically (every [MetricCadence] second.) Default is 1 minute. 
        /// Setting this value to 30 seconds or less is not allowed.
        /// </summary>
        /// <example>i.e. If we set the MetricCadence to Timespan.FromMinutes(10),
        /// TM will emit data from LogManager.SetMetric once every ten minute.</example>
        public TimeSpan MetricCadence
        {
            get
            {
                return _metricCadence;
            }

            set
            {
                // The comparison is strict: exactly 30 seconds throws and 31 seconds passes.
                // DefaultPerformanceCounterCadence differs, because it accepts exactly 30 seconds.
                Preconditions.IsTrue(value.TotalSeconds > 30.0, "MetricCadence needs to be greater than 30 seconds.");
                _metricCadence = value;
            }
        }

        /// <summary>
        /// Url of the collector to which the Logmanager will post Record events to.
        /// </summary>
        /// <exception cref="ArgumentNullException"><c>EventCollectorUri</c> is <c>null</c></exception>
        public Uri EventCollectorUri
        {
            get
            {
                return _collectorUrl;
            }

            set
            {
                // A null value throws, and the previous URL is kept.
                _collectorUrl = Preconditions.IsNotNull(value, "CollectorUrl mustn't be null");
            }
        }

        public bool EnableTelemetryUploaderMode { get; set; } = false;

        public SdkModeType TelemetrySdkModeType { get; set; } = SdkModeType.Normal;

        public RetryConfiguration RetryPolicy { get; set; } = new RetryConfiguration();

        public PerformanceCounterConfiguration PerformanceCounter { get; set; } = new PerformanceCounterConfiguration();

        public TransmissionConfiguration Transmission { get; set; } = new TransmissionConfiguration();

        /// <summary>
        /// <see cref="MemoryConfiguration"/> for memory usage SDK targets.
        /// </summary>
        public MemoryConfiguration Memory { get; set; } = new MemoryConfiguration();

        public AuthenticationConfiguration Authentication { get; set; } = new AuthenticationConfiguration();

        public DataPackageConfiguration DataPackage { get; set; } = new DataPackageConfiguration();

        /// <summary>
        /// These identifiers gets added as common extensions in all of the data points uploaded.
        /// </summary>
        private Dictionary<string, string> _identifiers;

        /// <summary>
        /// Settings store - underlying settings are stored within a Poco object and validated.
        /// </summary>
        /// <returns>A settings builder filled from this configuration.</returns>
        internal TelemetryManagerSettingsBuilder GetTMBuilderFromConfig()
        {
            // The constructor receives the tenant token and authentication first. MapAuthConfig
            // later replaces both with copies.
            TelemetryManagerSettingsBuilder builder = new TelemetryManagerSettingsBuilder(this.Source,
                this.Authentication.TenantToken,
                this.Authentication.AuthenticationSettings,
                null, null);
            builder.EnableTelemetryUploaderMode = this.EnableTelemetryUploaderMode;
            builder.TelemetrySdkModeType = this.TelemetrySdkModeType;
            // Map order matters. Transmission and retry values are written before the
            // uploader-mode step, which fills only values still unset.
            MapBasicConfigs(builder, this);
            MapRetryPolicies(builder, this.RetryPolicy);
            MapDataPackageConfigs(builder, this.DataPackage);
            MapPerformanceCounterConfig(builder, this.PerformanceCounter);
            MapTransmissionConfig(builder, this.Transmission);
            MapMemoryConfig(builder, this.Memory);
            MapAuthConfig(builder, this.Authentication);
            
            // This step must stay after every map step. If it ran earlier, the maps would
            // overwrite its defaults and its NO_AUTH authentication.
            if (EnableTelemetryUploaderMode)
            {
                CheckAndUpdateSettingsForPrioritzedTelemetryMode(builder);
            }

            return builder;
        }

        /// <summary>
        /// Settings that <see cref="LogManager"/> and <see cref="Logger"/> will be initialized with.
        /// </summary>
        public Dictionary<string, string> Identifiers
        {
            get
            {
                // This is null until set, and MapBasicConfigs skips identifiers in that case.
                return _identifiers;
            }

            set
            {
                // The dictionary must be non-null, hold at least one entry, and have no null or
                // empty key or value.
                Preconditions.IsNotNull(value, "Identifiers must be set");
                Preconditions.IsTrue(value.Any(), "No Identifiers provided");
                Preconditions.IsTrue(value.All((entry) => !string.IsNullOrEmpty(entry.Key) && !string.IsNullOrEmpty(entry.Value)), "Some Identifiers are empty or nulls");
                _identifiers = value;
            }
        }

        private static void CheckAndUpdateSettingsForPrioritzedTelemetryMode(TelemetryManagerSettingsBuilder builder)
        {
            // Only values still unset after the maps are filled, so explicit transmission or retry
            // settings are kept.
            if (!builder.WaitUntilNoRecordsTimeout.HasValue)
            {
                builder.WaitUntilNoRecordsTimeout = _telemetryUploaderModeWaitUntilNoRecordsTimeout;
            }

            if (!builder.ParallelSenderTasksNum.HasValue)
            {
                builder.ParallelSenderTasksNum = _telemetryUploaderModeParallelSenderTasksNum;
            }

            if (!builder.DequeueCount.HasValue)
            {
                builder.DequeueCount = _telemetryUploaderModeDeadLetterCount;
            }

            // Authentication is always overridden here, including keys the caller set.
            builder.AuthenticationSettings = AuthenticationConfiguration.HmacDisabledAuthenticationSettings;
        }

        private static void MapMemoryConfig(TelemetryManagerSettingsBuilder builder, MemoryConfiguration configuration)
        {
            // Each map step returns without changes when its section is null, so the builder keeps
            // its existing values.
            if (configuration == null)
            {
                return;
            }

            builder.DataPackageSizeLimitBytes = configuration.DataPackageSizeLimitBytes;
            builder.RecordsKeptInMemoryLimit = configuration.RecordsKeptInMemoryLimit;
            builder.PoolBuffers = configuration.PoolBuffers;
        }

        private static void MapAuthConfig(TelemetryManagerSettingsBuilder builder, AuthenticationConfiguration configuration)
        {
            if (configuration == null)
            {
                return;
            }
            // This reads AuthenticationSettings.ClientId and ClientKey, so AuthenticationSettings
            // must be non-null here. string.Copy gives the builder its own string instances.
            builder.TenantToken = string.Copy(configuration.TenantToken);
            builder.AuthenticationSettings = new AuthenticationSettings(
                    string.Copy(configuration.AuthenticationSettings.ClientId),
                    string.Copy(configuration.AuthenticationSettings.ClientKey));
        }

        private static void MapTransmissionConfig(TelemetryManagerSettingsBuilder builder, TransmissionConfiguration configuration)
        {
            if (configuration == null)
            {
                return;
            }
            builder.DisableMultiTenantRequests = configuration.DisableMultiTenantRequests;
            builder.EnableBeacons = configuration.EnableAutomatedTelemetry;
            // The value written here decides whether uploader mode's default of 10 senders
            // applies, because that default fills only a missing value.
            builder.ParallelSenderTasksNum = configuration.ParallelSenderTasksNum;
            builder.LimitingTraceLoggerCachingTime = configuration.LimitingTraceLoggerCachingTime;
            builder.WaitUntilNoRecordsCheckingInterval = configuration.WaitUntilNoRecordsCheckingInterval;
            builder.WaitUntilNoRecordsTimeout = configuration.WaitUntilNoRecordsTimeout;
            builder.CompressPackage = configuration.CompressPackage;
            builder.KpiCadence = configuration.KpiCadence;
        }

        private static void MapPerformanceCounterConfig(TelemetryManagerSettingsBuilder builder,
            PerformanceCounterConfiguration configuration)
        {
            if (configuration == null)
            {
                return;
            }
            builder.PerfCounterQueuePollingInterval = configuration.QueuePollingInterval;
            builder.StatsResetInterval = configuration.StatsResetInterval;
            builder.PerformanceCountersEnabled = configuration.Enabled;
            // string.Copy throws on null. CategoryName's setter never stores null, and
            // AdditionalPerformanceCounters' setter keeps the old value on null.
            builder.PerformanceCountersCategoryName = string.Copy(configuration.CategoryName);
            builder.AdditionalPerformanceCounters = string.Copy(configuration.AdditionalPerformanceCounters);
            builder.DefaultPerformanceCounterCadence = configuration.DefaultPerformanceCounterCadence;
        }

        private static void MapBasicConfigs(TelemetryManagerSettingsBuilder builder, LogConfiguration configuration)
        {
            if (configuration.EventCollectorUri != null)
            {
                // The URL is rebuilt from its string form, so the builder gets its own Uri
                // instance.
                builder.CollectorUrl = new Uri(string.Copy(configuration.EventCollectorUri.ToString()));
            }

            if (configuration.Source != null)
            {
                builder.Source = string.Copy(configuration.Source);
            }

            builder.MetricCadence = TimeSpan.FromTicks(configuration.MetricCadence.Ticks);

            if (configuration.Identifiers != null)
            {
                // The dictionary is created only when the builder has none, so identifiers already
                // present are kept.
                if (builder.Identifiers == null)
                {
                    builder.Identifiers = new Dictionary<string, string>();
                }

                foreach (var identifier in configuration.Identifiers)
                {
                    // Dictionary.Add throws on a key already present in builder.Identifiers.
                    builder.Identifiers.Add(string.Copy(identifier.Key), string.Copy(identifier.Value));
                }                
            }
        }

        private static void MapRetryPolicies(TelemetryManagerSettingsBuilder builder, RetryConfiguration configuration)
        {
            if (configuration == null)
            {
                return;
            }
            builder.MaxRetries = configuration.MaxRetries;
            // DequeueCount likewise decides whether uploader mode's default of 3 applies.
            builder.DequeueCount = configuration.DequeueCount;
            builder.MaxBackoffForSendingRetries = configuration.MaxBackoffForSendingRetries;
            builder.BaseBackoffForSendingRetries = configuration.BaseBackoffForSendingRetries;
        }

        private static void MapDataPackageConfigs(TelemetryManagerSettingsBuilder builder, DataPackageConfiguration configuration)
        {
            if (configuration == null)
            {
                return;
            }
            // Through the settings, this limit later sizes each pooled large buffer, for example 3
            // MB apiece.
            builder.CollectorRequestSizeLimitBytes = configuration.CollectorRequestSizeLimitBytes;
            builder.MaxRecordsInBatchNum = configuration.MaxRecordsInBatch;
            builder.DefaultBatchingWaitingThreshold = configuration.DefaultBatchingWaitingThreshold;
            builder.BatchingWaitingThresholdJitter = configuration.BatchingWaitingThresholdJitter;
            builder.BatchesNumWaitingForSendingToKeepBatching = configuration.BatchesNumWaitingForSendingToKeepBatching;
            builder.MaxRecordNumToDequeueAtOneTimeByBatcher = configuration.MaxRecordNumToDequeueAtOneTimeByBatcher;
            builder.SingleWaitingOnDequeueDurationWhenBatching = configuration.SingleWaitingOnDequeueDurationWhenBatching;
        }
    }
}
