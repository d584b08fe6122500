namespace Microsoft.Applications.Telemetry.DataModels
{
    /// <summary>
    /// Scrubber of a PII, written as an int32. NotSet is the default, which is omitted on the wire.
    /// </summary>
    public enum PIIScrubber
    {
        NotSet = 0,
        O365 = 1
    }
}
