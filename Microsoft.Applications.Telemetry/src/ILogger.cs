/*
 * Declares the logging calls of the semantic model: custom events, failures, sampled and
 * aggregated metrics, operations and actions. Each call also takes event properties, and only
 * LogFailure lets them default to null.
 */
namespace Microsoft.Applications.Telemetry
{
    /// <summary>
    /// Logs telemetry events of the semantic model.
    /// </summary>
    public interface ILogger
    {
        void LogEvent(EventProperties properties);

        void LogFailure(string signature, string detail, string category, string id, EventProperties properties = null);

        void LogSampledMetric(string name, double value, string units, string instanceName, string objectClass, string objectId, EventProperties properties);

        void LogAggregatedMetric(AggregatedMetricData metricData, EventProperties properties);

        void LogOperation(OperationData operationData, EventProperties properties);

        void LogAction(Models.ActionModel.Action action, EventProperties properties);
    }
}
