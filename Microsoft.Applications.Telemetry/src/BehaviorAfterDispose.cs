namespace Microsoft.Applications.Telemetry
{
    /// <summary>
    /// What calls made after FlushAndDispose do. By default the API no longer accepts calls.
    /// </summary>
    public enum BehaviorAfterDispose
    {
        ThrowExceptionsAfterDispose = 0,
        Default = ThrowExceptionsAfterDispose,
        SilentlyIgnoreExceptionsAfterDispose
    }
}
