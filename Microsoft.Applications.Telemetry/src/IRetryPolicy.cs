namespace Microsoft.Applications.Telemetry
{
    using System;
    using System.Net;

    /// <summary>
    /// Decides whether a failed send is tried again, and after how long.
    /// </summary>
    internal interface IRetryPolicy
    {
        bool ShouldRetry(out TimeSpan waitDuration, HttpStatusCode? httpStatus);

        bool ShouldNotRetryBecauseNonRetryableStatus(HttpStatusCode? httpStatus);
    }
}
