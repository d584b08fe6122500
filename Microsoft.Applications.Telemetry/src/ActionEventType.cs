namespace Microsoft.Applications.Telemetry
{
    /// <summary>
    /// Kind of an action event. Undefined is the value between the logged events.
    /// </summary>
    public enum ActionEventType
    {
        Undefined = 0,
        Start,
        End,
        NestedStart,
        PassiveStart,
        PassiveEnd
    }
}
