using System;
using System.Diagnostics;

namespace Microsoft.Applications.Telemetry
{
    /// <summary>
    /// Provides operation and transaction identifiers based on the trace correlation manager.
    /// </summary>
    internal class CorrelationInfoContext : ICorrelationInfoContext
    {
        /// <summary>
        /// Gets the current operation identifier for the action.
        /// </summary>
        public string OperationId
        {
            get
            {
                // The top of the logical operation stack is the innermost operation opened by
                // StartOperation. When no operation is open this returns an empty string.
                if (Trace.CorrelationManager.LogicalOperationStack.Count > 0)
                {
                    return Trace.CorrelationManager.LogicalOperationStack.Peek().ToString();
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the parent operation identifier of the current action if available.
        /// </summary>
        public string ParentOperationId
        {
            get
            {
                // A parent exists only while two or more operations are open.
                if (Trace.CorrelationManager.LogicalOperationStack.Count > 1)
                {
                    // The top is popped so the entry beneath it can be peeked, then pushed back,
                    // so the stack is unchanged when the getter returns.
                    var current = Trace.CorrelationManager.LogicalOperationStack.Pop();
                    var parent = Trace.CorrelationManager.LogicalOperationStack.Peek();

                    Trace.CorrelationManager.LogicalOperationStack.Push(current);
                    return parent.ToString();
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the transaction identifier for a chain of actions.
        /// </summary>
        public string TransactionId
        {
            get
            {
                if (Trace.CorrelationManager.ActivityId == Guid.Empty)
                {
                    return string.Empty;
                }

                return Trace.CorrelationManager.ActivityId.ToString();
            }
        }

        /// <summary>
        /// Starts a new operation for correlation.
        /// </summary>
        public void StartOperation()
        {
            // Only the outermost operation creates the activity id, so nested operations share one
            // transaction id.
            if (Trace.CorrelationManager.ActivityId == Guid.Empty)
            {
                Trace.CorrelationManager.ActivityId = Guid.NewGuid();
            }

            Guid correlationId = Guid.NewGuid();
            Trace.CorrelationManager.StartLogicalOperation(correlationId);
        }

        /// <summary>
        /// Ends an operation for correlation.
        /// </summary>
        public void EndOperation()
        {
            if (Trace.CorrelationManager.LogicalOperationStack.Count == 0)
            {
                throw new ArgumentException("No operation to end");
            }

            Trace.CorrelationManager.StopLogicalOperation();

            // Clearing the id after the last operation ends makes the next StartOperation begin a
            // new transaction.
            if (Trace.CorrelationManager.LogicalOperationStack.Count == 0)
            {
                Trace.CorrelationManager.ActivityId = Guid.Empty;
            }
        }
    }
}
