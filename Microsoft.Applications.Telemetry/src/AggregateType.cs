namespace Microsoft.Applications.Telemetry
{
    /// <summary>
    /// Aggregation functions of an aggregated metric.
    /// </summary>
    public enum AggregateType
    {
        Sum,
        Minimum,
        Maximum,
        Average,
        SumOfSquares
    }
}
