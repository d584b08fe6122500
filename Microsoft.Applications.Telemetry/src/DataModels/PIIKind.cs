namespace Microsoft.Applications.Telemetry.DataModels
{
    /// <summary>
    /// Kind of a PII, written as an int32. NotSet is the default, which is omitted on the wire.
    /// </summary>
    public enum PIIKind
    {
        NotSet = 0
    }
}
