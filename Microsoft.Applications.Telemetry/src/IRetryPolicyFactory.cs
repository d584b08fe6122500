namespace Microsoft.Applications.Telemetry
{
    /// <summary>
    /// Creates a retry policy for each send.
    /// </summary>
    internal interface IRetryPolicyFactory
    {
        IRetryPolicy CreateRetryPolicyInstance();
    }
}
