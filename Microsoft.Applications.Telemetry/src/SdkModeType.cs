namespace Microsoft.Applications.Telemetry
{
    /// <summary>
    /// Mode of the SDK. Normal is the zero value, the one a builder that never sets the mode
    /// passes.
    /// </summary>
    public enum SdkModeType
    {
        Normal = 0,
        DataBusAgent
    }
}
