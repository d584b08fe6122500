namespace Microsoft.Applications.Telemetry
{
    using System.Collections.Generic;

    using Microsoft.Applications.Telemetry.External;

    /// <summary>
    /// The aggregated metric data.
    /// </summary>
    public class AggregatedMetricData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AggregatedMetricData"/> class.
        /// </summary>
        public AggregatedMetricData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AggregatedMetricData"/> class.
        /// </summary>
        /// <param name="name">
        /// The category, group or classification to which the metric belongs. Can not be null.
        /// </param>
        /// <param name="duration">
        /// The sum of the values in the aggregation set.
        /// </param>
        /// <param name="count">
        /// The count of samples in the aggregation set. Can not be negative.
        /// </param>
        public AggregatedMetricData(string name, long duration, long count)
        {
            // Fields are assigned before Validate runs because Validate reads them from the
            // instance. The parameterless constructor skips validation, so objects built that way
            // are checked only when Validate is called later.
            this.Name = name;
            this.Duration = duration;
            this.Count = count;
            this.Validate();
        }

        /// <summary>
        /// Gets or sets the 'jobType' field.
        /// </summary>
        public string ObjectClass { get; set; }

        /// <summary>
        /// Gets or sets the 'jobInstance' field.
        /// </summary>
        public string ObjectId { get; set; }

        /// <summary>
        /// Gets or sets the ‘Metric Name’ field. Can not be null.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the 'machine name' field.
        /// </summary>
        public string InstanceName { get; set; }

        /// <summary>
        /// Gets or sets the ‘sum of the values’ field.
        /// </summary>
        public long Duration { get; set; }

        /// <summary>
        /// Gets or sets the ‘count of the values’ field. Can not be negative.
        /// </summary>
        public long Count { get; set; }

        /// <summary>
        /// Gets or sets the list of aggregates. Can not be null or empty.
        /// </summary>
        public IDictionary<AggregateType, double> Aggregates { get; set; }

        /// <summary>
        /// Gets or sets the list of buckets. May be null or empty.
        /// </summary>
        public IDictionary<long, long> Buckets { get; set; }

        /// <summary>
        /// Gets or sets the units for the duration field. i.e. milliseconds, seconds, ticks, etc. May Not be null.
        /// </summary>
        public string Units { get; set; }

        /// <summary>
        /// Validates current data and throws exceptions.
        /// Only the properties passed in the constructor are validated
        /// since these are guaranteed to be non-null by the user.
        /// </summary>
        internal void Validate()
        {
            // Only Name, Duration and Count are checked here. An empty Name fails as well as null.
            // Duration, like Count, must be zero or more, so a sum of negative samples is
            // rejected. Aggregates, Units and the other settable properties are not checked.
            Preconditions.IsNotNullOrEmpty(this.Name, "Name");
            Preconditions.IsNotNegative(this.Duration, "Duration");
            Preconditions.IsNotNegative(this.Count, "Count");
        }
    }
}
