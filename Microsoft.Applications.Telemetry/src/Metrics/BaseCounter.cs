/*
 * Stores the counter and instance names given at construction, read-only afterwards, and makes
 * every derived metric report through HasSamples whether it currently holds data.
 */
namespace Microsoft.Applications.Telemetry.Metrics
{
    /// <summary>
    /// Abstract base class for SampledMetric, AggregatedMetric and OperationMetric.
    /// </summary>
    public abstract class BaseCounter
    {
        internal BaseCounter(string counterName, string instanceName)
        {
            CounterName = counterName;
            InstanceName = instanceName;
        }

        internal string CounterName { get; private set; }
        internal string InstanceName { get; private set; }
		
        internal abstract bool HasSamples { get; }
    }
}
