using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.Applications.Telemetry.DataModels;
using Microsoft.Applications.Telemetry.Diagnostics;
using Microsoft.Applications.Telemetry.Events;
using Microsoft.Applications.Telemetry.External;
using Microsoft.Applications.Telemetry.Settings;

namespace Microsoft.Applications.Telemetry
{

    /// <summary>
    /// A per tenant byte request handler..
    /// </summary>
    internal class SendTask
    {
        private readonly DataPackageSender _sender;
        private readonly SynchronizedWaitingQueue<List<List<RecordWithMetadata>>> _inboundQueue;
        private readonly TelemetryManagerSettings _settings;
        private readonly Thread _thread;
        private readonly TelemetryManagerEvents _events;
        private readonly SendTaskCounters _counters;

        /// <summary>
        /// Starts the worker thread as soon as the object is built.
        /// </summary>
        public SendTask(DataPackageSender sender, SynchronizedWaitingQueue<List<List<RecordWithMetadata>>> inboundQueue, TelemetryManagerSettings settings, SendTaskCounters counters, TelemetryManagerEvents events)
        {
            // currently only one way of preparing and sending data packages is in place. if there will be other options this might change
            _counters = Preconditions.IsNotNull(counters, "counters");
            _sender = Preconditions.IsNotNull(sender, "sender");
            _inboundQueue = Preconditions.IsNotNull(inboundQueue, "inboundQueue");
            _settings = Preconditions.IsNotNull(settings, "settings");
            _events = Preconditions.IsNotNull(events, "events");
            _thread = new Thread(ProcessQueue); // run in a background thread
            // A background thread does not keep the process alive at exit.
            _thread.IsBackground = true;
            _thread.Start();
            Trace.TraceInformation("SendTask with ID {0} started", _thread.ManagedThreadId);
        }

        /// To exit, <c>_inboundQueue</c> should be set to closed.
        public void Wait()
        {
            // Blocks until the loop ends, which only happens once the queue is complete.
            _thread.Join();
        }

        /// <summary>
        /// Send logged the record in a forever ticking loop.
        /// </summary>
        private void ProcessQueue()
        {
            // Exit loop when queue is marked <c>Complete</c>
            while (!_inboundQueue.IsComplete())
            {
                // New for each pass, so a drop report covers only the batches taken in this pass.
                var allRecords = new Dictionary<string, List<RecordWithMetadata>>();
                string tenantToken = String.Empty;

                var packages = new Dictionary<string, DataPackage>();

                try
                {
                    var stopwatch = Stopwatch.StartNew();

                    // dequeue blocks for a while waiting for item or queue completition
                    ICollection<List<List<RecordWithMetadata>>> actions = _inboundQueue.DequeueSafe(1);

                    _counters.RecordTakeTime(stopwatch.ElapsedMilliseconds);

                    // if no elements were returned, the queue is complete; stop processing
                    if (!actions.Any())
                    {
                        LimitingTraceLogger.TraceInformation(
                            "Taking from queue in SendTask returned no elements. Probably adding finished.");
                        // If this throws, the catch logs it and the loop checks completion again
                        // instead of breaking.
                        Preconditions.IsTrue(_inboundQueue.IsComplete(),"No batches returned although queue is not complete!");
                        break;
                    }

                    foreach (var action in actions)
                    {
                        foreach (var batch in action)
                        {
                            // Empty batches and batches whose first record has no tenant token are
                            // skipped and are not packaged or disposed here.
                            if (batch.Count <= 0 || String.IsNullOrEmpty(batch[0].TenantToken)) continue;

                            tenantToken = batch[0].TenantToken;
                            // A duplicate tenant throws. All packages already built in this pass
                            // are then reported dropped and disposed.
                            Preconditions.IsTrue(!packages.ContainsKey(tenantToken),
                                string.Format("multiple batch for the same tenant. record batching should prevent this."));
                            var recordsToSend =
                                CreateDataPackage(batch.Select(r => r.Record));

                            packages.Add(tenantToken, recordsToSend);
                            // Keyed by package id, so each drop report names the package its
                            // records were in.
                            allRecords.Add(recordsToSend.DataPackageId, batch);
                        }
                    }

                    // Actually deliver the queued events ('records') for all the packages. This is called synchronously and will
                    // not return until every package has been delivered (see ScubaDiving-->DataPackageSender for details
                    // Start a stopwatch to be able to report duration spent in sending
                    stopwatch = Stopwatch.StartNew();
                    _sender.SendToCollector(packages);
                    // The send time is recorded against every record sent in this pass.
                    _counters.RecordSendTime(allRecords.Values.SelectMany(x => x).ToList(), stopwatch.ElapsedMilliseconds);
                }
                catch (Exception e)
                {
                    // needed to count failed to send events
                    if (allRecords.Any())
                    {
                        foreach (var record in allRecords)
                        {
                            _events.TriggerPackageDropped(record.Value, PackageDroppedArgs.Reason.Unknown, record.Key);
                        }
                    }

                    LimitingTraceLogger.TraceError("Caught exception while running SendTask. Exception was: {0}",
                        e); // sender task surrounded with try/catch to probevent exception avoids crashing app
                }
                finally
                {
                    // Runs whether the send succeeded or failed. Only records that made it into a
                    // package are disposed.
                    DisposeRecords(packages.Values.ToList());
                }
            }

            LimitingTraceLogger.TraceInformation("SendTask with ID {0} - all batches processed", _thread.ManagedThreadId);
        }

        private DataPackage CreateDataPackage(IEnumerable<Record> records)
        {
            // Every package takes its source from the settings, not from its records.
            return new DataPackage(_settings.Source, records);
        }

        /// <summary>
        /// Disposes the records contained in the given data packages.
        /// </summary>
        /// <param name="dp">DataPackage</param>
        private void DisposeRecords(List<DataPackage> dp) 
        {
            // A null list is ignored.
            if (dp != null)
            {
                foreach (var package in dp)
                {
                    foreach (var record in package.Records)
                    {
                        record.Dispose();
                    }
                }
            }
        }
    }
}
