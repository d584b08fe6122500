/*
 * Holds one telemetry manager for the whole process behind static methods. Initialize runs under
 * InitDestroyLock and creates a DBATelemetryManager or a TelemetryManager depending on the SDK
 * mode. It caches the manager's events and settings, may start an internal KPI aggregator, and
 * registers a ProcessExit handler. Send methods hold the read lock of a ReaderWriterLockSlim, so
 * they can run at the same time, while FlushAndDispose takes the write lock to dispose and clear
 * the manager. The expected order is Initialize once, then sends and queries, then
 * FlushAndDispose; BackToUninitialized resets the state so Initialize can run again.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Applications.Telemetry.Constants;
using Microsoft.Applications.Telemetry.DataModels;
using Microsoft.Applications.Telemetry.Events;
using Microsoft.Applications.Telemetry.External;
using Microsoft.Applications.Telemetry.Metrics;
using Microsoft.Applications.Telemetry.Metrics.Core;
using Microsoft.Applications.Telemetry.Settings;

namespace Microsoft.Applications.Telemetry
{
    internal static class StaticTelemetryManager
    {
        /// <summary>
        /// Serializes Initialize, FlushAndDispose and BackToUninitialized. It is taken again,
        /// reentrantly, when BackToUninitialized calls FlushAndDispose.
        /// </summary>
        private static readonly object InitDestroyLock = new object();
        /// <summary>
        /// Guards _telemetryManager: send methods take it as readers, and creating or disposing the
        /// manager takes it as writer.
        /// </summary>
        private static readonly ReaderWriterLockSlim _telemetryManagerLock = new ReaderWriterLockSlim();

        private static ITelemetryManager _telemetryManager = null;

        /// <summary>
        /// Volatile so the send paths can check it without taking a lock.
        /// </summary>
        private static volatile bool _disposingStarted = false;
        /// <summary>
        /// Starts in throw mode. The ProcessExit handler switches it to silent so late calls become
        /// no-ops.
        /// </summary>
        private static volatile BehaviorAfterDispose _behaviorAfterDispose = BehaviorAfterDispose.ThrowExceptionsAfterDispose;
        internal static bool Initialized { get; private set; }

        private static TelemetryManagerSettings _settings;
        private static TelemetryManagerEvents _internalEvents;
        private static TelemetryEvents _publicEvents;

        // Internal KPIs

        private static MetricsAggregatorBuilder _ariaKPIMetricsAggregatorBuilder;


        /// <summary>
        /// Null unless KPIs were started. UpdateMetricForIntenalKPI checks for null before using
        /// it.
        /// </summary>
        internal static IMetricsAggregator<TelemetryManagerMetrics> AriaKPIMetricsAggregator;

        public static void Initialize(TelemetryManagerSettings settings, TelemetryManagerType type = TelemetryManagerType.NotSpecified)
        {
            lock (InitDestroyLock)
            {
                Preconditions.IsNotNull(settings, "Settings should not be null!");
                // Initialize is one-shot, and it is rejected once disposal has begun unless
                // BackToUninitialized ran in between.
                Preconditions.IsTrue(!Initialized, "Initialize called the second time!");
                Preconditions.IsTrue(!_disposingStarted, "Initialize called after call to FlushAndDispose!");
                _telemetryManagerLock.EnterWriteLock();
                try
                {
                    if (settings.TelemetrySdkModeType == SdkModeType.DataBusAgent)
                    {
                        _telemetryManager = new DBATelemetryManager(settings);
                    }
                    else
                    {
                        _telemetryManager = new TelemetryManager(settings);
                    }

                    // Cached so the getters can return these values without taking the lock.
                    _publicEvents = _telemetryManager.GetTelemetryEvents();
                    _internalEvents = _telemetryManager.GetTelemetryManagerEvents();
                    _settings = _telemetryManager.Settings;
                    InternalLogManager.Initialize(_settings);

                    // An infinite KpiCadence turns the internal KPI aggregator off.
                    if (_settings.KpiCadence != Timeout.InfiniteTimeSpan)
                    {
                        InitializeInternalKPIs(type);
                    } 
                    AppDomain.CurrentDomain.ProcessExit += FlushAndDisposeProcessExitHandler;
                }
                finally
                {
                    _telemetryManagerLock.ExitWriteLock();
                }
                // Set only after every step succeeded; if a step throws, Initialized stays false.
                Initialized = true;
            }
        }


        public static void SendRecord(Record record)
        {
            // In silent mode after dispose this assertion passes, and the flag check below turns
            // the call into a no-op.
            AssertIsRunningOrSilentModeEnabled(nameof(SendRecord));
            if (!_disposingStarted)
            {
                _telemetryManagerLock.EnterReadLock();
                try
                {
                    // FlushAndDispose can finish between the flag check and taking the read lock,
                    // so the manager is checked for null again under the lock.
                    if (_telemetryManager != null)
                    {
                        _telemetryManager.SendRecord(record);
                    }
                }
                finally
                {
                    _telemetryManagerLock.ExitReadLock();
                }
            }
        }

        public static void SendRecords(IEnumerable<Record> records)
        {
            AssertIsRunningOrSilentModeEnabled(nameof(SendRecords));
            if (!_disposingStarted)
            {
                _telemetryManagerLock.EnterReadLock();
                try
                {
                    if (_telemetryManager != null)
                    {
                        _telemetryManager.SendRecords(records);
                    }
                }
                finally
                {
                    _telemetryManagerLock.ExitReadLock();
                }
            }
        }

        internal static void SendRecordWithToken(Record record, string tenantToken)
        {
            // Failures are reported under the SendRecord name.
            AssertIsRunningOrSilentModeEnabled(nameof(SendRecord));
            if (!_disposingStarted)
            {
                _telemetryManagerLock.EnterReadLock();
                try
                {
                    if (_telemetryManager != null)
                    {
                        _telemetryManager.SendRecordWithToken(record, tenantToken);
                    }
                }
                finally
                {
                    _telemetryManagerLock.ExitReadLock();
                }
            }
        }

        internal static void SendRecordsWithToken(IEnumerable<Record> records, string tenantToken)
        {
            AssertIsRunningOrSilentModeEnabled(nameof(SendRecords));
            if (!_disposingStarted)
            {
                _telemetryManagerLock.EnterReadLock();
                try
                {
                    if (_telemetryManager != null)
                    {
                        _telemetryManager.SendRecordsWithToken(records,tenantToken);
                    }
                }
                finally
                {
                    _telemetryManagerLock.ExitReadLock();
                }
            }
        }

        public static TelemetryManagerEvents GetTelemetryManagerEvents()
        {
            AssertIsRunningOrSilentModeEnabled(nameof(GetTelemetryManagerEvents));
            // Returns the cached value without taking a lock.
            return _internalEvents;
        }

        public static TelemetryEvents GetTelemetryEvents()
        {
            AssertIsRunningOrSilentModeEnabled(nameof(GetTelemetryEvents));
            return _publicEvents;
        }

        public static void FlushAndDispose(BehaviorAfterDispose behaviorAfterDispose)
        {
            lock (InitDestroyLock)
            {
                // Repeated calls do nothing, so an explicit call followed by the ProcessExit
                // handler disposes only once.
                if (!_disposingStarted)
                {
                    InternalLogManager.FlushAndDisableLoggers();
                    // Waiting for pending records and stopping KPIs happen only when a KPI
                    // aggregator was started.
                    if (_telemetryManager != null && _ariaKPIMetricsAggregatorBuilder != null)
                    {
                        _telemetryManager.WaitUntilAllRecordsAreSent();
                        FlushAndDisposeKPIs();
                    }

                    // The behavior is stored before the flag is raised, so the assertions read the
                    // new mode as soon as they see disposal has started.
                    _behaviorAfterDispose = behaviorAfterDispose;
                    _disposingStarted = true;

                    // If Initialize never ran there is nothing to dispose, but the flag stays set,
                    // so a later Initialize is rejected.
                    if (Initialized)
                    {
                        // The write lock waits for in-flight sends holding the read lock before
                        // the manager is disposed.
                        _telemetryManagerLock.EnterWriteLock();
                        try
                        {
                            _telemetryManager.Dispose();
                            _telemetryManager = null;
                        }
                        finally
                        {
                            _telemetryManagerLock.ExitWriteLock();
                        }
                    }
                }
            }
        }

        public static TelemetryManagerSettings GetImmutableTelemetryManagerSettings()
        {
            AssertIsRunningOrSilentModeEnabled(nameof(GetImmutableTelemetryManagerSettings));
            return _settings;
        }

        public static void InstallPerformanceCounterCategory(string categoryName = "TelemetryManager")
        {
            // Must be called before Initialize.
            Preconditions.IsTrue(!Initialized, "InstallPerformanceCounterCategory must be called before calling Initialize()");
            TelemetryManager.InstallPerformanceCounterCategory(categoryName);
        }

        public static ITelemetryManager GetInstanceForDependencyInjection()
        {
            AssertIsRunningOrSilentModeEnabled(nameof(GetInstanceForDependencyInjection));
            // Returns the manager itself, which is null after dispose in silent mode.
            return _telemetryManager;
        }

        public static void Flush()
        {
            AssertIsRunningOrSilentModeEnabled(nameof(Flush));
            // Takes no lock; the null-conditional call covers a manager that was already cleared.
            _telemetryManager?.WaitUntilAllRecordsAreSent();
        }

        internal static void BackToUninitialized()
        {
            lock (InitDestroyLock)
            {
                if (!_disposingStarted)
                {
                    // Runs the full disposal first if it has not happened yet; the preconditions
                    // below then confirm it did.
                    FlushAndDispose(BehaviorAfterDispose.ThrowExceptionsAfterDispose);
                }
                Preconditions.IsTrue(_disposingStarted, "FlushAndDispose() doesn't work?");
                Preconditions.IsNull(_telemetryManager, "FlushAndDispose() doesn't work?");

                // Clearing these flags is what lets Initialize succeed again.
                _disposingStarted = false;
                Initialized = false;
                _internalEvents = null;
                _settings = null;
                InternalLogManager.BackToUninitialized();
                _behaviorAfterDispose = BehaviorAfterDispose.ThrowExceptionsAfterDispose;
            }
        }

        internal static void UpdateMetricForIntenalKPI(TelemetryManagerMetrics metric, long value = 1)
        {
            // Does nothing when KPIs were never started or were already stopped.
            AriaKPIMetricsAggregator?.PushMetric(metric, value);
        }

        private static void FlushAndDisposeProcessExitHandler(object sender, EventArgs e)
        {
            // Silent mode stops calls that arrive during process shutdown from throwing.
            FlushAndDispose(BehaviorAfterDispose.SilentlyIgnoreExceptionsAfterDispose);
        }

        private static void FlushAndDisposeKPIs()
        {
            _ariaKPIMetricsAggregatorBuilder.Stop();
            _ariaKPIMetricsAggregatorBuilder = null;
            AriaKPIMetricsAggregator = null;
        }

        private static void InitializeInternalKPIs(TelemetryManagerType type)
        {
            string tenantToken = null;
            // A tenant token is chosen only for the production or integration default collector
            // URLs. Any other URL returns without starting KPIs. An unmatched type leaves the
            // token null, but the aggregator is still built.
            if (_settings.CollectorUrl == TelemetryManagerSettings.DefaultCollectorUrlInProduction)
            {
                switch (type)
                {
                    case TelemetryManagerType.Azure:
                        tenantToken = "AZURE_PROD_TENANT_TOKEN";
                        break;
                    case TelemetryManagerType.Desktop:
                        tenantToken = "DESKTOP_PROD_TENANT_TOKEN";
                        break;
                    case TelemetryManagerType.Server:
                        tenantToken = "SERVER_PROD_TENANT_TOKEN";
                        break;
                }
            }
            else if (_settings.CollectorUrl == TelemetryManagerSettings.DefaultCollectorUrlInIntegration)
            {
                switch (type)
                {
                    case TelemetryManagerType.Azure:
                        tenantToken = "AZURE_INT_TENANT_TOKEN";
                        break;
                    case TelemetryManagerType.Desktop:
                        tenantToken = "DESKTOP_INT_TENANT_TOKEN";
                        break;
                    case TelemetryManagerType.Server:
                        tenantToken = "SERVER_INT_TENANT_TOKEN";
                        break;
                }
            }
            else
            {
                return;
            }

            //retrieving come tenant info
            int index = _settings.TenantToken.IndexOf("-", StringComparison.Ordinal);
            string tenant = "";
            if (index > 0)
            {
                tenant = _settings.TenantToken.Substring(0, index);
            }

            var properties =
                new EventProperties(
                    "AstAggregatedMetricKpi",
                    new Dictionary<string, string> { { "TenantId", tenant } });

            // The aggregator emits on the KpiCadence interval through an emitter created with the
            // chosen token and these properties.
            _ariaKPIMetricsAggregatorBuilder = new MetricsAggregatorBuilder(_settings.KpiCadence, MetricOptions.Default());
            _ariaKPIMetricsAggregatorBuilder.AddAggregatedMetricEmitter(
                            (allMetrics, optionsDb) => new AriaAggregatedMetricEmitter(tenantToken, properties), 1);

            // Metric names come from the TelemetryManagerMetrics enum, prefixed with "AST_".
            _ariaKPIMetricsAggregatorBuilder.RegisterEnumBasedMetrics<TelemetryManagerMetrics>("AST_");
            AriaKPIMetricsAggregator = _ariaKPIMetricsAggregatorBuilder.Build<TelemetryManagerMetrics>();
            // Start is called after Build, once the aggregator instance is published in
            // AriaKPIMetricsAggregator.
            _ariaKPIMetricsAggregatorBuilder.Start();
        }

        private static void AssertIsRunningOrSilentModeEnabled(string operation)
        {
            // Being initialized is always required. Being before dispose is checked only in throw
            // mode.
            Preconditions.IsTrue(
                Initialized,
                "{0} must be called after calling Initialize()",
                operation);
            if (_behaviorAfterDispose == BehaviorAfterDispose.ThrowExceptionsAfterDispose)
            {
                Preconditions.IsTrue(
                    !_disposingStarted,
                    "{0} must be called before calling to FlushAndDispose()",
                    operation);
            }
        }
    }
}
