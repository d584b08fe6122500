/*
 * Decides whether a failed send should be retried and how long to wait first, doubling a
 * randomized base delay on each attempt up to a cap and refusing retries for statuses treated as
 * permanent. Each instance counts its own attempts, so the factory method hands out fresh copies
 * with the same limits.
 */
using System;
using System.Net;
using Microsoft.Applications.Telemetry.External;

namespace Microsoft.Applications.Telemetry
{
    internal class ExponentialRetryPolicy : IRetryPolicy, IRetryPolicyFactory
    {
        /// <summary>
        /// The base delay is scaled by a random factor in this band: a 1000 ms base gives 800 to
        /// 1199 ms, since Random.Next excludes its upper bound.
        /// </summary>
        public const double RandomizationLowerThreshold = 0.8;
        public const double RandomizationUpperThreshold = 1.2;

        private readonly TimeSpan _baseBackoff;
        private readonly int _maxRetriesNum;
        private readonly TimeSpan _maxBackoff;

        private readonly Random _random;
        /// <summary>
        /// Grows only when a retry is granted and is never reset, so one instance covers a single
        /// retry sequence.
        /// </summary>
        private int _retriesSoFar;

        public ExponentialRetryPolicy(TimeSpan baseBackoff, int maxRetriesNum, TimeSpan maxBackoff)
        {
            Preconditions.IsTrue(baseBackoff.TotalMilliseconds > 0, "baseBackoff should be positive: {0}", baseBackoff);
            Preconditions.IsTrue(maxBackoff >= baseBackoff, "maxBackoff [{0}] should be larger than or equal to baseBackoff [{1}]", maxBackoff, baseBackoff);

            _baseBackoff = baseBackoff;
            _maxRetriesNum = Preconditions.IsInRange(maxRetriesNum, "maxRetriesNum", 0, Int32.MaxValue);
            _maxBackoff = maxBackoff;

            _random = new Random();
            _retriesSoFar = 0;
        }

        public bool ShouldRetry(out TimeSpan waitDuration, HttpStatusCode? httpStatus)
        {
            waitDuration = TimeSpan.Zero;

            // first check if we should abort due to status
            if (ShouldStopRetryingForStatus(httpStatus))
            {
                return false;
            }

            // With maxRetriesNum of 0, no retry is ever granted.
            if (_retriesSoFar >= _maxRetriesNum)
            {
                return false;
            }
            // generate actual retry interval for current retry
            var randomizedBackoff = _random.Next((int)(_baseBackoff.TotalMilliseconds * RandomizationLowerThreshold),
                (int)(_baseBackoff.TotalMilliseconds * RandomizationUpperThreshold));
            // Example: base 1000 ms, third retry (_retriesSoFar = 2), random pick 1100 gives 4400
            // ms, then capped at _maxBackoff.
            var backoffTime = Math.Pow(2, _retriesSoFar) * randomizedBackoff;
            waitDuration = TimeSpan.FromMilliseconds(Math.Min(_maxBackoff.TotalMilliseconds, backoffTime));
            _retriesSoFar++;
            return true;
        }

        public bool ShouldNotRetryBecauseNonRetryableStatus(HttpStatusCode? httpStatus)
        {
            return ShouldStopRetryingForStatus(httpStatus);
        }

        public IRetryPolicy CreateRetryPolicyInstance()
        {
            // Same limits, but the attempt count starts again at zero.
            return new ExponentialRetryPolicy(_baseBackoff, _maxRetriesNum, _maxBackoff);
        }

        private bool ShouldStopRetryingForStatus(HttpStatusCode? httpStatus)
        {
            // A missing status, such as a failure with no response, never stops retries by itself.
            if (!httpStatus.HasValue || httpStatus.Value == HttpStatusCode.Unused)
            {
                return false;
            }
            var status = httpStatus.Value;
            var statusCodeValue = (int)status;
            Preconditions.IsTrue(status != HttpStatusCode.OK, "No one should ask about retries for OK status!");

            // 3xx and 4xx stop retries except 408, as do 501 and 505; all other 5xx codes stay
            // retryable.
            bool shouldStopRetrying = (statusCodeValue >= 300 && statusCodeValue < 500 && status != HttpStatusCode.RequestTimeout) ||
                                      status == HttpStatusCode.NotImplemented ||
                                      status == HttpStatusCode.HttpVersionNotSupported;

            return shouldStopRetrying;
        }
    }
}
