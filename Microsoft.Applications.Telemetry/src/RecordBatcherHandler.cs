/*
 * Routes records to RecordBatcher instances. All records share one batcher unless
 * DisableMultiTenantRequests is set, in which case each tenant token gets its own. Batchers are
 * created on the first record for their key and kept for reuse. Each flushed batch becomes a
 * single item in the outbound queue, and each batcher's soft limits consult that queue's length
 * through IsEnoughWorkForConsumersInOutboundQueue.
 */
namespace Microsoft.Applications.Telemetry
{
    using System.Collections.Generic;
    using Microsoft.Applications.Telemetry.Diagnostics;
    using Microsoft.Applications.Telemetry.External;
    using Microsoft.Applications.Telemetry.Settings;

    class RecordBatcherHandler
    {
        /// <summary>
        /// Under this shared key, records from different tenants share one batch and are separated
        /// inside it by token.
        /// </summary>
        private const string MultiTenantBatcherKey = "Multi-Tenant-Batcher";

        private readonly long _maximalRecordBatchSizeInBytes;
        private readonly RecordBatcherTaskCounters _batcherCounters;
        private readonly SynchronizedWaitingQueue<List<List<RecordWithMetadata>>> _outboundQueue;
        private readonly TelemetryManagerSettings _settings;
        /// <summary>
        /// Entries are only added, so the flush methods visit every batcher created so far.
        /// </summary>
        private Dictionary<string, RecordBatcher> _batcherDictionary;

        internal RecordBatcherHandler(
            SynchronizedWaitingQueue<List<List<RecordWithMetadata>>> outboundQueue,
            TelemetryManagerSettings settings,
            RecordBatcherTaskCounters batcherCounters,
            long maximalRecordBatchSizeInBytes)
        {
            this._outboundQueue = Preconditions.IsNotNull(outboundQueue, "outboundQueue");
            this._settings = Preconditions.IsNotNull(settings, "configuration");
            this._batcherCounters = Preconditions.IsNotNull(batcherCounters, "batcherCounters");
            this._batcherDictionary = new Dictionary<string, RecordBatcher>();
            this._maximalRecordBatchSizeInBytes = maximalRecordBatchSizeInBytes;
        }

        internal void FlushBatchesIfRecordsWaitLongEnough()
        {
            foreach (KeyValuePair<string, RecordBatcher> tokenToBatcher in this._batcherDictionary)
            {
                tokenToBatcher.Value.FlushIfRecordsWaitLongEnough();
            }
        }

        internal void ForceFlushAllBatches()
        {
            foreach(KeyValuePair<string, RecordBatcher> tokenToBatcher in this._batcherDictionary)
            {
                tokenToBatcher.Value.ForceFlush();
            }
        }

        internal void AddRecordToAppropriateBatch(RecordWithMetadata record)
        {
            RecordBatcher batcher;
            string dictionaryKey = MultiTenantBatcherKey;

            if(this._settings.DisableMultiTenantRequests)
            {
                dictionaryKey = record.TenantToken;
            } 

            if (!this._batcherDictionary.TryGetValue(dictionaryKey, out batcher))
            {
                // Every batcher gets the same settings, counters, byte limit and both callbacks.
                batcher = new RecordBatcher(this._settings, this._batcherCounters, this._maximalRecordBatchSizeInBytes, this.BatchFlushed, this.IsEnoughWorkForConsumersInOutboundQueue);
                this._batcherDictionary.Add(dictionaryKey, batcher);
            }

            batcher.AddRecord(record);
        }

        private void BatchFlushed(List<List<RecordWithMetadata>> batchesToInsert)
        {
            // EnqueueSafe takes a list of items, so wrapping the batch in a one-element list makes
            // the whole batch a single queue entry.
            this._outboundQueue.EnqueueSafe(new List<List<List<RecordWithMetadata>>> { batchesToInsert });
        }

        private bool IsEnoughWorkForConsumersInOutboundQueue()
        {
            // Example: with a setting of 3 and three batches queued this returns true, so count
            // and waiting-time limits hold records back and only the byte limit flushes.
            return this._settings.BatchesNumWaitingForSendingToKeepBatching <= this._outboundQueue.CountWithoutLock;
        }
    }
}
