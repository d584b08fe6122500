namespace Microsoft.Applications.Telemetry.Desktop
{
    using System.Collections.Generic;
    using Microsoft.Applications.Telemetry.Events;
    using Microsoft.Applications.Telemetry.Metrics.Core;

    /// <summary>
    /// LogManager class class that provides static APIs for logging
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// Gets the running instance of the semantic context
        /// </summary>
        public static ISemanticContext SemanticContext => InternalLogManager.SemanticContext;

        /// <summary>
        /// Observability methods for metric levels
        /// </summary>
        public static class Metrics
        {
            /// <summary>
            /// Gets MetricsAggregator builder which can be used for advanced configuration
            /// </summary>
            public static MetricsAggregatorBuilder AggregatorBuilder => InternalLogManager.MetricsAggregatorBuilder;

            /// <summary>
            /// Configure Metrics APIs
            /// </summary>
            /// <param name="aggregationInterval">The timespan in between consecutive aggregation cycles.</param>
            /// <param name="mergeFactor">Number of aggregators that should be merged to form one. Ex: given mergeFactor = 2, interval = 1 hr, snapCount = 24,  1 aggregator will be created for 2 consecutive hours and have 12 snaps in 24 hour period.</param>
            /// <param name="defaultMetricOptions">The default MetricOptions(snap count, Collection method and dimensions and snap event processor )</param>
            public static void ConfigureAggregators(System.TimeSpan aggregationInterval, int mergeFactor = 1, MetricOptions defaultMetricOptions = null)
            {
                // mergeFactor defaults to 1, giving one aggregator per interval. With a 1 hr
                // interval, mergeFactor 3 and snapCount 24, one aggregator spans 3 hours and takes
                // 8 snaps over 24 hours (24 / 3).
                InternalLogManager.ConfigureMetricsAggregators(aggregationInterval, mergeFactor, defaultMetricOptions);
            }
        }

        /// <summary>
        /// Initializes logging with the specified tenant token and auto generated source name. The source name will be a concatenation of exe and dll names of this library.
        /// </summary>
        /// <param name="tenantToken">Tenant token for logging.</param>
        /// <returns>An instance of ILogger which can be used by callers for logging events.</returns>
        public static ILogger Initialize(string tenantToken)
        {
            // A null configuration makes the other overload build a default LogConfiguration.
            return Initialize(tenantToken, null);
        }

        /// <summary>
        /// Initializes LogManager  with the specified arguments.
        /// </summary>
        /// <param name="tenantToken">Tenant token for logging.</param>
        /// <param name="configuration">Log Configuration; if this value is null, we use default configuration.</param>
        /// <returns></returns>
        public static ILogger Initialize(string tenantToken, LogConfiguration configuration)
        {
            // Only a null configuration is replaced. A caller's object is changed in place: its
            // Authentication, TenantToken and AuthenticationSettings are written below, and the
            // caller sees those changes afterwards.
            if (configuration == null)
            {
                configuration = new LogConfiguration();
            }

            if (configuration.Authentication == null)
            {
                configuration.Authentication = new AuthenticationConfiguration();
            }

            // The argument always overwrites any TenantToken already on the configuration, even
            // when the argument is null.
            configuration.Authentication.TenantToken = tenantToken;

            // Caller-supplied authentication settings are kept. Defaults fill in only a missing
            // value.
            if (configuration.Authentication.AuthenticationSettings == null)
            {
                configuration.Authentication.AuthenticationSettings = DesktopTelemetryManager.GetDefaultAuthenticationSettings();
            }

            // Must come after the authentication fields are filled, because the settings builder
            // is derived from the configuration here. AdvancedInitialize also appends the auto
            // identifiers and sets up beacons.
            DesktopTelemetryManager.AdvancedInitialize(configuration.GetTMBuilderFromConfig());

            // Return the logger because it can still be used, even if logging is not enabled.
            return InternalLogManager.GetLogger(null, null);
        }

        /// <summary>
        /// This method creates a new logger for given tenant token and source
        /// </summary>
        /// <param name="tenantToken">tenant token</param>
        /// <param name="source">event source (AKA event name)</param>
        /// <returns>new ILogger instance</returns>
        public static ILogger GetLogger(string tenantToken = null, string source = null)
        {
            // Both arguments default to null. Initialize returns the logger from this same call
            // with both arguments null.
            return InternalLogManager.GetLogger(tenantToken, source);
        }

        /// <summary>
        /// Gets the execution scoped telemetry events object.
        /// </summary>
        /// <returns>The telemetry execution scoped events object.</returns>
        public static TelemetryEvents GetTelemetryEvents()
        {
            return StaticTelemetryManager.GetTelemetryEvents();
        }

        /// <summary>
        /// This method sets context with string value
        /// </summary>
        /// <param name="key">context name</param>
        /// <param name="value">context value</param>
        /// <param name="piiKind">PII type for this context</param>
        public static void SetContext(string key, string value, PiiType piiKind = PiiType.None)
        {
            // Every SetContext overload forwards the PII kind. It defaults to None, so a value is
            // sent unmarked unless a kind is given.
            InternalLogManager.SetContext(key, value, piiKind);
        }

        /// <summary>
        /// This method sets context with int value
        /// </summary>
        /// <param name="key">context name</param>
        /// <param name="value">context value</param>
        /// <param name="piiKind">PII type for this context</param>
        public static void SetContext(string key, long value, PiiType piiKind = PiiType.None)
        {
            InternalLogManager.SetContext(key, value, piiKind);
        }

        /// <summary>
        /// This method sets context with double value
        /// </summary>
        /// <param name="key">context name</param>
        /// <param name="value">context value</param>
        /// <param name="piiKind">PII type for this context</param>
        public static void SetContext(string key, double value, PiiType piiKind = PiiType.None)
        {
            InternalLogManager.SetContext(key, value, piiKind);
        }

        /// <summary>
        /// This method sets context with bool value
        /// </summary>
        /// <param name="key">context name</param>
        /// <param name="value">context value</param>
        /// <param name="piiKind">PII type for this context</param>
        public static void SetContext(string key, bool value, PiiType piiKind = PiiType.None)
        {
            InternalLogManager.SetContext(key, value, piiKind);
        }

        /// <summary>
        /// This method sets context with DateTime value
        /// </summary>
        /// <param name="key">context name</param>
        /// <param name="value">context value</param>
        /// <param name="piiKind">PII type for this context</param>
        public static void SetContext(string key, System.DateTime value, PiiType piiKind = PiiType.None)
        {
            InternalLogManager.SetContext(key, value, piiKind);
        }

        /// <summary>
        /// This method sets context with Guid value
        /// </summary>
        /// <param name="key">context name</param>
        /// <param name="value">context value</param>
        /// <param name="piiKind">PII type for this context</param>
        public static void SetContext(string key, System.Guid value, PiiType piiKind = PiiType.None)
        {
            InternalLogManager.SetContext(key, value, piiKind);
        }

        /// <summary>
        /// This method sets context with dictionary of string with string keys and values
        /// </summary>
        /// <param name="properties">properties object</param>
        public static void SetContext(IDictionary<string, string> properties)
        {
            // The dictionary overload takes no PII kind.
            InternalLogManager.SetContext(properties);
        }

        /// <summary>
        /// This method has been deprecated. Use the FlushAndTeardown() method instead.
        /// </summary>
        public static void Flush()
        {
            // Forwards to StaticTelemetryManager.Flush, not to FlushAndDispose.
            StaticTelemetryManager.Flush();
        }

        /// <summary>
        /// Attempt to flush all Aria events synchronously, then dispose.
        /// </summary>
        /// <remarks>
        /// If all requests complete successfully and behaviorAfterDispose is not set, after this method returns:
        ///     - the Aria C# API will no longer accept or upload any events. UploadContext instances cease to work. Reset is required.
        ///     - logging with a trace listener will fail silently - no events will get logged, and sendcorrelationinformation will not work.
        /// If behaviorAfterDispose is BehaviorBackToUninitialized:
        ///     - Will essentially clean up the logging library into a state where it is almost as if it was just initialized. Only the Aria TenantToken is retained.
        ///     - Do not call this after making direct calls to tm.SetContext. Direct calls to tm.SetContext will be erased. Use the LogManager.SetContext calls if continual setContext usage is required.
        /// If any requests fail or timeout, this method will return soon after the first failure. The Aria APIs will still work, but not all events may have been transmitted.
        /// </remarks>
        /// <param name="behaviorAfterDispose">A behavior option which changes the default behavior of this API.</param>
        public static void FlushAndTearDown(BehaviorAfterDispose behaviorAfterDispose = BehaviorAfterDispose.Default)
        {
            // This path calls only StaticTelemetryManager.FlushAndDispose. It does not touch
            // BeaconSystemListener, unlike BackToUnInitialized below.
            DesktopTelemetryManager.FlushAndDispose(behaviorAfterDispose);
        }

        /// <summary>
        /// Securely Get ITelemetry Manager for backward Compatibility.
        /// </summary>
        /// <returns>The telemetry manager instance.</returns>
        [System.Obsolete]
        public static ITelemetryManager GetTelemetryManagerForBackwardCompatibility()
        {
            // Returns the same accessor used for dependency injection.
            return DesktopTelemetryManager.GetInstanceForDependencyInjection();
        }

        /// <summary>
        /// Internal method to move SDK back to uninitialized state
        /// This will be used by TestSupport class only
        /// </summary>
        internal static void BackToUnInitialized()
        {
            // Goes through DesktopTelemetryManager so the beacon listener is disposed before the
            // core manager is reset.
            DesktopTelemetryManager.BackToUninitialized();
        }
    }
}
