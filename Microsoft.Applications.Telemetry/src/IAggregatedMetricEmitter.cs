namespace Microsoft.Applications.Telemetry
{
    using System.Collections.Generic;
    using Microsoft.Applications.Telemetry.Metrics.Core;

    /// <summary>
    /// Emits metrics that are already aggregated.
    /// </summary>
    public interface IAggregatedMetricEmitter
    {
        void Emit(Dictionary<string, AggregatedStatistics> metricNameToData);
    }
}
