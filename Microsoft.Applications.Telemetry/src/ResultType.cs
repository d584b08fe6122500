namespace Microsoft.Applications.Telemetry
{
    /// <summary>
    /// Result of an operation.
    /// </summary>
    public enum ResultType
    {
        Unknown = 0,
        Success = 1
    }
}
