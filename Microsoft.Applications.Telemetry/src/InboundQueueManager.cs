namespace Microsoft.Applications.Telemetry
{
    using External;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Object that encapsulates the communication between inbound queue, the tokenPool and the toBatcherQueue.
    /// In particular, it takes care of synchronization when we disable the service in the PauseAndFlushAsync API.
    /// We need to relocate Records preserving the order in which they were enqueued.
    /// Therefore, until the last thread comes back with the response, we need to keep Records in separate queues, so that they can be added to 
    /// the toBatcherQueue after all previous request have been already added.
    /// </summary>
    class InboundQueueManager
    {
        private readonly SynchronizedWaitingQueue<RecordWithMetadata> _toBatcherQueue;
        private readonly TokenPool _recordsInMemoryTokenPool;
        /// <summary>
        /// Each entry pairs a holding list with the semaphore its owner waits on. Only the last
        /// entry receives new records, and the first is the next one drained into _toBatcherQueue.
        /// While this is empty, records go straight to _toBatcherQueue.
        /// </summary>
        private readonly Queue<Tuple<List<RecordWithMetadata>, SemaphoreSlim>> _secondaryQueues;

        private readonly object _queueLock = new object();

        public InboundQueueManager(SynchronizedWaitingQueue<RecordWithMetadata> toBatcherQueue, TokenPool recordsInMemoryTokenPool)
        {
            this._toBatcherQueue = toBatcherQueue;
            this._recordsInMemoryTokenPool = recordsInMemoryTokenPool;
            this._secondaryQueues = new Queue<Tuple<List<RecordWithMetadata>, SemaphoreSlim>>();
        }

        /// <summary>
        /// Adds Records to proper queue. If we are stopping, just discards them.
        /// </summary>
        /// <param name="records">Records to add to proper queue.</param>
        public int AddRecordsToProperQueueIfEnoughTokens(List<RecordWithMetadata> records)
        {
            lock(this._queueLock)
            {
                // Throws once StopAcceptingRecords has run, whereas
                // AddRecordsToProperQueueAssumingTokensAcquired returns false in that case.
                Preconditions.IsTrue(this.IsAcceptingRecordsUnsafe(), "Attempt to add records when it's not allowed.");

                // The pool may grant fewer tokens than requested. Only that many records from the
                // front are queued and the rest are left to the caller. For example, 10 records
                // with 7 tokens queues records 0 to 6 and returns 7.
                int tokensAcquired = this._recordsInMemoryTokenPool.TryGetTokens(records.Count);

                if (tokensAcquired == records.Count)
                {
                    this.AddRecordsToProperQueueUnsafe(records);
                }
                else
                {
                    this.AddRecordsToProperQueueUnsafe(records.GetRange(0, tokensAcquired));
                }

                return tokensAcquired;
            }
        }

        public bool AddRecordsToProperQueueAssumingTokensAcquired(List<RecordWithMetadata> records)
        {
            lock(this._queueLock)
            {
                if (this.IsAcceptingRecordsUnsafe())
                {
                    this.AddRecordsToProperQueueUnsafe(records);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Creates a new secondary queue in which Records will be put and waits until it becomes the primary queue.
        /// If previous secondary queues have not been deleted yet, the new one will be blocked at the end of the queue. 
        /// </summary>
        public async Task RedirectTrafficToNewSecondaryQueueAndWaitUntilItBecomesFirstAsync()
        {
            var newQueue = new List<RecordWithMetadata>();
            SemaphoreSlim semaphoreToWaitOn;
            
            lock (this._queueLock)
            {
                // Only a waiter joining an empty line starts with a free slot. Later ones start at
                // 0 and are released one at a time by GetRidOfFirstSecondaryQueue, which keeps the
                // drains in creation order.
                int semaphoreInitialValue = this._secondaryQueues.Count == 0 ? 1 : 0;
                semaphoreToWaitOn = new SemaphoreSlim(semaphoreInitialValue);
                this._secondaryQueues.Enqueue(Tuple.Create(newQueue, semaphoreToWaitOn));
            }

            // Awaited outside the lock so that GetRidOfFirstSecondaryQueue can take the lock and
            // release this semaphore.
            await semaphoreToWaitOn.WaitAsync().ConfigureAwait(continueOnCapturedContext: false);
            Preconditions.IsTrue(object.ReferenceEquals(newQueue, this._secondaryQueues.Peek().Item1), "Inconsistency found! newQueue is not the first one!");
        }

        /// <summary>
        /// Adds Records from the oldest queue to the primary queue and deletes it. After that, permits adding Records to the next queue.
        /// </summary>
        public void GetRidOfFirstSecondaryQueue()
        {
            lock(this._queueLock)
            {
                // Dequeue throws on an empty queue, so each call must follow an earlier redirect.
                // The records land behind everything enqueued before them, which keeps the
                // original order.
                List<RecordWithMetadata> queueContent = this._secondaryQueues.Dequeue().Item1;
                this._toBatcherQueue.EnqueueSafe(queueContent);

                if (this._secondaryQueues.Count > 0)
                {
                    // Wakes the next redirect waiter only after this queue's records have been
                    // forwarded, so that waiter finds its own list at the head.
                    this._secondaryQueues.Peek().Item2.Release();
                }
            }
        }

        /// <summary>
        /// Returns the amount of Records in the primary queue.
        /// </summary>
        public int GetPrimaryToBatcherQueueCount(bool withLock)
        {
            if (withLock)
            {
                lock(this._queueLock)
                {
                    return this._toBatcherQueue.CountWithoutLock;
                }
            }
            else
            {
                return this._toBatcherQueue.CountWithoutLock;
            }
        }

        /// <summary>
        /// Gets the number of Records in all secondary queues.
        /// This method generally should not be use. It's for testing.
        /// </summary>
        public int GetNumOfRecordsInSecondaryQueues() 
        {
            lock(this._queueLock)
            {
                return this._secondaryQueues.Sum(tuple => tuple.Item1.Count);
            }
        }

        /// <summary>
        /// Gets the number of Records that are currently in memory but are not in secondary queues.
        /// This method generally should not be use. It's for testing.
        /// </summary>
        public int GetNumOfRecordsNotInSecondaryQueues()
        {
            lock(this._queueLock)
            {
                // The nested call takes _queueLock again, which a C# lock allows on the same
                // thread.
                return this._recordsInMemoryTokenPool.InUse - this.GetNumOfRecordsInSecondaryQueues();
            }
        }

        public void StopAcceptingRecords()
        {
            lock(this._queueLock)
            {
                // Done under _queueLock so that no add can sit between its acceptance check and
                // its enqueue when producers are marked complete.
                this._toBatcherQueue.MarkAllProducersAreCompleted();
            }
        }

        private bool IsAcceptingRecordsUnsafe()
        {
            return !this._toBatcherQueue.AreAllProducersCompleted();
        }

        private List<RecordWithMetadata> GetActiveQueueUnsafe()
        {
            // The newest secondary queue collects incoming records, while older ones wait their
            // turn to drain.
            return this._secondaryQueues.Last().Item1;
        }

        private void AddRecordsToProperQueueUnsafe(List<RecordWithMetadata> records)
        {
            // While any secondary queue exists, records bypass _toBatcherQueue so they cannot
            // overtake records held in older queues.
            if (this._secondaryQueues.Count > 0)
            {
                this.GetActiveQueueUnsafe().AddRange(records);
            }
            else
            {
                this._toBatcherQueue.EnqueueSafe(records);
            }
        }
    }
}
