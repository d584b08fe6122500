namespace Microsoft.Applications.Telemetry.Desktop
{
    using Microsoft.Applications.Telemetry.Events;

    /// <summary>
    /// Support methods for running tests with Aria.
    /// </summary>
    public static class TestSupport
    {
        /// <summary>
        /// Move Aria Telemetry to uninitialized state.
        /// </summary>
        /// <remarks>Is not Infra thread safe.</remarks>
        public static void MoveTelemetryBackToUninitialized()
        {
            // Same reset as LogManager.BackToUnInitialized: the beacon listener is disposed first,
            // then the core manager is reset. Not thread safe.
            DesktopTelemetryManager.BackToUninitialized();
        }
    }
}
