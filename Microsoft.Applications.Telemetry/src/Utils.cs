using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Applications.Telemetry.External;
using Microsoft.Applications.Telemetry.Metrics;
using Microsoft.Applications.Telemetry.Metrics.Core;
using Microsoft.Applications.Telemetry.Settings;

// ReSharper disable once CheckNamespace
namespace Microsoft.Applications.Telemetry
{
    /*
     * Implementation details of the internal log manager.
     * 
     * This class covers:
     *  - High-level initialization ({@link InternalLogManager.GetLogger} and others)
     *  - Management of state between logger instantiations {@link _loggerDictionary}
     *  - and third-party lifecycle management logic ({@link FlushAndDisableLoggers}, {@link BackToUninitialized}) 
     */
    internal static class InternalLogManager
    {
        #region Initialization, settings

        /// <summary>
        /// Null until ConfigureMetricsAggregators runs, and reset to null by
        /// FlushAndDisposeHighLevelApis, which lets the aggregator be configured again.
        /// </summary>
        private static MetricsAggregatorBuilder _metricsAggregatorBuilder;
        private static TelemetryManagerSettings _settings;
        private static SemanticContext _semanticContext;
        /// <summary>
        /// Set by FlushAndDisableLoggers and read when GetLogger creates a logger, so loggers
        /// created after shutdown start disabled too.
        /// </summary>
        private static bool _disposed;

        /// <summary>
        /// GetLogger takes the read lock and Initialize takes the write lock. A logger cannot be
        /// created from the old settings while Initialize is pushing the new settings to the
        /// existing loggers.
        /// </summary>
        private static ReaderWriterLockSlim SettingsLock = new ReaderWriterLockSlim();

        public static ISemanticContext SemanticContext
        {
            get
            {
                // Throws until Initialize has finished.
                Preconditions.IsTrue(IsInitialized, "Telemetry Manager needs to be initialized to use the Logger.");
                return _semanticContext;
            }
        }

        public static MetricsAggregatorBuilder MetricsAggregatorBuilder
        {
            get
            {
                Preconditions.IsNotNull(_metricsAggregatorBuilder, "ConfigureMetricsAggregator needs to be called before MetricsAggregatorBuilder.");
                return _metricsAggregatorBuilder;
            }
        }

        internal static Guid ActionId
        {
            // Each thread has its own value, which is Guid.Empty until that thread sets it.
            get { return actionId.Value; }
            set { actionId.Value = value; }
        }

        internal static TelemetryManagerSettings Settings
        {
            get
            {
                Preconditions.IsTrue(IsInitialized, "Telemetry Manager needs to be initialized before getting settings.");
                return _settings;
            }
        }

        internal static bool IsInitialized { get; set; }

        public static ILogger GetLogger(string tenantToken = null, string source = null)
        {
            SettingsLock.EnterReadLock();
            try
            {
                string sourceForLogger;
                var isDefaultToken = false;
                if (string.IsNullOrEmpty(source))
                {
                    // Before Initialize, _settings is null and the logger gets an empty source.
                    sourceForLogger = _settings == null ? string.Empty : _settings.Source;
                }
                else
                {
                    sourceForLogger = source;
                }

                if (string.IsNullOrEmpty(tenantToken))
                {
                    isDefaultToken = true;
                }
                else
                {
                    // Tokens that differ only in case share one logger and are checked against the
                    // AST token set in lower case.
                    tenantToken = tenantToken.ToLower();
                }

                // The key is the lower-cased token plus the caller's source, not sourceForLogger.
                // A call with no token and no source uses the empty key, the same key that
                // SetDefaultLoggerForTesting overwrites. Under contention GetOrAdd may run the
                // factory more than once, but only one logger is stored and returned.
                return _loggerDictionary.GetOrAdd((tenantToken ?? string.Empty) + (source ?? string.Empty), t =>
                {
                    // The default token becomes null. Any other token must pass validation, or
                    // creation throws.
                    var logger = new InternalLogger(recordSink, _settings, sourceForLogger,
                        isDefaultToken ? null : Preconditions.IsValidToken(tenantToken, "The tenant token ({0}) is invalid.", tenantToken));
                    if (_disposed && !Constants.TenantTokens.ASTTenantTokensSet.Contains(tenantToken))
                    {
                        logger.LoggingEnabled = false;
                    }
                    return logger;
                });
            }
            finally
            {
                SettingsLock.ExitReadLock();
            }
        }

        public static void ConfigureMetricsAggregators(TimeSpan aggregationInterval, int mergeFactor = 1, MetricOptions defaultMetricOptions = null)
        {
            Preconditions.IsTrue(IsInitialized, "Telemetry Manager needs to be initialized before calling ConfigureMetricsAggregator.");
            // A second call throws until the builder is cleared by FlushAndDisableLoggers or
            // BackToUninitialized.
            Preconditions.IsNull(_metricsAggregatorBuilder, "ConfigureMetricsAggregator called twice.");

            _metricsAggregatorBuilder = new MetricsAggregatorBuilder(aggregationInterval, defaultMetricOptions ?? MetricOptions.Default());
            // The emitter factory ignores both the metric names and the options database.
            _metricsAggregatorBuilder.AddAggregatedMetricEmitter(
                (IEnumerable<string> allMetrics, IMetricOptionsDb optionsDb) => new AriaAggregatedMetricEmitter(null, null),
                mergeFactor);
        }

