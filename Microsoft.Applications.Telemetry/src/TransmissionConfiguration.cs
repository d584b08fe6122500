namespace Microsoft.Applications.Telemetry
{
    using System;

    using Microsoft.Applications.Telemetry.Diagnostics;
    using Microsoft.Applications.Telemetry.External;

    /// <summary>
    /// Transmission configuration
    /// </summary>
    public class TransmissionConfiguration
    {
        // By default setting ParallelSenderTasksNum to 2
        // This means that we may be sending 2 requests in parallel (per tenant)
        // Beware that setting this value higher does not mean that all the sending tasks will be active (doing actual sends)
        // It just means that the amount of tasks spawned for sending does not exceed this value (per tenant)
        // If we reach this limit, then, we will have to wait for one of these tasks to finish before starting e new one
        // This has to do with the nature of the algorithm, which computes the size of the request and tries to fill it up as much
        // as possible.
        private int _parallelSenderTasksNum = 2;
        private bool _compress = true;
        /// <summary>
        /// With these defaults the wait polls every 50 ms for up to 45 minutes, which is at most
        /// about 54,000 checks.
        /// </summary>
        private TimeSpan _waitUntilNoRecordsTimeout = TimeSpan.FromMinutes(45);
        private TimeSpan _waitUntilNoRecordsCheckingInterval = TimeSpan.FromMilliseconds(50);
        /// <summary>
        /// Read once from LimitingTraceLogger's static setting when this instance is constructed.
        /// </summary>
        private TimeSpan _limitingTraceLoggerCachingTime = LimitingTraceLogger.CacheExpirationTimeSpan;

        /// <summary>
        /// The kpi cadence time interval.
        /// </summary>
        private TimeSpan _kpiCadence = TimeSpan.FromMinutes(5);

        /// <summary>
        /// True if Automated Telemetry should be enabled. false otherwise
        /// </summary>
        private bool _ariaEnableBeacons = false;

        /// <summary>
        /// True if disabling request for multi tenants. false otherwise
        /// </summary>
        private bool _disableMultiTenantRequests = false;

        /// <summary>
        /// Gets or sets a value indicating whether we want to generate beacons. False by default
        /// Beacons are generated on EnqueueRecord APIs call and can accumulate under heavy load
        /// Therefore, we should be able to disable them when generating load
        /// </summary>
        public bool EnableAutomatedTelemetry
        {
            get
            {
                return this._ariaEnableBeacons;
            }

            set
            {
                this._ariaEnableBeacons = value;
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether to disable multiple tenant requests or not.
        /// </summary>
        public bool DisableMultiTenantRequests
        {
            get
            {
                return this._disableMultiTenantRequests;
            }

            // When true, RecordBatcherHandler keeps a separate batcher for each tenant token
            // instead of one shared batcher.
            set
            {
                this._disableMultiTenantRequests = value;
            }
        }

        /// <summary>
        /// Kpi cadence. Five minutes is both the default and the lowest value the setter accepts.
        /// </summary>
        public TimeSpan KpiCadence
        {
            get
            {
                return this._kpiCadence;
            }

            set
            {
                // Values under five minutes throw.
                Preconditions.IsTrue(value >= TimeSpan.FromMinutes(5), "KpiCadence can not be less than 5 minutes.");
                this._kpiCadence = value;
            }
        }

        /// <summary>
        /// Gets or sets the caching time for logging
        /// </summary>
        public TimeSpan LimitingTraceLoggerCachingTime
        {
            get
            {
                return this._limitingTraceLoggerCachingTime;
            }

            set
            {
                this._limitingTraceLoggerCachingTime = Preconditions.IsNotNegative(value, "LimitingTraceLoggerCachingTime");
                // This writes a static on LimitingTraceLogger, so the new expiration applies
                // process-wide and not just to this configuration object.
                LimitingTraceLogger.CacheExpirationTimeSpan = this._limitingTraceLoggerCachingTime;
            }
        }

        /// <summary>
        /// Gets or sets the parallel Sender Tasks Num. Default is to 2;
        /// </summary>
        public int ParallelSenderTasksNum
        {
            get
            {
                return this._parallelSenderTasksNum;
            }

            set
            {
                // Limited to between 1 and 20 sending tasks per tenant.
                this._parallelSenderTasksNum = Preconditions.IsInRange(value, "ParallelSenderTasksNum", 1, 20);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to compress or not.
        /// </summary>
        public bool CompressPackage
        {
            get
            {
                return this._compress;
            }

            set
            {
                this._compress = value;
            }
        }

        /// <summary>
        /// Gets or sets timeout (in minutes) of WaitUntilNoRecordsInQueue operation
        /// </summary>
        public TimeSpan WaitUntilNoRecordsTimeout
        {
            get
            {
                return this._waitUntilNoRecordsTimeout;
            }

            set
            {
                // Zero passes the check; only negative timeouts are rejected.
                this._waitUntilNoRecordsTimeout = Preconditions.IsNotNegative(value, "WaitUntilNoRecordsTimeout");
            }
        }

        /// <summary>
        /// Gets or sets how often WaitUntilNoRecordsInQueue checks if there are records in the queue. All records are forced flush by the WaitUntilNoRecordsInQueue.
        /// </summary>
        public TimeSpan WaitUntilNoRecordsCheckingInterval
        {
            get
            {
                return this._waitUntilNoRecordsCheckingInterval;
            }

            set
            {
                // Zero passes the check; only negative intervals are rejected.
                this._waitUntilNoRecordsCheckingInterval = Preconditions.IsNotNegative(value, "WaitUntilNoRecordsCheckingInterval");
            }
        }
    }
}
