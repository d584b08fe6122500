#pragma warning disable 1587
/// <summary>
/// TelemetryManager is the main class that clients can use to interact with the telemetry module.
/// Please refer to inline documentation and product documentation for using this class.
/// </summary>
#pragma warning restore 1587

namespace Microsoft.Applications.Telemetry.Desktop
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Microsoft.Applications.Telemetry.Constants;
    using Microsoft.Applications.Telemetry.DataModels;
    using Microsoft.Applications.Telemetry.Events;
    using Microsoft.Applications.Telemetry.External;
    using Microsoft.Applications.Telemetry.Models;
    using Microsoft.Applications.Telemetry.Settings;

    /// <summary>
    /// TelemetryManager is the main class that clients can use to interact with the telemetry module.
    /// </summary>
    internal static class DesktopTelemetryManager
    {
        #region Private Variables

        /// <summary>
        /// This list contains performance counters we need to monitor out of the box on Windows
        /// </summary>
        internal static readonly List<string> DefaultPerfCounters = new List<string>() { @"\Processor(_Total)\% Processor Time", @"\Memory\Available MBytes", @"\Process(_Total)\Private Bytes" };

        /// <summary>
        /// A system listener that will periodically collect performance counters for Core SDK itself.
        /// This listener will be initialized when the SDK itself is initialized.
        /// This listener will be intentionally be kept alive till the lifetime of the SDK. 
        /// </summary>
        internal static SystemListener BeaconSystemListener = null;

        #endregion
        #region Public Methods
#pragma warning disable 1587
        /// <summary>
        /// Initializes TelemetryManager for the first time.
        /// Once TelemetryManager is initialized, following methods can be called:
        /// 1. LogEvent: to log an event to Aria Backend.
        /// 2. Flush/Flush(DateTime): to send events being buffered to the backend. (sending events is async process)
        /// 3. StartTrace\StopTrace methods to start/stop network trace.
        /// 
        /// null can also be passed as collectorUri to use the default Aria collector url.
        /// </summary>
        /// <param name="source">Source of telemetry events. (Any event generated via this instance of Telemetry Manager will have its source set to this source)</param>
        /// <param name="collectorUri">Collector Uri, not used from desktop client version 5.12.2. Telemetry will always use a endpoint set by the service.</param>
        /// <param name="additionalIdentifiers">Auto identifiers are automatically added by this section. Any additional identifiers can be specified by the developer here.</param>
        public static void Initialize(string source, Uri collectorUri = null, Dictionary<string, string> additionalIdentifiers = null)
        {
            // Auto identifiers are merged before Build, so the built settings already carry the
            // library identifiers. This overload takes no tenant token.
            TelemetryManagerSettingsBuilder tmb = new TelemetryManagerSettingsBuilder(source, GetDefaultAuthenticationSettings(), collectorUri, AppendAutoIdentifiers(additionalIdentifiers));
            StaticTelemetryManager.Initialize(tmb.Build(), TelemetryManagerType.Desktop);
            // SetupBeacons reads the settings back from StaticTelemetryManager, so it must run
            // after Initialize.
            SetupBeacons();
        }
#pragma warning restore 1587

        /// <summary>
        /// Initializes TelemetryManager for the first time.
        /// Once TelemetryManager is initialized, following methods can be called:
        /// 1. LogEvent: to log an event to Aria Backend.
        /// 2. Flush/Flush(DateTime): to send events being buffered to the backend. (sending events is async process)
        /// 3. StartTrace\StopTrace methods to start/stop network trace.
        /// 
        /// null can also be passed as collectorUri to use the default Aria collector url.
        /// </summary>
        /// <param name="source">Source of telemetry events. (Any event generated via this instance of Telemetry Manager will have its source set to this source)</param>
        /// <param name="tenantToken">Your Aria tenant token</param>
        /// <param name="collectorUri">Collector Uri, not used from desktop client version 5.12.2. Telemetry will always use a endpoint set by the service.</param>
        /// <param name="additionalIdentifiers">Auto identifiers are automatically added by this section. Any additional identifiers can be specified by the developer here.</param>
        public static void Initialize(string source, string tenantToken, Uri collectorUri = null, Dictionary<string, string> additionalIdentifiers = null)
        {
            // Same sequence as the overload above, with the tenant token added.
            TelemetryManagerSettingsBuilder tmb = new TelemetryManagerSettingsBuilder(source, tenantToken, GetDefaultAuthenticationSettings(), collectorUri, AppendAutoIdentifiers(additionalIdentifiers));
            StaticTelemetryManager.Initialize(tmb.Build(), TelemetryManagerType.Desktop);
            SetupBeacons();
        }

        /// <summary>
        /// Initializes TelemetryManager for the first time.
        ///
        /// Once TelemetryManager is initialized, following methods can be called:
        ///
        ///     1. LogEvent: to log an event to Aria Backend.
        ///     2. Flush/Flush(DateTime): to send events being buffered to the backend. (sending events is async process)
        ///     3. StartTrace\StopTrace methods to start/stop network trace.
        ///
        /// Note: Any TelemetryManagerSettingsBuilder property defined as ReadOnly will be ignored.
        /// </summary>
        /// <param name="settingsBuilder">a mutable settings object to be used for initialization</param>
        /// <remarks>Thread safe: Yes, but TenantToken and source must be set before multiple threads use this method or else the results are indeterminate.</remarks>
        public static void AdvancedInitialize(TelemetryManagerSettingsBuilder settingsBuilder)
        {
            // Fails on a null builder before the builder is touched.
            Preconditions.IsNotNull(settingsBuilder, "The TelemetryManagerSettingsBuilder passed into DesktopTelemetryManager.AdvancedInitialize is null.");

            // The caller's builder is changed: its Identifiers property is replaced with the
            // merged result. A builder reused later still holds the auto identifiers.
            settingsBuilder.Identifiers = AppendAutoIdentifiers(settingsBuilder.Identifiers);

            // Build must follow the merge, or the immutable settings would lack the auto
            // identifiers.
            StaticTelemetryManager.Initialize(settingsBuilder.Build(), TelemetryManagerType.Desktop);
            // Must follow Initialize, because beacon setup reads the initialized settings.
            SetupBeacons();
        }

        /// <summary>
        /// Returns the default authentication settings.
        /// </summary>
        /// <returns>An authenticaiton settings object that is instantiated with default persistent library values.</returns>
        public static AuthenticationSettings GetDefaultAuthenticationSettings()
        {
            // A new object is returned on every call. LogManager and AriaTraceListener can
            // therefore each receive their own instance rather than a shared one.
            return new AuthenticationSettings(
                "DesktopCSharpLibrary",
                "YOUR_APP_SECRET");
        }

        /// <summary>
        /// Used to queue a telemetry record to be sent asynchronously.
        /// </summary>
        /// <param name="record">The record</param>
        public static void SendRecord(Record record)
        {
            StaticTelemetryManager.SendRecord(record);
        }

        /// <summary>
        /// Used to queue telemetry records to be sent asynchronously.
        /// </summary>
        /// <param name="records">The records</param>
        public static void SendRecords(IEnumerable<Record> records)
        {
            StaticTelemetryManager.SendRecords(records);
        }

        /// <summary>
        /// This method returns an immutable Telemetry Manager Configuration object
        /// </summary>
        /// <remarks>Thread safe: Yes.</remarks>
        /// <returns>Telemetry Manager Immutable Configuration</returns>
        public static TelemetryManagerSettings GetImmutableTelemetryManagerSettings()
        {
            return StaticTelemetryManager.GetImmutableTelemetryManagerSettings();
        }

        /// <summary>
        /// This method generates performance counter usage and telemetry loss statistics
        /// </summary>
        /// <returns>Telemetry Manager Events bundled per execution scope</returns>
        /// <remarks>Thread safe: Yes.</remarks>
        public static TelemetryManagerEvents GetTelemetryManagerEvents()
        {
            return StaticTelemetryManager.GetTelemetryManagerEvents();
        }

        /// <summary>
        /// Install Telemetry performance counters on the current computer for event count and data loss.
        /// Note: This API might not do anything for some platforms where installing performance counters is not supported.
        /// </summary>
        /// <param name="categoryName">Category name for performance counters</param>
        /// <remarks>Must be called with admin privileges! (Not Thread safe)</remarks>
        public static void InstallPerformanceCounterCategory(string categoryName = "TelemetryManager")
        {
            StaticTelemetryManager.InstallPerformanceCounterCategory(categoryName);
        }

        /// <summary>
        /// Securely Get ITelemetry Manager for dependency injection .
        /// </summary>
        /// <returns>Telemetry Manager instance</returns>
        public static ITelemetryManager GetInstanceForDependencyInjection()
        {
            return StaticTelemetryManager.GetInstanceForDependencyInjection();
        }

        /// <summary>
        /// Attempt to flush all Aria events synchronously, then dispose.
        /// </summary>
        /// <remarks>
        /// If all requests complete successfully, after this method returns:
        ///     - the Aria C# API will no longer accept or upload any events. UploadContext instances cease to work. Reset is required.
        ///     - logging with a trace listener will fail silently - no events will get logged, and sendcorrelationinformation will not work.
        /// If any requests fail or timeout, this method will return soon after the first failure. The Aria APIs will still work, but not all events may have been transmitted.
        /// </remarks>
        /// <param name="behaviorAfterDispose">A behavior flag which changes the default behavior of this API. For instance, BehaviorAfterDispose.BackToUninitialized.</param>
        public static void FlushAndDispose(BehaviorAfterDispose behaviorAfterDispose = BehaviorAfterDispose.Default)
        {
            StaticTelemetryManager.FlushAndDispose(behaviorAfterDispose);
        }

        #endregion

        #region Internal region

        /// <summary>
        /// This method returns the same dictionary passed in input parameters but with mandatory Auto identifiers appended.
        /// </summary>
        /// <param name="additionalIdentifiers">Dictionary with additonal identifiers.</param>
        /// <returns>Same dictionary with auto identifiers appended</returns>
        internal static Dictionary<string, string> AppendAutoIdentifiers(Dictionary<string, string> additionalIdentifiers)
        {
            // Library identifiers go in as the reserved set. additionalIdentifiers may be null;
            // AriaTraceListener passes null here.
            return TelemetryManagerSettingsBuilder.MergeWithReservedIdentifiers(LibraryInfo.ToIdentifiers(), additionalIdentifiers);
        }

        /// <summary>
        /// Internal method to move SDK back to uninitialized state
        /// This will be used by TestSupport class only
        /// </summary>
        /// <remarks>Not thread safe</remarks>
        internal static void BackToUninitialized()
        {
            // The null check lets this run when beacons were never set up or were already reset.
            // Clearing the field means the next initialization creates a fresh listener.
            if (BeaconSystemListener != null)
            {
                BeaconSystemListener.Dispose();
                BeaconSystemListener = null;
            }

            // The core reset runs whether or not a beacon listener existed.
            StaticTelemetryManager.BackToUninitialized();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// This method to setup beacons - done when telemetry manager is finished initializing
        /// </summary>
        internal static void SetupBeacons()
        {
            // Only generate beacons if they are enabled
            if (StaticTelemetryManager.GetImmutableTelemetryManagerSettings().EnableBeacons)
            {
                // With beacons disabled, BeaconSystemListener keeps its current value, which is
                // null after a reset.
                SetupBeaconPerfCounters();
            }
        }

        /// <summary>
        /// This method to setup perfcounters beacons - we need this to go out of the box so that
        /// we can see SDK memory/cpu issues along with any other data loss or other SDK issues.
        /// Consumers can enable/disable this feature using Telemetry Manager Settings class
        /// </summary>
        internal static void SetupBeaconPerfCounters()
        {
            // Allocate a system listener and ensure our events have a TLIG Ctx.
            // Sadly we can't use the regular AriaProviderTraceListener, because
            // we get into infinite loops with Debug messages from the underlying
            // network stack. We use an alternate appender that excludes debug messages.
            BeaconSystemListener = new SystemListener(null);
            // A comma-separated list of extra counter paths. Null or empty means only the defaults
            // are monitored.
            string additionalPerfCountersString = StaticTelemetryManager.GetImmutableTelemetryManagerSettings().AdditionalPerformanceCounters;

            if (!string.IsNullOrEmpty(additionalPerfCountersString))
            {
                // Split on ',' only. Entries are not trimmed and empty entries are kept: "a,,b"
                // yields three items, one empty, and a space after a comma stays part of the next
                // path.
                List<string> additionalPerfCounters = additionalPerfCountersString.Split(',').ToList<string>();
                // The extra counters are added to the defaults, never used in place of them.
                ScheduleBeaconPerfCounters(additionalPerfCounters);
            }
            else
            {
                // Defaults only.
                ScheduleBeaconPerfCounters();
            }
        }

        /// <summary>
        /// BeaconSystemListener must be non-null here. SetupBeaconPerfCounters assigns it before
        /// calling this.
        /// </summary>
        internal static void ScheduleBeaconPerfCounters(List<string> additionalPerfCounters = null)
        {
            List<string> allPerfCounters = new List<string>();
            // Defaults come first, then the extras. Duplicates are not removed, so
            // "\Memory\Available MBytes" listed in the setting appears twice.
            allPerfCounters.AddRange(DefaultPerfCounters);

            // A null or empty list adds nothing beyond the defaults.
            if ((additionalPerfCounters != null) && (additionalPerfCounters.Count != 0))
            {
                allPerfCounters.AddRange(additionalPerfCounters);
            }

            // One cadence from the settings applies to every counter, default and extra alike.
            BeaconSystemListener.MonitorPerfCounters(allPerfCounters, StaticTelemetryManager.GetImmutableTelemetryManagerSettings().DefaultPerformanceCounterCadence);
        }

        #endregion

    }
}