        internal static void Initialize(TelemetryManagerSettings settings)
        {
            SettingsLock.EnterWriteLock();
            try
            {
                _settings = Preconditions.IsNotNull(settings, "TelemetryManagerSettings is required.");

                // Loggers created before Initialize were built with null settings, so they receive
                // the new settings here.
                foreach (var logger in _loggerDictionary)
                {
                    ((InternalLogger) logger.Value).Settings = settings;
                }

                // Create the global chained semantic context
                _semanticContext = new SemanticContext(_settings, true);

                MetricsManager.Initialize(_settings.MetricCadence);
                // Set last, so the guarded getters only pass once the settings, the context and
                // the metrics manager are all in place.
                IsInitialized = true;
            }
            finally
            {
                SettingsLock.ExitWriteLock();
            }
        }

        public static void SetContext(string key, string value, PiiType piiKind = PiiType.None)
        {
            CustomProperties.SetProperty(key, value, piiKind);
        }

        public static void SetContext(string key, long value, PiiType piiKind = PiiType.None)
        {
            CustomProperties.SetProperty(key, value, piiKind);
        }
        public static void SetContext(string key, double value, PiiType piiKind = PiiType.None)
        {
            CustomProperties.SetProperty(key, value, piiKind);
        }
        public static void SetContext(string key, bool value, PiiType piiKind = PiiType.None)
        {
            CustomProperties.SetProperty(key, value, piiKind);
        }
        public static void SetContext(string key, DateTime value, PiiType piiKind = PiiType.None)
        {
            CustomProperties.SetProperty(key, value, piiKind);
        }
        public static void SetContext(string key, Guid value, PiiType piiKind = PiiType.None)
        {
            CustomProperties.SetProperty(key, value, piiKind);
        }

        /// <summary>
        /// Every entry is tagged PiiType.None. A null dictionary throws when the foreach runs.
        /// </summary>
        public static void SetContext(IDictionary<string, string> properties)
        {
            foreach (var kvp in properties)
            {
                SetContext(kvp.Key, kvp.Value, PiiType.None);
            }
        }
        #endregion

        #region StateManagement

        /// <summary>
        /// Provides an escape hatch for setting the default logger (mostly for testing purposes)
        /// </summary>
        internal static void SetDefaultLoggerForTesting(ILogger logger)
        {
            _loggerDictionary[string.Empty] = logger;
        }

        /*
         * Stops the high-level APIs and disables all loggers except those of the AST tenant tokens.
         */
        internal static void FlushAndDisableLoggers()
        {
            FlushAndDisposeHighLevelApis();
            // Set before the loop, so a logger added during the loop is either disabled here or
            // created disabled by GetLogger.
            _disposed = true;

            foreach (var logger in _loggerDictionary)
            {
                if (!Constants.TenantTokens.ASTTenantTokensSet.Any(t => logger.Key.StartsWith(t, StringComparison.Ordinal)))
                {
                    ((InternalLogger) logger.Value).LoggingEnabled = false;
                }
            }
        }

        /**
            Exposed for testing -- To reset the state of {@link InternalLogManager} to its prior to execution state, this method can be called to release any
            loggers (in a mostly dispose-like flow), return to the initial uninitialized state,
            and reset the static state (for {@link TenantTokenInitId} and {@link TenantTokenSequence}
            as well as start afresh the loggerDictionary, {@link IsInitialized} flag and the settings.
         */
        internal static void BackToUninitialized()
        {
            FlushAndDisposeHighLevelApis();

            _settings = null;
            IsInitialized = false;
            _disposed = false;
            // Replaced rather than cleared, so earlier loggers keep no entry in the new
            // dictionaries.
            _loggerDictionary = new ConcurrentDictionary<string, ILogger>();
            TenantTokenInitId = new ConcurrentDictionary<string, string>();
            TenantTokenSequence = new ConcurrentDictionary<string, ulong>();
            CustomProperties = new EventProperties();
            SettingsLock = new ReaderWriterLockSlim();

            // Ensure that we also forget anything thats setup in the MetricsManager
            MetricsManager.BackToUninitialized();
        }

        private static void FlushAndDisposeHighLevelApis()
        {
            if (_metricsAggregatorBuilder != null)
            {
                // Stop is only called when emitting has begun.
                if (_metricsAggregatorBuilder.EmittingStarted)
                {
                    _metricsAggregatorBuilder.Stop();
                }
                _metricsAggregatorBuilder = null;
            }
        }

        /*
         * In memory store for the loggers setup so far 
         */
        private static ConcurrentDictionary<string, ILogger> _loggerDictionary = new ConcurrentDictionary<string, ILogger>();
        /*
         * A per token field for "InitId" one-to-many
         */
        internal static ConcurrentDictionary<string, string> TenantTokenInitId = new ConcurrentDictionary<string, string>();
        /*
         * A per token field for "Sequence" -- one-to-many
         */
        internal static ConcurrentDictionary<string, ulong> TenantTokenSequence = new ConcurrentDictionary<string, ulong>();

        /*
         * EventProperties that apply to all events, irrespective of what logger (and in the case of semantic context, evenly which tenant token,
         * the events are being sent to.
         */
	    internal static EventProperties CustomProperties = new EventProperties();

        /*
         * Initializing record sink to provide InternalLogger an empty record sink.
         */
        internal static IRecordSink recordSink = new RecordSink();

        /*
         * Per-thread action id.
         */
        internal static ThreadLocal<Guid> actionId = new ThreadLocal<Guid>(() => default(Guid));
        #endregion 
    }
}
