namespace Microsoft.Applications.Telemetry
{
    /// <summary>
    /// Takes the values of the metrics named by an enum.
    /// </summary>
    public interface IMetricsAggregator<TEnum>
    {
        void PushMetric(TEnum id, long value = 1);
    }
}
