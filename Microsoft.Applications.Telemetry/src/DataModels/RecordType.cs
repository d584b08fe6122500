namespace Microsoft.Applications.Telemetry.DataModels
{
    /// <summary>
    /// Kind of a record, written as an int32. NotSet is the default, which is omitted on the wire.
    /// </summary>
    public enum RecordType
    {
        NotSet = 0,
        Event = 1,
        TraceLog = 2
    }
}
