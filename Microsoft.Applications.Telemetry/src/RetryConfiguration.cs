namespace Microsoft.Applications.Telemetry
{
    using System;

    using Microsoft.Applications.Telemetry.External;

    /// <summary>
    /// Configuration for the retry mechanism.
    /// </summary>
    public class RetryConfiguration
    {
        /// <summary>
        /// Left at zero unless set; the setter accepts any value from 0 to int.MaxValue.
        /// </summary>
        private int dequeueCount;
        private int _maxRetries = 4;
        private TimeSpan _baseBackoffForSendingRetries = TimeSpan.FromSeconds(3);
        private TimeSpan _maxBackoffForSendingRetries = TimeSpan.FromSeconds(120);

        /// <summary>
        /// Gets or sets the maximum retries for each request that is processed by Aria. Default is 4.
        /// </summary>
        public int MaxRetries
        {
            get
            {
                return this._maxRetries;
            }

            set
            {
                // Zero is accepted and negative values are rejected; the range check returns the
                // value that gets stored.
                this._maxRetries = Preconditions.IsInRange(value, "MaxRetries", 0, int.MaxValue);
            }
        }

        /// <summary>
        /// Gets or sets the dequeue count. Default is unlimited. This becomes the number of send attempts for requests.
        /// </summary>
        public int DequeueCount
        {
            get
            {
                return this.dequeueCount;
            }

            set
            {
                this.dequeueCount = Preconditions.IsInRange(value, "DequeueCount", 0, int.MaxValue);
            }
        }

        /// <summary>
        /// Gets or sets the base backoff for sending operations to the
        /// Aria service backend. The operation will retry after the backoff period
        /// has elapsed, up to the max backoff. Default is 3s.
        /// </summary>
        public TimeSpan BaseBackoffForSendingRetries
        {
            get
            {
                return this._baseBackoffForSendingRetries;
            }

            set
            {
                // This only validates. TotalMilliseconds is rounded to a whole number that must
                // fall between 1 and 50000, so 0.4 ms rounds to 0 and is rejected, while 50000.4
                // ms passes. The TimeSpan is stored unrounded.
                Preconditions.IsInRange(Convert.ToInt64(value.TotalMilliseconds), "BaseBackoffForSendingRetries", 1L, 50000L);
                this._baseBackoffForSendingRetries = value;
            }
        }

        /// <summary>
        /// Gets or sets the max backoff for sending operations to the backend services. Default is 2 minutes.
        /// </summary>
        public TimeSpan MaxBackoffForSendingRetries
        {
            get
            {
                return this._maxBackoffForSendingRetries;
            }

            set
            {
                // Only negativity is checked here, so zero is allowed.
                this._maxBackoffForSendingRetries = Preconditions.IsNotNegative(value, "MaxBackoffForSendingRetries");
            }
        }
    }
}
