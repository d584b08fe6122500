using System;

namespace Microsoft.Applications.Telemetry.Metrics.Core
{
    /// <summary>
    /// This class provides an utility to extract the MetricOption from a metric enum.
    /// For this class to return the required metric, the <typeparamref name="TEnum"/> must have the MetricOptions attribute attached to it.
    /// </summary>
    static class MetricsOptionExtractor
    {
        /// <summary>
        /// Gets the <code>MetricOptions</code> from the metric enum that represent the metric.
        /// </summary>
        /// <param name="enumValue">Enum value which represents a specific metric.</param>
        /// <typeparam name="TEnum">Type of the enum storing the metrics.</typeparam>
        /// <returns>The <code>MetricOption</code> object which contains the information about the metric.</returns>
        public static MetricOptions ExtractMetricOptions<TEnum>(TEnum enumValue)
        {
            // The value is boxed to read its runtime type, so TEnum itself need not be constrained
            // to an enum.
            Type type = enumValue.GetType();

            External.Preconditions.IsTrue(type.IsEnum, "This is not enum");

            // The value must be a named member. An unnamed value, such as a combined flag, formats
            // as a number, GetMember returns nothing, and [0] throws.
            object[] memInfo = type.GetMember(enumValue.ToString())[0].GetCustomAttributes(typeof(MetricOptions), false);

            // A member without the attribute yields null, not a default options object.
            if (memInfo.Length == 0)
            {
                return null;
            }

            // MetricOptions does not set AllowMultiple, so a member carries at most one.
            return (MetricOptions)memInfo[0];
        }
    }
}
