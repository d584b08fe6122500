namespace Microsoft.Applications.Telemetry
{
    using Microsoft.Applications.Telemetry.Metrics.Core;

    /// <summary>
    /// Options of each metric.
    /// </summary>
    public interface IMetricOptionsDb
    {
        MetricOptions GetOptions(string metricName);
    }
}
