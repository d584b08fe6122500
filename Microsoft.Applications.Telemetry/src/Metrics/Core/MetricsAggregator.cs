/*
 * Reports a value for a metric identified by an enum member: the supplied function turns the
 * member into the metric name, and the value, 1 by default, goes straight to the shared emitter
 * with no local buffering.
 */
using System;
using Microsoft.Applications.Telemetry.External;

namespace Microsoft.Applications.Telemetry.Metrics.Core
{
    public class MetricsAggregator<TEnum> : IMetricsAggregator<TEnum> where TEnum : struct, IConvertible
    {
        private readonly IMetricEmitter _emitter;
        private readonly Func<TEnum, string> _metricNameFunc;

        public MetricsAggregator(
            IMetricEmitter emitter,
            Func<TEnum, string> metricNameFunc)
        {
            _emitter = Preconditions.IsNotNull(emitter, "emitter");
            _metricNameFunc = metricNameFunc;
        }

        public void PushMetric(TEnum id, Int64 value = 1)
        {
            _emitter.EmitMetricValue(_metricNameFunc(id), value);
        }
    }
}
