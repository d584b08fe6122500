namespace Microsoft.Applications.Telemetry
{
    /// <summary>
    /// Takes single metric values.
    /// </summary>
    public interface IMetricEmitter
    {
        void EmitMetricValue(string metric, double value);
    }
}
