/*
 * Runs a dedicated background thread that pulls records from the inbound queue in bounded chunks,
 * checks each record's serialized size, and hands records that fit to a batch handler that pushes
 * finished batches to the outbound queue. The thread starts in the constructor and runs until the
 * inbound queue reports completion; it then flushes every pending batch and marks the outbound
 * queue's producers complete. Other threads interact only through RequestFlush, which sets a flag
 * the loop reads before its next dequeue, and Wait, which joins the thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.Applications.Telemetry.Diagnostics;
using Microsoft.Applications.Telemetry.External;
using Microsoft.Applications.Telemetry.Settings;
using System.Linq;
using Microsoft.Applications.Telemetry.Events;

namespace Microsoft.Applications.Telemetry
{
    /// <summary>
    /// Dequeue records from the incoming queue
    /// Enrich them
    /// Batch them together
    /// At most one package will be sent concurrently per TenantToken along with the other InternalBatches that have the same token
    /// Enqueue the batch together in DataPackages to outgoing queue.
    /// </summary>
    internal class RecordBatcherTask
    {
        private readonly SynchronizedWaitingQueue<RecordWithMetadata> _inboundQueue;
        private readonly SynchronizedWaitingQueue<List<List<RecordWithMetadata>>> _outboundQueue;
        private readonly TelemetryManagerSettings _settings;
        private readonly TelemetryManagerEvents _events;

        private readonly Thread _thread;
        private readonly RecordBatcherTaskCounters _batcherCounters;

        private readonly RecordBatcherHandler _batcherHandler;
        private readonly RecordSizeComputer _sizeComputer;

        /// <summary>
        /// Written by callers of RequestFlush and read by the batcher thread; volatile makes the
        /// change visible to the loop without locking.
        /// </summary>
        private volatile bool _flushRequested;

        public RecordBatcherTask(SynchronizedWaitingQueue<RecordWithMetadata> inboundQueue,
            SynchronizedWaitingQueue<List<List<RecordWithMetadata>>> outboundQueue,
            TelemetryManagerSettings settings, RecordBatcherTaskCounters batcherCounters,
            RecordSizeComputerTaskCounters sizeComputerCounters, long maximalRecordBatchSizeInBytes,
            TelemetryManagerEvents events)
        {
            // A non-positive limit is rejected before the thread starts; the same limit is passed
            // to both the handler and the size computer.
            Preconditions.IsTrue(maximalRecordBatchSizeInBytes > 0, "maximalRecordBatchSizeInBytes: {0}", maximalRecordBatchSizeInBytes);
            _inboundQueue = Preconditions.IsNotNull(inboundQueue, "inboundQueue");
            _outboundQueue = Preconditions.IsNotNull(outboundQueue, "outboundQueue");
            _settings = Preconditions.IsNotNull(settings, "configuration");
            _batcherCounters = Preconditions.IsNotNull(batcherCounters, "batcherCounters");
            _events = events;

            _batcherHandler = new RecordBatcherHandler(outboundQueue, settings, batcherCounters, maximalRecordBatchSizeInBytes);
            _sizeComputer = new RecordSizeComputer(maximalRecordBatchSizeInBytes, events, sizeComputerCounters);

            // Started last, after every field is assigned, because ProcessQueue reads those fields
            // on the new thread. IsBackground lets the process exit without joining this thread.
            _thread = new Thread(ProcessQueue);
            _thread.IsBackground = true;
            _thread.Start();

            Trace.TraceInformation("RecordBatcherTask with ID {0} started.", _thread.ManagedThreadId);
        }

        /// <summary>
        /// Block until the thread finish
        /// </summary>
        public void Wait()
        {
            _thread.Join();
        }

        /// <summary>
        /// The flush itself runs on the batcher thread at the top of its next loop, so it can wait
        /// as long as one dequeue wait.
        /// </summary>
        public void RequestFlush()
        {
            _flushRequested = true;
        }

        /// <summary>
        /// For tests only
        /// </summary>
        /// <returns>true if inner thread is running</returns>
        internal bool IsRunning()
        {
            return _thread.IsAlive;
        }

        private void ProcessQueue()
        {
            while (!_inboundQueue.IsComplete())
            {
                LinkedList<RecordWithMetadata> dequeuedRecords = null;
                try
                {
                    ForceFlushIfRequested();
                    _batcherCounters.RecordTakeStarted();
                    bool noProducers;
                    var records = _inboundQueue.DequeueSafe(_settings.MaxRecordNumToDequeueAtOneTimeByBatcher,
                       (int)_settings.SingleWaitingOnDequeueDurationWhenBatching.TotalMilliseconds, out noProducers);
                    _batcherCounters.RecordTakeEnd();
                    // An empty result after the timed wait is the point where batches that have
                    // waited long enough are flushed.
                    if (!records.Any())
                    {
                        _batcherCounters.TakeFromQueueReturnedNoRecord();
                        _batcherHandler.FlushBatchesIfRecordsWaitLongEnough();
                        continue;
                    }

                    // Each record is removed from the linked list only after it is processed, so
                    // after an exception the list holds exactly the failing record and those not
                    // yet reached.
                    dequeuedRecords = new LinkedList<RecordWithMetadata>(records);

                    while (dequeuedRecords.Count > 0)
                    {
                        ProcessSingleRecord(dequeuedRecords.First.Value);
                        dequeuedRecords.RemoveFirst();
                    }
                }
                catch (Exception ex)
                {
                    // Those remaining records are reported as dropped and the loop goes on. An
                    // exception thrown before any records were dequeued is swallowed without a
                    // trace.
                    if (dequeuedRecords != null)
                    {
                        _events.TriggerPackageDropped(dequeuedRecords, PackageDroppedArgs.Reason.Unknown, null);
                        var toBeDroppedRecords = dequeuedRecords != null ? dequeuedRecords.Count : 0;

                        LimitingTraceLogger.TraceError(
                            "Caught exception while running RecordBatcherTask. Exception was: {0}, records count: {1}",
                            ex, toBeDroppedRecords);
                    }
                }
            }

            // Pending batches are flushed before producers are marked complete, so consumers see
            // every batch before the outbound queue ends.
            _batcherHandler.ForceFlushAllBatches();
            _outboundQueue.MarkAllProducersAreCompleted();
        }

        private void ForceFlushIfRequested()
        {
            if (_flushRequested)
            {
                // Cleared before flushing, so a request that arrives during the flush is kept for
                // the next iteration.
                _flushRequested = false;
                _batcherHandler.ForceFlushAllBatches();
            }
        }

        private void ProcessSingleRecord(RecordWithMetadata record)
        {
            var sizeResult = _sizeComputer.ComputeSizeAndDropIfTooBig(record);
            if (sizeResult == RecordSizeComputer.Result.SizeComputedAndValidated)
            {
                _batcherHandler.AddRecordToAppropriateBatch(record);
            }
            else
            {
                // Any result other than validated must be RecordDropped, and such a record is left
                // out of every batch.
                Preconditions.AreEqual((int)sizeResult, (int)RecordSizeComputer.Result.RecordDropped, "not expected status");
            }
        }
    }
}
