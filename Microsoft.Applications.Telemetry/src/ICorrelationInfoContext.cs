namespace Microsoft.Applications.Telemetry
{
    /// <summary>
    /// Operation and transaction identifiers for correlation.
    /// </summary>
    public interface ICorrelationInfoContext
    {
        string OperationId { get; }

        string ParentOperationId { get; }

        string TransactionId { get; }

        void StartOperation();

        void EndOperation();
    }
}
