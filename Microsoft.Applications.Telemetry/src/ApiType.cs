namespace Microsoft.Applications.Telemetry
{
    /// <summary>
    /// API used by an operation. The code names no member; OperationData keeps the zero value.
    /// </summary>
    public enum ApiType
    {
    }
}
