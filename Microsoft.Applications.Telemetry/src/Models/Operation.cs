using System;
using Microsoft.Applications.Telemetry.DataModels;
using Microsoft.Applications.Telemetry.Metrics;

namespace Microsoft.Applications.Telemetry.Models
{
    /// <summary>
    /// Operation counter class
    /// </summary>
    public sealed class Operation : BaseCounter, IDisposable
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="operationName">Name of the operation</param>
        /// <param name="enableMetrics">If this is set to true, operation is measured as a performance test and not as a log event. This is to honour old constructor behaviours</param>
        /// <param name="instanceName">instance name</param>
        /// <param name="objectClass">apply for json mapping</param>
        /// <param name="objectId">apply for json mapping</param>
        /// <param name="properties">Additional information</param>
        /// <param name="logger">Logger to which the operation should be logged. If this is not set, it will be logged to InternalLogManager logger</param>
        public Operation(string operationName, bool enableMetrics = false, string instanceName = null, string objectClass = null, string objectId = null, EventProperties properties = null, ILogger logger = null)
            : base(operationName, instanceName)
        {
            // Falls back to the shared internal logger, so _logger is never null afterwards and
            // End can log without a check.
            this._logger = logger ?? InternalLogManager.GetLogger();
            if (enableMetrics)
            {
                // With metrics enabled, timing is handed to an OperationMetric from
                // MetricsManager, and _operationData and _eventProperties stay null on this path.
                this.OperationMetric = MetricsManager.GetorAddOperationMetric(_logger, operationName, instanceName, objectClass, objectId, properties);
                _enableMetrics = true;

            }
            else
            {
                // Duration 0 and Unknown are placeholders; End overwrites both before logging.
                _operationData = new OperationData(operationName, 0, ResultType.Unknown)
                {
                    ObjectClass = objectClass,
                    ObjectId = objectId
                };
                _eventProperties = properties;
                // Without an instance name the caller's properties are kept as given, which may be
                // null.
                if (String.IsNullOrEmpty(InstanceName))
                {
                    return;
                }
                // Properties are created only when they are needed to carry the instance name.
                if (_eventProperties == null)
                {
                    _eventProperties = new EventProperties();
                }
                _eventProperties.SetProperty("InstanceName", InstanceName);
                _eventProperties.SetTypeInternallyWithoutPrefix("OperationInstance");
            }
        }

        /// <summary>
        /// operation data
        /// </summary>
        internal OperationData OperationData
        {
            get
            {
                return _operationData;
            }
        }
        /// <summary>
        /// operation data
        /// </summary>
        private readonly OperationData _operationData;
        /// <summary>
        /// operation event properties
        /// </summary>
        private readonly EventProperties _eventProperties;
        private long _startTime;

        /// <summary>
        /// Returns if the counter has any samples to log
        /// </summary>
        internal override bool HasSamples
        {
            // Always true, so an operation is reported as soon as it exists; a sampled metric
            // instead waits for a value.
            get { return true; }
        }

        /// <summary>
        /// Begin the operation
        /// </summary>
        public void Begin()
        {
            if (this._disposed)
            {
                return;
            }

            if (_enableMetrics)
            {
                OperationMetric.Begin();
            }
            else
            {
                // Stored as epoch milliseconds so End can subtract its own reading directly.
                _startTime = DateTime.UtcNow.ToEpochMillis();

                //Mark the activity as start of a CV segment
                if (Microsoft.Applications.Telemetry.InternalLogManager.IsInitialized == true)
                {
                    // The manager or its correlation context may be absent; the correlation
                    // segment is then skipped while timing still runs.
                    if (InternalLogManager.SemanticContext.CorrelationInfoContext != null)
                    {
                        Microsoft.Applications.Telemetry.InternalLogManager.SemanticContext.CorrelationInfoContext.StartOperation();
                    }
                }
            }
        }
        /// <summary>
        /// End the operation
        /// </summary>
        /// <param name="result">result of the operation. Default is success</param>
        public void End(ResultType result = ResultType.Success)
        {
            long endTime;

            if (this._disposed)
            {
                return;
            }

            endTime = DateTime.UtcNow.ToEpochMillis();
            // Recorded on both paths; Dispose treats a nonzero _endTime as already ended.
            _endTime = endTime;

            if (_enableMetrics)
            {
                OperationMetric.End(result);
            }
            else
            {
                // Abs keeps the duration non-negative, e.g. start 1000 and end 1250 give 250.
                _operationData.Duration = Math.Abs(_startTime - endTime);
                _operationData.Result = result;
                _logger.LogOperation(_operationData, _eventProperties);

                //Marks the activity as end of CV segment
                if (Microsoft.Applications.Telemetry.InternalLogManager.IsInitialized == true)
                {
                    if (InternalLogManager.SemanticContext.CorrelationInfoContext != null)
                    {
                        Microsoft.Applications.Telemetry.InternalLogManager.SemanticContext.CorrelationInfoContext.EndOperation();
                    }
                }
            }
        }

        #region Internal
        private long _endTime;
        private bool _enableMetrics;
        #endregion Internal

        #region IDisposable Members
        /// <summary>
        /// dispose function to call manullly.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;
            // An operation disposed without End is still logged once, with an Unknown result.
            if (_endTime == 0)
            {
                End(ResultType.Unknown);
            }
            // Set only after the End call, because End returns early once _disposed is true.
            _disposed = true;
        }
        private bool _disposed;

        private ILogger _logger;

        /// <summary>
        /// Gets the operation metric.
        /// </summary>
        /// <value>
        /// The operation metric.
        /// </value>
        internal OperationMetric OperationMetric { get; private set; }
        #endregion IDisposable Members
    }
}
