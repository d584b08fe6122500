namespace Microsoft.Applications.Telemetry
{
    /// <summary>
    /// Kind of front that initializes the telemetry manager.
    /// </summary>
    public enum TelemetryManagerType
    {
        NotSpecified = 0,
        Azure,
        Desktop,
        Server
    }
}
