/*
 * Collects records into one batch, grouped by tenant token, and hands the batch to a callback when
 * a limit is hit. AddRecord flushes first if the incoming record would overflow the byte limit,
 * then adds it and checks the limits. FlushIfRecordsWaitLongEnough only checks the limits, and
 * ForceFlush flushes any non-empty batch. Reaching the record count or the waiting time flushes
 * only when the consumer-work callback returns false. Reaching the byte limit flushes regardless.
 * After each flush the batch state is reset, and the timer and jittered threshold start again with
 * the next record.
 */
namespace Microsoft.Applications.Telemetry
{
    using Microsoft.Applications.Telemetry.Diagnostics;
    using Microsoft.Applications.Telemetry.External;
    using Microsoft.Applications.Telemetry.Settings;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    class RecordBatcher
    {
        /// <summary>
        /// Passed to the counters with each flush. NoFlush is only the out value when no limit is
        /// reached.
        /// </summary>
        internal enum FlushReason
        {
            NoFlush,
            SizeLimit,
            CountLimit,
            WaitingTime
        }

        /// <summary>
        /// Shared by every instance, so it is locked where used because System.Random is not
        /// thread-safe.
        /// </summary>
        private static readonly Random Random = new Random();

        private readonly TelemetryManagerSettings _settings;
        private readonly long _maximalRecordBatchSizeInBytes;
        private readonly RecordBatcherTaskCounters _counters;
        private readonly Action<List<List<RecordWithMetadata>>> _batchFlushedAction;
        private readonly Func<bool> _isEnoughWorkForConsumersFunc;
        
        /// <summary>
        /// Each value is one tenant token's records. The values become the inner lists of the list
        /// passed to the flush callback.
        /// </summary>
        private Dictionary<string, List<RecordWithMetadata>> _currentBatchTokenToRecords;
        private long _currentBatchSizeBytes;
        private int _recordCount;
        /// <summary>
        /// Null while the batch is empty and started by the first added record.
        /// WaitingTimeLimitReached dereferences it, so it is only reached behind the HasRecords
        /// check.
        /// </summary>
        private Stopwatch _currentBatchStopwatch;
        private TimeSpan _currentBatchingWaitingThresholdWithJitter;

        public RecordBatcher(
            TelemetryManagerSettings settings,
            RecordBatcherTaskCounters counters,
            long maximalRecordBatchSizeInBytes,
            Action<List<List<RecordWithMetadata>>> batchFlushedFunc,
            Func<bool> isEnoughWorkForConsumersFunc)
        {
            Preconditions.IsTrue(maximalRecordBatchSizeInBytes > 0, "maximalRecordBatchSizeInBytes: {0}", maximalRecordBatchSizeInBytes);
            this._settings = Preconditions.IsNotNull(settings, "configuration");
            this._counters = Preconditions.IsNotNull(counters, "counters");
            this._batchFlushedAction = Preconditions.IsNotNull(batchFlushedFunc, "batchFlushedFunc");
            this._isEnoughWorkForConsumersFunc = Preconditions.IsNotNull(isEnoughWorkForConsumersFunc, "isEnoughWorkForConsumersFunc");
            this._maximalRecordBatchSizeInBytes = maximalRecordBatchSizeInBytes;

            this._currentBatchTokenToRecords = new Dictionary<string, List<RecordWithMetadata>>();
            this.ResetBatch();

            Trace.TraceInformation(
                "RecordBatcher configuration maximalRecordBatchSizeInBytes: {0}, MaxRecordsInBatchNum: {1}, MaxBatchingWaitingThreshold: {2}, SingleWaitingOnDequeueDurationWhenBatching: {3}",
                maximalRecordBatchSizeInBytes,
                settings.MaxRecordsInBatchNum,
                settings.DefaultBatchingWaitingThreshold,
                settings.SingleWaitingOnDequeueDurationWhenBatching);
        }

        private bool HasRecords => this._recordCount > 0;


        public void AddRecord(RecordWithMetadata record)
        {
            // SizeBytes must already be computed. A record of at most the byte limit always fits
            // into an empty batch, which the flush-then-add sequence below relies on.
            Preconditions.IsInRange(record.SizeBytes.Value, "Record size bytes", 1, this._maximalRecordBatchSizeInBytes);

            // Example: limit 1000, batch at 900, record of 200 gives 1100 > 1000, so the current
            // batch is flushed and the record starts a new one. An empty batch never gets here,
            // because the record alone is at most the limit.
            if (this.WouldAddingExceedSizeLimit(record.SizeBytes.Value))
            {
                this.FlushBatch(FlushReason.SizeLimit);
            }

            this.AddToCurrentBatch(record);
            // A record that brings the batch to exactly the limit makes SizeLimitReached true and
            // flushes right away.
            this.CheckConditionsAndFlushBatchIfNeeded();
        }

        public void FlushIfRecordsWaitLongEnough()
        {
            this.CheckConditionsAndFlushBatchIfNeeded();
        }

        public void ForceFlush()
        {
            if (this.HasRecords)
            {
                // A forced flush is reported to the counters under CountLimit.
                this.FlushBatch(FlushReason.CountLimit);
            }
        }

        private void CheckConditionsAndFlushBatchIfNeeded()
        {
            FlushReason reason;
            // && binds tighter than ||. If the soft check passes but consumers already have enough
            // work, IsHardLimitReached runs and overwrites reason. If the soft check fails, the
            // hard check also runs. So only the size limit flushes while the outbound queue is
            // busy.
            if (this.IsSoftLimitReached(out reason) && !this.IsEnoughWorkForConsumersInOutboundQueue() ||
                this.IsHardLimitReached(out reason))
            {
                this.FlushBatch(reason);
            }
        }

        private void FlushBatch(FlushReason reason)
        {
            Preconditions.IsTrue(this.HasRecords, "FlushBatch called, but batch has no Records!");

            // Counters are updated before the callback. ToList builds a new list of the per-token
            // lists, and ResetBatch then replaces the dictionary rather than clearing it, so the
            // handed-over lists are left untouched.
            this._counters.RecordFlush(this._recordCount, this._currentBatchSizeBytes, this._currentBatchStopwatch.ElapsedMilliseconds, reason);
            this._batchFlushedAction(this._currentBatchTokenToRecords.Values.ToList());
            this.ResetBatch();
        }

        private void ResetBatch()
        {
            this._currentBatchTokenToRecords = new Dictionary<string, List<RecordWithMetadata>>();
            this._currentBatchSizeBytes = 0;
            this._recordCount = 0;
            this._currentBatchStopwatch = null;
            // The default threshold is a placeholder. The jittered value is chosen when the next
            // batch receives its first record.
            this._currentBatchingWaitingThresholdWithJitter = this._settings.DefaultBatchingWaitingThreshold;
        }
        
        private bool WouldAddingExceedSizeLimit(long recordToAddSizeBytes)
        {
            // Strict comparison: a record that lands exactly on the limit is still allowed in.
            return this._maximalRecordBatchSizeInBytes < this._currentBatchSizeBytes + recordToAddSizeBytes;
        }

        private bool SizeLimitReached()
        {
            // Inclusive comparison, so a batch at exactly the byte limit counts as full.
            return this._maximalRecordBatchSizeInBytes <= this._currentBatchSizeBytes;
        }

        private bool CountLimitReached()
        {
            return this._settings.MaxRecordsInBatchNum <= this._recordCount;
        }

        private bool WaitingTimeLimitReached()
        {
            return this._currentBatchingWaitingThresholdWithJitter.TotalMilliseconds <= this._currentBatchStopwatch.ElapsedMilliseconds;
        }

        private bool IsEnoughWorkForConsumersInOutboundQueue()
        {
            return this._isEnoughWorkForConsumersFunc();
        }

        private bool IsHardLimitReached(out FlushReason reason)
        {
            // Size is the only hard limit, so it flushes even when consumers have enough work.
            if (this.SizeLimitReached())
            {
                reason = FlushReason.SizeLimit;
                return true;
            }

            reason = FlushReason.NoFlush;
            return false;
        }

        private bool IsSoftLimitReached(out FlushReason reason)
        {
            if (this.HasRecords)
            {
                if (this.CountLimitReached())
                {
                    reason = FlushReason.CountLimit;
                    return true;
                }

                if (this.WaitingTimeLimitReached())
                {
                    reason = FlushReason.WaitingTime;
                    return true;
                }
            }

            reason = FlushReason.NoFlush;
            return false;
        }
        
        private void AddToCurrentBatch(RecordWithMetadata record)
        {
            long newBatchSizeBytes = this._currentBatchSizeBytes + record.SizeBytes.Value;
            Preconditions.IsTrue(
                newBatchSizeBytes <= this._maximalRecordBatchSizeInBytes,
                "_currentBatchSizeBytes [{0}] would exceed limit [{1}], #records in batch: {2}, record size was: {3}",
                newBatchSizeBytes, this._maximalRecordBatchSizeInBytes, this._recordCount, record.SizeBytes.Value);

            // Timing starts with the oldest record in the batch, so the waiting limit measures how
            // long that first record has waited.
            if (!this.HasRecords)
            {
                this._currentBatchStopwatch = Stopwatch.StartNew();
                this._currentBatchingWaitingThresholdWithJitter = this.CalculateBatchingWaitingThresholdWithJitter();
            }

            List<RecordWithMetadata> recordsWithTheSameToken;
            // TryGetValue leaves the out value null when the token is not yet in the batch.
            this._currentBatchTokenToRecords.TryGetValue(record.TenantToken, out recordsWithTheSameToken);
            if (recordsWithTheSameToken == null)
            {
                recordsWithTheSameToken = new List<RecordWithMetadata>();
                this._currentBatchTokenToRecords.Add(record.TenantToken, recordsWithTheSameToken);
            }

            recordsWithTheSameToken.Add(record);
            ++this._recordCount;
            this._currentBatchSizeBytes = newBatchSizeBytes;
        }

        private TimeSpan CalculateBatchingWaitingThresholdWithJitter()
        {
            // Without a jitter setting every batch uses the default threshold.
            if (this._settings.BatchingWaitingThresholdJitter == null)
            {
                return this._settings.DefaultBatchingWaitingThreshold;
            }

            int defaultThresholdMs = (int)this._settings.DefaultBatchingWaitingThreshold.TotalMilliseconds;
            // Example: a 1000 ms default and 0.2 jitter give 200, so Random.Next(800, 1200) picks
            // 800 to 1199 ms, since the upper bound is exclusive. Both casts truncate toward zero.
            int toAddSubtractMs = (int)(defaultThresholdMs * this._settings.BatchingWaitingThresholdJitter.Value);

            TimeSpan result;
            lock (RecordBatcher.Random)
            {
                result = TimeSpan.FromMilliseconds(RecordBatcher.Random.Next(defaultThresholdMs - toAddSubtractMs, defaultThresholdMs + toAddSubtractMs));
            }

            return result;
        }
    }
}
