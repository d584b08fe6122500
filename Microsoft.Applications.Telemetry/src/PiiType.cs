namespace Microsoft.Applications.Telemetry
{
    /// <summary>
    /// PII kind of a property. The values are those of DataModels.PIIKind, so a kind is
    /// carried over by a cast.
    /// </summary>
    public enum PiiType
    {
        None = 0
    }
}
