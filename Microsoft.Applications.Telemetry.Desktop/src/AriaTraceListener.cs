namespace Microsoft.Applications.Telemetry.Desktop
{
    using System.Diagnostics;
    using Microsoft.Applications.Telemetry.Settings;

    /// <summary>
    /// Trace listener whose settings come from CreateSettingsBuilder. The filtering level, event
    /// name and split flag are passed to the base class unchanged.
    /// </summary>
    public class AriaTraceListener : AriaTraceListenerBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AriaTraceListener"/> class.
        /// </summary>
        /// <param name="traceEventName">Name of the trace event to log the trace messages for. This name must match the trace event name in the app/service config file where this trace listener is registered as a trace listener.</param>
        /// <param name="tenantToken">The tenant token for this telemetry app.</param>
        /// <param name="defaultFilteringLevel">The default level at which to drop messages sent to this trace listener before they are sent to Aria.</param>
        /// <param name="collectorUri">The URI to send Aria events to.</param>
        /// <param name="splitTracesByLevel">Flag to determine whether the splitting by severity needs to be performed for output messages.</param>
        public AriaTraceListener(string traceEventName, string tenantToken, SourceLevels defaultFilteringLevel = SourceLevels.Warning, System.Uri collectorUri = null, bool splitTracesByLevel = false)
            : base(CreateSettingsBuilder(tenantToken, collectorUri), defaultFilteringLevel, traceEventName, splitTracesByLevel)
        {
        }

        /// <summary>
        /// Utility function to create TelemetryManagerSettingsBuilder based on input.
        /// </summary>
        /// <param name="tenantToken">Tenant token.</param>
        /// <param name="collectorUri">Collector Uri.</param>
        private static TelemetryManagerSettingsBuilder CreateSettingsBuilder(string tenantToken, System.Uri collectorUri)
        {
            // Each call builds a new settings object, so separate listeners never share one
            // authentication instance.
            var defaultAuthenticationSettings = DesktopTelemetryManager.GetDefaultAuthenticationSettings();

            // Default identifiers if used will be added automatically by DesktopTelemetryManager.
            var identifiers = DesktopTelemetryManager.AppendAutoIdentifiers(null);

            // Every listener uses the fixed source "Ast_Trace_Source". traceEventName reaches only
            // the base class, and a null collectorUri is passed through as is.
            return new TelemetryManagerSettingsBuilder("Ast_Trace_Source", tenantToken, defaultAuthenticationSettings, collectorUri, identifiers);
        }
    }
}
