/*
 * Runs an in-process telemetry pipeline. Caller records are stamped with the time added and a
 * tenant token, then validated, and are admitted to the inbound queues only while a TokenPool has
 * room under RecordsKeptInMemoryLimit. A RecordBatcherTask moves admitted records from the inbound
 * queue into batches on a sender queue, which a set of SendTasks drain. Handlers on the internal
 * events return tokens when packages are sent, fail, or are dropped for some reasons. Flushing
 * goes through the inbound queue manager's secondary queue. Disposal flushes first, then stops the
 * optional polling thread, closes intake, and waits for the batcher and then each sender.
 */
namespace Microsoft.Applications.Telemetry
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;

    using Microsoft.Applications.Telemetry.Constants;
    using Microsoft.Applications.Telemetry.DataModels;
    using Microsoft.Applications.Telemetry.Diagnostics;
    using Microsoft.Applications.Telemetry.External;
    using Microsoft.Applications.Telemetry.Events;
    using Microsoft.Applications.Telemetry.Settings;

    /// <summary>
    /// Everything this manager uses is built once in the constructor and shut down once by Dispose;
    /// no member restarts a stopped pipeline.
    /// </summary>
    internal class TelemetryManagerImpl : ITelemetryManager, IDisposable
    {
        private readonly TelemetryManagerSettings _settings;
        private readonly TelemetryManagerEvents _internalEvents;
        private readonly TelemetryEvents _publicEvents;

        /// <summary>
        /// Bounds how many records are held in memory at once. It is handed to the
        /// InboundQueueManager, which admits records against it, and tokens come back through the
        /// handlers registered in RegisterReturningMemoryTokens.
        /// </summary>
        private readonly TokenPool _recordsInMemoryTokenPool;
        private AllTelemetryManagerCounters _counters;
        private readonly InboundQueueManager _inboundQueueManager;
        /// <summary>
        /// Written by the batcher task and read by every send task; each item is a list of record
        /// lists produced by the batcher.
        /// </summary>
        private readonly SynchronizedWaitingQueue<List<List<RecordWithMetadata>>> _toSenderQueue;

        private readonly KillSwitchManager _killSwitchManager;

        // tasks
        private readonly RecordBatcherTask _recordBatcherTask;
        private readonly SendTask[] _sendTasks;

        // polling thread logic
        private readonly Thread _pollingThread;
        /// <summary>
        /// Volatile so the polling thread sees the false written by StopAndWait and leaves its
        /// loop.
        /// </summary>
        private volatile bool _pollingTaskRunning = true;

        // destructor logic
        private volatile bool _stoppingStarted;

        // Gets the telemetry manager settings currently being used.
        // Changes to this value will not be applied.
        public TelemetryManagerSettings Settings
        {
            get
            {
                // Returns the same object passed to the constructor, which the constructor may
                // already have changed by disabling performance counters.
                return _settings;
            }
        }

        /// <summary>
        /// Held by BlockCallerAndFlushQueuesIfNeededToInsertRecords so that concurrent blocked
        /// callers retry one at a time and cannot take tokens freed for another caller.
        /// </summary>
        private readonly Object _flushWhenQueueFullLock = new object();

        /// <summary>
        /// Caches tenant tokens that already passed validation so each is checked only once; the
        /// byte value is never read, so the dictionary acts as a concurrent set.
        /// </summary>
        private ConcurrentDictionary<String, byte> _validTokenCollection;

        /// <summary>
        /// Instantiates a Telemetry Manager
        /// </summary>
        /// <param name="settings">parameters of the Telemetry Manager</param>
        public TelemetryManagerImpl(TelemetryManagerSettings settings)
        {
            this._settings = Preconditions.IsNotNull(settings, "Settings parameter must not be null.");
            Trace.TraceInformation("TelemetryManagerImpl creation started");

            // Create Event Classes here so that we can pass the reference
            _publicEvents = new TelemetryEvents();
            // The internal events wrap the public ones and are created before the counters,
            // senders and batcher because all of them take _internalEvents.
            _internalEvents = new TelemetryManagerEvents(_publicEvents);

            // Create classes that result in telemetry events here so that we can pass the reference
            try
            {
                this._counters = new AllTelemetryManagerCounters(_internalEvents, settings.PerformanceCountersEnabled, settings.PerformanceCountersCategoryName);
            }
            catch (InvalidOperationException e)
            {
                Trace.TraceError("Performance counter registration failed. Error: {0}", e.Message); 
                Trace.TraceInformation("Initializing the telemetry manager with performance counters disabled.");
                // settings and _settings are the same object, so the retry below reads
                // PerformanceCountersEnabled after it has been turned off and builds the counters
                // without registration.
                this._settings.DisablePerformanceCounters();
                this._counters = new AllTelemetryManagerCounters(_internalEvents, settings.PerformanceCountersEnabled, settings.PerformanceCountersCategoryName);
            }

            _recordsInMemoryTokenPool = new TokenPool(settings.RecordsKeptInMemoryLimit);
            // Handlers are attached before any DataPackageSender or SendTask exists, so they are
            // already in place when those objects, which get _internalEvents, are created.
            RegisterReturningMemoryTokens();

            // The cast truncates fractional milliseconds; for example, a 2.7 ms wait becomes 2 ms.
            // The inbound and sender queues share this dequeue wait.
            var dequeueWaitTimeMilliseconds = (int)settings.SingleWaitingOnDequeueDurationWhenBatching.TotalMilliseconds;
            // Capacity is int.MaxValue, so the real bound on queued records comes from the token
            // pool, not from the queue.
            var inboundQueue = new SynchronizedWaitingQueue<RecordWithMetadata>(int.MaxValue, dequeueWaitTimeMilliseconds);
            _inboundQueueManager = new InboundQueueManager(inboundQueue, _recordsInMemoryTokenPool);

            _toSenderQueue = new SynchronizedWaitingQueue<List<List<RecordWithMetadata>>>(int.MaxValue, dequeueWaitTimeMilliseconds);

            BufferPoolInstances.Configure(_settings, _counters.BufferPoolerCounters);
            var maxRecordBatchSizeinBytes = DataPackageSizeHelper.ComputeMaximalRecordBatchSizeInBytes(settings);
            this._recordBatcherTask = new RecordBatcherTask(inboundQueue, this._toSenderQueue, settings, _counters.RecordBatcherTaskCounters, _counters.RecordSizeComputerTaskCounters, maxRecordBatchSizeinBytes, _internalEvents);

            // start data package sending pipeline
            var retryPolicy = new ExponentialRetryPolicy(settings.BaseBackoffForSendingRetries, settings.MaxRetries, settings.MaxBackoffForSendingRetries);
            _killSwitchManager = new KillSwitchManager();
            // ParallelSenderTasksNum senders are built; each has its own DataPackageSender, but
            // all share one retry policy, one kill switch manager and the one sender queue.
            this._sendTasks = new SendTask[settings.ParallelSenderTasksNum];
            for (int i = 0; i < this._sendTasks.Length; ++i)
            {
                var dataPackageSender = new DataPackageSender(settings, retryPolicy, _internalEvents, this._counters.SendTaskCounters, this._inboundQueueManager, _killSwitchManager);
                this._sendTasks[i] = new SendTask(dataPackageSender, this._toSenderQueue, settings, this._counters.SendTaskCounters, _internalEvents);
            }

            // The polling thread exists only when counters are enabled; otherwise _pollingThread
            // stays null, which StopAndWait checks before stopping it.
            if (settings.PerformanceCountersEnabled)
            {
                this._pollingThread = new Thread(() => this.RecordQueueSizesAndResetStats(settings));
                // Background, so the thread does not keep the process alive if the manager is
                // never disposed.
                this._pollingThread.IsBackground = true;
                this._pollingThread.Start();
            }
            this._validTokenCollection = new ConcurrentDictionary<String, byte>();
            Trace.TraceInformation("TelemetryManagerImpl creation finished");
        }

        /// <summary>
        /// This api creates the performance counter category.
        /// In production environment, this may require admin privileges.
        /// Ensure the appropriate performance counter category name has been supplied in the settings.
        /// </summary>
        /// <param name="categoryName"></param>
        public static void InstallPerformanceCounterCategory(string categoryName = "TelemetryManager")
        {
            // Static, so the counter category can be installed without building a manager.
            AllTelemetryManagerCounters.InstallCounterCategory(categoryName);
        }

        public void SendRecord(Record record)
        {
            Preconditions.IsNotNull(record, "Record parameter must not be null.");
            // A single record is wrapped in an array so every send goes through the same batch
            // path.
            SendRecords(new Record[] { record });
        }

        public void SendRecords(IEnumerable<Record> records)
        {
            Preconditions.IsNotNull(records, "Records parameter must not be null.");

            _counters.TelemetryManagerCounters.RecordSendStart();

            // ToList stamps every record right away with the send time and the settings' tenant
            // token, so the stamps are fixed before validation and queuing.
            var recordsWithMetadatas = records.Select(record => new RecordWithMetadata(record) { TimeAdded = DateTime.UtcNow, TenantToken = _settings.TenantToken }).ToList();
            SendRecordsWithMetadata(recordsWithMetadatas, records);
        }

        public void SendRecordWithToken(Record record, string tenantToken)
        {
            Preconditions.IsNotNull(record, "Record parameter must not be null.");
            SendRecordsWithToken(new Record[] { record }, tenantToken);
        }

        public void SendRecordsWithToken(IEnumerable<Record> records, string tenantToken)
        {
            // Tokens in the built-in set or already cached skip validation. Any other token goes
            // to Preconditions.IsValidToken and is cached only after that call returns. This check
            // runs before the records null check.
            if (!TenantTokens.ASTTenantTokensSet.Contains(tenantToken) && !_validTokenCollection.ContainsKey(tenantToken))
            {
                Preconditions.IsValidToken(tenantToken, "The tenant token ({0}) is invalid.", tenantToken);
                // GetOrAdd lets two threads that validate the same new token at once both add it
                // without conflict.
                _validTokenCollection.GetOrAdd(tenantToken, 0);
            }

            Preconditions.IsNotNull(records, "Records parameter must not be null.");

            _counters.TelemetryManagerCounters.RecordSendStart();

            var recordsWithMetadatas = records.Select(record => new RecordWithMetadata(record) { TimeAdded = DateTime.UtcNow, TenantToken = tenantToken }).ToList();
            SendRecordsWithMetadata(recordsWithMetadatas, records);
        }
        
        private void SendRecordsWithMetadata(List<RecordWithMetadata> recordsWithMetadatas, IEnumerable<Record> records)
        {
            // The first invalid record throws before any counting or token use, so a batch
            // containing one bad record is rejected whole and nothing from it is queued.
            ValidateRecords(recordsWithMetadatas);

            // at this moment we are ready to account for the incoming records
            _counters.TelemetryManagerCounters.RecordsAdded(recordsWithMetadatas.Count());

            // The records admitted are taken as a leading run; the code later skips exactly that
            // many to find the ones left over.
            int recordsStaredInProperQueue = _inboundQueueManager.AddRecordsToProperQueueIfEnoughTokens(recordsWithMetadatas);

            // check if all were inserted
            if (recordsStaredInProperQueue != recordsWithMetadatas.Count())
            {
                // we drop some records because we run out of quota, but we should trigger flush first in normal - uploader mode
                if (_settings.EnableTelemetryUploaderMode)
                {
                    // Uploader mode keeps every record by blocking the caller and flushing until
                    // the rest fit.
                    BlockCallerAndFlushQueuesIfNeededToInsertRecords(recordsWithMetadatas.Skip(recordsStaredInProperQueue).ToList());
                }
                else
                {
                    // now we need to drop the tail records, we do not have free tokens for them
                    // wehn keeping records in memory, we are not able to handle that hit, and we need to drop some records
                    LimitingTraceLogger.TraceWarning("Dropping [{0} items] Records because of not enough memory tokens.", recordsWithMetadatas.Count - recordsStaredInProperQueue);
                    records = records.Skip(recordsStaredInProperQueue);
                    // These records never got tokens, and the MemoryLimitAchieved reason makes the
                    // drop handler return none. For example, 10 records with 7 free tokens queue 7
                    // and report 3 dropped.
                    _internalEvents.TriggerPackageDropped(recordsWithMetadatas.Skip(recordsStaredInProperQueue), PackageDroppedArgs.Reason.MemoryLimitAchieved, null);
                }
            }

            // Reached on both paths, including after an uploader-mode block has finished.
            _counters.TelemetryManagerCounters.RecordSendEnd();
        }

        /// <summary>
        /// User can use internal events to subscribe for telemetry manager events like data package send, data package drop, etc.
        /// </summary>
        public TelemetryManagerEvents GetTelemetryManagerEvents()
        {
            return _internalEvents;
        }

        /// <summary>
        /// User can use public events to subscribe for telemetry events that he added via SendRecord, and SendPackages.
        /// </summary>
        public TelemetryEvents GetTelemetryEvents()
        {
            return _publicEvents;
        }

        public async Task WaitUntilAllRecordsAreSentAsync()
        {
            _counters.TelemetryManagerCounters.FlushStarted();
            var operationDuration = Stopwatch.StartNew();

            try
            {
                // Traffic is moved to a new secondary queue first, so records arriving during the
                // flush do not count toward the wait that follows.
                await _inboundQueueManager.RedirectTrafficToNewSecondaryQueueAndWaitUntilItBecomesFirstAsync();
                await WaitUntilNoRecordsAsync();
            }
            finally
            {
                // Runs even when a wait throws, undoing the redirection above and reporting the
                // elapsed time to the counters.
                _inboundQueueManager.GetRidOfFirstSecondaryQueue();
                _counters.TelemetryManagerCounters.FlushFinished(operationDuration.Elapsed);
            }
        }

        public void WaitUntilAllRecordsAreSent()
        {
            // Runs the async flush on a thread-pool thread and blocks the caller; any failure
            // comes back wrapped in an AggregateException.
            Task.Run(() => this.WaitUntilAllRecordsAreSentAsync()).Wait();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The flag keeps a second Dispose from running StopAndWait again, and nulling
                // _counters means the counters are disposed only once.
                if (!this._stoppingStarted)
                {
                    this.StopAndWait();
                }

                if (_counters != null)
                {
                    _counters.Dispose();
                    _counters = null;
                }
            }
        }

        private void BlockCallerAndFlushQueuesIfNeededToInsertRecords(List<RecordWithMetadata> recordsWithMetadatas)
        {
            // we need to be synchronous here, so that other thread could not steal free records, and one call to this method
            // could not add more or less records than expected

            while (true)
            {
                // The lock is taken again on each pass. For example, with 5 records left and 2
                // free tokens, 2 are queued, the list shrinks to 3, and a flush runs before the
                // next try. The flush runs while the lock is held, so other blocked callers wait
                // for it.
                lock (_flushWhenQueueFullLock)
                {
                    // try to put into queue again (somebody could release memory in meantime)
                    var recordsStaredInProperQueue = _inboundQueueManager.AddRecordsToProperQueueIfEnoughTokens(recordsWithMetadatas);

                    // if all the records were processed, everything is fine, if not -> we need to trigger sending before we return control to the caller
                    if (recordsStaredInProperQueue != recordsWithMetadatas.Count())
                    {
                        recordsWithMetadatas = recordsWithMetadatas.Skip(recordsStaredInProperQueue).ToList();
                        WaitUntilAllRecordsAreSent();
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        private void StopAndWait()
        {
            // !!! User MAY BLOCK here on HTTP traffic
            // Wait until all queueded records are sent BEFORE signaling the tasks that all records are there.
            Trace.TraceInformation("StopAndWait requested in TelemetryManagerImpl");

            // The flag is set right after the check, so a second call fails the precondition
            // instead of stopping the pipeline twice.
            Preconditions.IsTrue(!this._stoppingStarted, "RequestStopAndWait() called twice?");
            this._stoppingStarted = true;

            try
            {
                // StartNew with an async lambda yields a task wrapping the flush task; Result
                // unwraps it and Wait blocks until the flush ends. Failures are only traced, so
                // shutdown goes on.
                Task.Factory.StartNew(() => { return this.WaitUntilAllRecordsAreSentAsync(); }).Result.Wait();
            }
            catch (Exception e)
            {
                Trace.TraceWarning("Flush failed when disposing TelemetryManager. Exception {0}", e);
            }

            // if polling related logic has been started, then continue
            if (this._pollingThread != null)
            {
                this._pollingTaskRunning = false;

                // Join can take up to one polling interval, since the thread only sees the flag
                // after its Sleep returns.
                this._pollingThread.Join();
                Trace.TraceInformation("Finished queue recording and stats resets");
            }

            // Shutdown runs downstream: inbound intake is closed, then the batcher that fills
            // _toSenderQueue is awaited, then each sender that reads from it.
            _inboundQueueManager.StopAcceptingRecords();
            Trace.TraceInformation("Marked inbound queue from user as complete adding");

            this._recordBatcherTask.Wait();
            Trace.TraceInformation("Finished waiting for _recordBatcherTask");

            for (int i = 0; i < this._sendTasks.Length; ++i)
            {
                this._sendTasks[i].Wait();
                Trace.TraceInformation("Finished waiting for _sendTasks ({0}/{1})", (i + 1), this._sendTasks.Length);
            }

            // Once every task has finished, all tokens taken should be back. Records dropped for
            // MemoryLimitAchieved never took any, so they do not affect this count.
            Preconditions.AreEqual(0L, _recordsInMemoryTokenPool.InUse, "All tokens should be returned!");
        }

        private async Task WaitUntilNoRecordsAsync()
        {
            Stopwatch stopWatch = Stopwatch.StartNew();

            // The batcher is asked to flush only after the primary queue is empty, so a partial
            // batch gets sent instead of waiting to fill.
            await Loop.WaitForConditionAsync(() => { return _inboundQueueManager.GetPrimaryToBatcherQueueCount(true) == 0; }, _settings.WaitUntilNoRecordsTimeout, _settings.WaitUntilNoRecordsCheckingInterval);

            _recordBatcherTask.RequestFlush();

            // The second wait gets what is left of the shared timeout; for example, a 10 s timeout
            // with 4 s spent in the first wait leaves 6 s.
            await Loop.WaitForConditionAsync(() => { return _inboundQueueManager.GetNumOfRecordsNotInSecondaryQueues() == 0; }, _settings.WaitUntilNoRecordsTimeout - stopWatch.Elapsed, _settings.WaitUntilNoRecordsCheckingInterval);
        }

        private static void ValidateRecords(IEnumerable<RecordWithMetadata> records)
        {
            foreach (var rm in records)
            {
                var record = rm.Record;
                string validationError = null;
                // Throws ArgumentException on the first invalid record, naming its id, timestamp,
                // types and the validation reason.
                if (!record.IsValid(out validationError))
                {
                    throw new ArgumentException(String.Format("SendRecord() called with invalid Record! Id: {0}, Timestamp: {1}, Type: {2}, EventType: {3}. Reason: {4}",
                        record.Id, record.Timestamp, record.Type, record.EventType, validationError));
                }
            }
        }

        private void RecordQueueSizesAndResetStats(TelemetryManagerSettings settings)
        {
            var pollInterval = settings.PerfCounterQueuePollingInterval;
            var statsResetInterval = settings.StatsResetInterval;

            var statsResetTimer = Stopwatch.StartNew();
            // Each pass reports token use, the secondary queue count, the batcher queue count, and
            // the sender queue length read without a lock.
            while (this._pollingTaskRunning)
            {
                _counters.TelemetryManagerCounters.TokensInUse(_recordsInMemoryTokenPool.InUse);
                _counters.TelemetryManagerCounters.ReportRecordNumInSecondaryQueues(_inboundQueueManager.GetNumOfRecordsInSecondaryQueues());
                this._counters.RecordBatcherTaskCounters.RecordQueueSize(this._inboundQueueManager.GetPrimaryToBatcherQueueCount(false));
                int count = this._toSenderQueue.CountWithoutLock;
                this._counters.SendTaskCounters.RecordQueueLength(count);
                
                // Stats reset at the first poll after the interval passes; with a 1 s poll and a
                // 60 s interval, they reset roughly every 61 s.
                if (statsResetTimer.ElapsedMilliseconds > statsResetInterval.TotalMilliseconds)
                { 
                    ResetStatsCounters();
                    statsResetTimer.Restart();
                }

                Thread.Sleep(pollInterval);
            }

            // reset counters
            ResetStatsCounters();
        }

        private void ResetStatsCounters()
        {
            // Called only from the polling thread, both during its loop and once more when it
            // exits.
            foreach (var counter in _counters.AllStatsCounters())
            {
                counter.Reset();
            }
        }

        private void RegisterReturningMemoryTokens()
        {
            // Sent and failed packages both give back one token for each record they carry, and
            // the gauge is refreshed after each return.
            _internalEvents.AllPackageSendFailed += (sender, args) =>
                {
                    this._recordsInMemoryTokenPool.ReturnTokens(args.Records.Count());
                    _counters.TelemetryManagerCounters.TokensInUse(_recordsInMemoryTokenPool.InUse);
                };

            _internalEvents.AllPackageSent += (sender, args) =>
                {
                    this._recordsInMemoryTokenPool.ReturnTokens(args.Records.Count());
                    _counters.TelemetryManagerCounters.TokensInUse(_recordsInMemoryTokenPool.InUse);
                };

            // SingleRecordTooBig and Unknown drops return tokens. MemoryLimitAchieved drops return
            // none, because SendRecordsWithMetadata raises it only for records that were never
            // admitted. Any other reason throws from inside the handler, back to whatever raised
            // the event.
            _internalEvents.AllPackageDropped += (sender, args) =>
                {
                    switch (args.DroppingReason)
                    {
                        case PackageDroppedArgs.Reason.SingleRecordTooBig:
                        case PackageDroppedArgs.Reason.Unknown:
                            this._recordsInMemoryTokenPool.ReturnTokens(args.Records.Count());
                            _counters.TelemetryManagerCounters.TokensInUse(_recordsInMemoryTokenPool.InUse);
                            break;
                        case PackageDroppedArgs.Reason.MemoryLimitAchieved:
                            // do not return records if we could not hold them in memory
                            break;
                        default:
                            throw new NotImplementedException(String.Format("Unknown dropping reason {0}", args.DroppingReason));
                    }
                };
        }
    }

    /// <summary>
    /// A lock-free counter of tokens in use, capped at a fixed limit.
    /// </summary>
    internal class TokenPool
    {
        private readonly int _limit;
        private int _inUse;
        public TokenPool(int limit)
        {
            this._limit = limit;
        }

        public int Limit
        {
            get
            {
                return _limit;
            }
        }

        public int InUse
        {
            get
            {
                // A compare-exchange of 0 with 0 is an atomic read: it only writes when the value
                // is already 0, so the count never changes.
                return Interlocked.CompareExchange(ref _inUse, 0, 0);
            }
        }

        /// <summary>
        /// Grants as many of the requested tokens as fit and returns that count. For example, with
        /// a limit of 100 and 95 in use, asking for 10 grants 5; with 100 in use it returns 0 at
        /// once. The compare-exchange loop retries whenever another thread changed the count in
        /// between.
        /// </summary>
        public int TryGetTokens(int number)
        {
            var currentInUse = 0;
            var newInUse = 0;

            do
            {
                currentInUse = InUse;
                newInUse = currentInUse + number;

                // if there is not enough tokens, then give available number of tokens
                if (newInUse > _limit)
                {
                    newInUse = _limit;
                    number = _limit - currentInUse;

                    // not even one token is available
                    if (number == 0)
                    {
                        return number;
                    }
                }
            }
            while (Interlocked.CompareExchange(ref _inUse, newInUse, currentInUse) != currentInUse);

            return number;
        }

        public void ReturnTokens(int number)
        {
            // An atomic subtraction, so returns from sender threads and grants from callers can
            // run at the same time.
            Interlocked.Add(ref _inUse, -number);
        }
    }
}
