namespace Microsoft.Applications.Telemetry.External
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// Thread-safe wrapper for Queue&lt;T&gt;
    /// When dequeuing, if queue is empty, thread will sleep for millisToSleepWhenQueueIsFullOrEmpty and retry dequeue.
    /// The dequeue function takes a timeout. If timeout expires then empty result set will be returned.
    /// </summary>
    internal class SynchronizedWaitingQueue<T>
    {
        /// <summary>
        /// Every read or write of _queue, except CountWithoutLock, happens under lock (_queue),
        /// because Queue&lt;T&gt; itself is not thread-safe.
        /// </summary>
        private readonly Queue<T> _queue;
        private readonly int _maxRowsInQueue; // Max amount of rows to enqueue at the same time
        private readonly int _millisToSleepWhenQueueIsFullOrEmpty;
        private readonly Clock _clock = new Clock();
        // Once AllProducersAreDone become true no further enqueues are accepted.
        // All producers should eventually call MarkAllProducersAreCompleted() once they
        // have nothing more to enqueue
        private volatile bool _allProducersAreDone;

        public SynchronizedWaitingQueue(int maxRowsInQueue, int millisToSleepWhenQueueIsFullOrEmpty)
        {
            Preconditions.IsTrue(maxRowsInQueue > 0, "maxRowsInQueue > 0");
            Preconditions.IsTrue(millisToSleepWhenQueueIsFullOrEmpty > 0, "millisToSleepWhenQueueIsFullOrEmpty > 0");

            _queue = new Queue<T>();
            _maxRowsInQueue = maxRowsInQueue;
            _millisToSleepWhenQueueIsFullOrEmpty = millisToSleepWhenQueueIsFullOrEmpty;
        }

        /// <summary>
        /// Reads Count without the lock, so the value may already be stale when the caller uses it.
        /// </summary>
        public int CountWithoutLock
        {
            get
            {
                return _queue.Count;
            }
        }

        /// <summary>
        /// A batch goes in all or nothing. An empty list always fits and returns at once. A batch
        /// larger than maxRowsInQueue can never fit, so the call keeps sleeping until completion is
        /// marked and the next pass throws.
        /// </summary>
        public void EnqueueSafe(List<T> rowsToInsert)
        {
            Preconditions.IsNotNull(rowsToInsert, "rowsToInsert");

            // Loop with sleep until there is
            // enough room in the queue.
            // Number of rowsToInsert is typically << _maxRowsInQueue 
            // so starvation of that thread is not that big a deal
            var ok = false;
            while(!ok)
            {
                lock (_queue)
                {
                    // Checked before the room test, so a producer still waiting for space throws
                    // as soon as completion is marked.
                    if (_allProducersAreDone)
                    {
                        // We either have a bug, or we have a misbehaving producer currently
                        throw new InvalidOperationException("No enqueues are accepted after a call to MarkAllProducersAreCompleted().");
                    }

                    if (_queue.Count + rowsToInsert.Count <= _maxRowsInQueue)
                    {
                        rowsToInsert.ForEach(row => _queue.Enqueue(row));
                        ok = true;
                    }
                }

                if (!ok)
                {
                    Thread.Sleep(_millisToSleepWhenQueueIsFullOrEmpty);
                }
            }
        }

        /// <summary>
        /// By calling this method producers indicate they are done and
        /// there is nothing more to enqueue. I.e. this method should
        /// be called when all enqueues have been done.
        /// Called by producer (enqueuer)
        /// </summary>
        public void MarkAllProducersAreCompleted()
        {
            // Taking the lock means a batch already being copied into the queue finishes before
            // completion becomes visible to enqueuers.
            lock (_queue)
            {
                _allProducersAreDone = true;
            }
        }

        /// <summary>
        /// Do not guarantee anything, hence
        /// by value and not by ref
        /// Called by producer or test
        /// </summary>
        public bool AreAllProducersCompleted()
        {
            return _allProducersAreDone;
        }

        /// <summary>
        /// Returns true if there is nothing in the queue and we are complete (no more enqueues expected)
        /// </summary>
        public bool IsComplete()
        {
            lock (_queue)
            {
                return _allProducersAreDone && !_queue.Any();
            }
        }

        /// <summary>
        /// This call will wait indefinitely until there are rows
        /// Unless the queue is "Complete" (there are no more enqueues), in that case,
        /// an empty list will be returned (0 count)
        /// </summary>
        public ICollection<T> DequeueSafe(int maxRowsToDequeue)
        {
            bool timedOut;
            // A timeout of 0 disables the timeout test below, so this waits until rows arrive or
            // producers are complete.
            return DequeueSafe(maxRowsToDequeue, 0, out timedOut);
        }

        /// <summary>
        /// Same as DequeueSafe(maxRowsToDequeue) but with possible timeout passed as a parameter (ms).
        /// If a timeout occurs, timedOut will be true and output collection will be empty
        /// </summary>
        public ICollection<T> DequeueSafe(int maxRowsToDequeue, int millisTimeout, out bool timedOut)
        {
            Preconditions.IsTrue(maxRowsToDequeue > 0, "maxRowsToDequeue > 0");

            // The timeout is only tested after an empty pass, so the real wait can exceed
            // millisTimeout by up to one sleep. For example, a timeout of 100 with a sleep of 50
            // tests at 0, 50 and 100 and returns at about 150 ms.
            var waitStart = _clock.NowMillisFromEpoch;
            var dequeued = new List<T>();

            while (dequeued.Count <= 0)
            {
                lock (_queue)
                {
                    // Get as many as possible, up to maxRowsToDequeue
                    while (_queue.Count > 0 && dequeued.Count < maxRowsToDequeue)
                    {
                        dequeued.Add(_queue.Dequeue());
                    }
                }

                // Rows are drained before completion is examined. An empty result with timedOut
                // false therefore means producers are done and this pass found the queue empty.
                if (dequeued.Count <= 0)
                {
                    // We already exited the lock context so _allProducersAreDone may have just been set right after we inspected the Count, so double-check
                    if (IsComplete())
                    {
                        // We are done and there is nothing in the queue so we can return
                        timedOut = false;
                        return new List<T>().AsReadOnly();
                    }

                    // If we timed out return 0 rows. The unlikely scenario would be that nothing has been enqueued for 'timeout' ms by any of the producers.
                    if (millisTimeout > 0 && _clock.NowMillisFromEpoch - waitStart > millisTimeout)
                    {
                        timedOut = true;
                        return new List<T>().AsReadOnly();
                    }

                    // The queue is empty but we are not done yet, so sleep briefly
                    Thread.Sleep(_millisToSleepWhenQueueIsFullOrEmpty);
                }
            }

            timedOut = false;
            // Callers get a read-only wrapper and cannot add to the result.
            return dequeued.AsReadOnly();
        }
    }
}
