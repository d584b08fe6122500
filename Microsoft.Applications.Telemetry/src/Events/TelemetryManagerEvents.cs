using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Applications.Telemetry.Constants;
using Microsoft.Applications.Telemetry.DataModels;
using Microsoft.Applications.Telemetry.External;
using Microsoft.Applications.Telemetry.Metrics;

namespace Microsoft.Applications.Telemetry.Events
{
    /// <summary>
    /// Event Args which are sent to event handlers when SDK calls back after
    /// records were dropped and would no longer be sent to the backend.
    /// </summary>
    /// <seealso cref="Microsoft.Applications.Telemetry.Events.RecordsArgs" />
    public class PackageDroppedArgs : RecordsArgs
    {
        /// <summary>
        /// Indicates why records are no longer sent to the backend.
        /// </summary>
        public enum Reason
        {
            /// <summary>
            /// Indicates that SDK reached the specified memory limit when adding records
            /// to the package and dropped the records. There are configurable memory
            /// quotas for the running queue and pausing queue.
            /// </summary>
            MemoryLimitAchieved,
            /// <summary>
            /// Indicates that a record was too big to add to the package. The maximum size
            /// of a record could change with different SDK releases and backend(s) the
            /// the SDK sends events and metrics to. This value can also change based
            /// on a configuration pulled from a backend. For example, SDK 1.2 may support
            /// a maximum size of 250 KB for a record while SDK 2.4 may support a maximum of 218 KB.
            /// </summary>
            SingleRecordTooBig,
            /// <summary>
            /// Indicates a small number of cases where dropping happened
            /// for unknown or other internal reasons.
            /// </summary>
            Unknown
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageDroppedArgs"/> class.
        /// </summary>
        /// <param name="records">Records that were dropped.</param>
        /// <param name="droppingReason">The dropping reason.</param>
        /// <param name="datapackageIdentifier">The datapackage identifier.</param>
        public PackageDroppedArgs(IEnumerable<Record> records, Reason droppingReason, String datapackageIdentifier)
            : base(records)
        {
            DroppingReason = droppingReason;
            DatapackageIdentifier = datapackageIdentifier;
        }

        /// <summary>
        /// Indicates why records are no longer sent to the backend.
        /// </summary>
        public Reason DroppingReason { get; private set; }

        /// <summary>
        /// Datapackage identifier.
        /// </summary>
        public String DatapackageIdentifier { get; private set; }
    }

    /// <summary>
    /// Event Args which are sent to event handlers when SDK calls back after
    /// attempts to send records to the backend catches an exception.
    /// </summary>
    /// <seealso cref="Microsoft.Applications.Telemetry.Events.RecordsArgs" />
    public class PackageSendFailedArgs : RecordsArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PackageSendFailedArgs"/> class.
        /// </summary>
        /// <param name="records">Records that the exception impacted.</param>
        /// <param name="exceptions">The exceptions encountered.</param>
        /// <param name="datapackageIdentifier">The datapackage identifier.</param>
        public PackageSendFailedArgs(IEnumerable<Record> records, AggregateException exceptions, String datapackageIdentifier)
            : base(records)
        {
            Exceptions = exceptions;
            DatapackageIdentifier = datapackageIdentifier;
        }

        /// <summary>
        /// Gets the exceptions.
        /// </summary>
        /// <value>
        /// The exceptions.
        /// </value>
        public AggregateException Exceptions { get; private set; }

        /// <summary>
        /// Datapackage identifier.
        /// </summary>
        public String DatapackageIdentifier { get; private set; }
    }

    /// <summary>
    /// Event Args which is sent to event handlers when SDK calls back before it 
    /// attempts to send records to the backend. This event is called back regardless
    /// of whether SDK is going to send the records for the first time or sent
    /// the records previously and is retrying to send the records after a time delay.
    /// </summary>
    public class PackageSendingArgs : RecordsArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PackageSendingArgs"/> class.
        /// </summary>
        /// <param name="records">Records being sent to the backend.</param>
        /// <param name="datapackageIdentifier">The datapackage identifier.</param>
        public PackageSendingArgs(IEnumerable<Record> records, string datapackageIdentifier)
            : base(records)
        {
            DatapackageIdentifier = datapackageIdentifier;
        }

        /// <summary>
        /// Datapackage identifier.
        /// </summary>
        public String DatapackageIdentifier { get; private set; }
    }

    /// <summary>
    /// Event Args which are sent to event handlers when SDK calls back after
    /// it attempted sending the records. SDK is scheduled to retry sending records again.
    /// </summary>
    public class PackageSendRetryingArgs : RecordsArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PackageSendRetryingArgs"/> class.
        /// </summary>
        /// <param name="records">Records being retried for sending.</param>
        /// <param name="lastException">Exception encountered on failed send attempt.</param>
        /// <param name="datapackageIdentifier">The datapackage identifier.</param>
        public PackageSendRetryingArgs(IEnumerable<Record> records, Exception lastException, String datapackageIdentifier)
            : base(records)
        {
            LastException = lastException;
            DatapackageIdentifier = datapackageIdentifier;
        }

        /// <summary>
        /// Gets the last exception.
        /// </summary>
        /// <value>
        /// The last exception.
        /// </value>
        public Exception LastException { get; private set; }

        /// <summary>
        /// Datapackage identifier.
        /// </summary>
        public String DatapackageIdentifier { get; private set; }
    }

    /// <summary>
    /// Event Args which are sent to event handlers when SDK calls back after
    /// records were successfully sent by SDK (protocol and format).
    /// </summary>
    /// <seealso cref="Microsoft.Applications.Telemetry.Events.RecordsArgs" />
    public class PackageSentArgs : RecordsArgs
    {
        private readonly Int32 _numberOfRetries;

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageSentArgs"/> class.
        /// </summary>
        /// <param name="records">Records that were successfully sent to the backend.</param>
        /// <param name="numberOfRetries">The number of retries.</param>
        /// <param name="datapackageIdentifier">The datapackage identifier.</param>
        public PackageSentArgs(IEnumerable<Record> records, Int32 numberOfRetries, String datapackageIdentifier)
            : base(records)
        {
            _numberOfRetries = numberOfRetries;
            DatapackageIdentifier = datapackageIdentifier;
        }

        /// <summary>
        /// Numbers the retries.
        /// </summary>
        /// <returns></returns>
        public Int32 NumRetries()
        {
            return _numberOfRetries;
        }
        /// <summary>
        /// Datapackage identifier.
        /// </summary>
        public String DatapackageIdentifier { get; private set; }
    }

    /// <summary>
    /// Telemetry Manager Events
    /// </summary>
    public class TelemetryManagerEvents
    {
        /// <summary>
        /// Null when built with the parameterless constructor; every forward to the public count
        /// events is then skipped by the null checks.
        /// </summary>
        private TelemetryEvents _publicEvents;

        /// <summary>
        /// Registered callers will be called back when package send attempt failed.
        /// </summary>
        public event PackageSendFailedHandler PackageSendFailed;
        /// <summary>
        /// Registered callers will be called back when package was dropped.
        /// </summary>
        public event PackageDroppedHandler PackageDropped;
        /// <summary>
        /// Registered callers will be called back when sending one or more packages is about to retry.
        /// </summary>
        public event PackageSendRetryingHandler PackageSendRetrying;
        /// <summary>
        /// Registered callers will be called back before one or more packages are sent.
        /// </summary>
        public event PackageSendingHandler PackageSending;
        /// <summary>
        /// Registered callers will be called back when one or more packages are successfully sent.
        /// </summary>
        public event PackageSentHandler PackageSent;

        /// <summary>
        /// Internal events fire for every record, internal KPI tenant tokens included, and cannot
        /// be subscribed to by clients.
        /// </summary>
        internal event AllPackageSentHandler AllPackageSent;
        internal event AllPackageSendFailedHandler AllPackageSendFailed;
        internal event AllPackageDroppedHandler AllPackageDropped;

        internal TelemetryManagerEvents()
        {
        }

        internal TelemetryManagerEvents(TelemetryEvents events)
        {
            // A null TelemetryEvents is checked by Preconditions.IsNotNull before it is stored.
            _publicEvents = Preconditions.IsNotNull(events, nameof(TelemetryEvents));
        }

        internal void TriggerPackageSendFailed(IEnumerable<Record> records, AggregateException exception, String datapackageIdentifier, String tenantToken, EventsDroppedArgs.EventsDroppedReason reason)
        {
            PackageSendFailedArgs args = new PackageSendFailedArgs(records, exception, datapackageIdentifier);
            // The internal event fires before the KPI check, so internal monitoring sees send
            // failures for every tenant token.
            TriggerAllPackageSendFailed(args);

            // Packages with an internal KPI tenant token stop here, so client handlers and public
            // counts never see them.
            if (IsInternalKPIEvent(tenantToken))
            {
                return;
            }

            if (PackageSendFailed != null)
            {
                // Handlers are invoked one by one, so an exception in one does not skip the others
                // or escape to the sender.
                foreach (PackageSendFailedHandler packageSendFailedHandler in PackageSendFailed.GetInvocationList())
                {
                    try
                    {
                        packageSendFailedHandler?.Invoke(this, args);
                    }
                    catch (Exception ex)
                    {
                        Diagnostics.LimitingTraceLogger.TraceError(
                            "Caught exception while triggering PackageSendFailed event. Exception was: {0}", ex);
                    }
                }
            }

            // A failed send is reported publicly as dropped, with the caller's reason; LongCount
            // enumerates the records again.
            _publicEvents?.TriggerEventsDropped(records.LongCount(), reason);
        }

        /// <summary>
        /// Trigger PackageDropped events.
        /// </summary>
        /// <param name="recordsWithMetadatas">Records that are being dropped.</param>
        /// <param name="droppingReason">The dropping reason.</param>
        /// <param name="datapackageIdentifier">The datapackage identifier.</param>
        internal void TriggerPackageDropped(IEnumerable<RecordWithMetadata> recordsWithMetadatas, PackageDroppedArgs.Reason droppingReason, String datapackageIdentifier)
        {
            // Runs on the full set before filtering, so the internal drop metric and internal
            // handlers also count KPI records.
            TriggerAllPackageDropped(recordsWithMetadatas, droppingReason, datapackageIdentifier);

            // Filtering is per record because one package can mix client and internal tenant
            // tokens. ToList fixes the result, so the emptiness check, the args and each count use
            // the same list. For example, with 5 dropped and 2 internal, internal handlers see 5
            // and clients see 3.
            var records = recordsWithMetadatas.Where(recordWithMetadata =>
                    !TenantTokens.ASTTenantTokensSet.Contains(recordWithMetadata.TenantToken))
                .Select(recordWithMetadata => recordWithMetadata.Record).ToList();

            // When every record is internal, no client handler and no public event fires.
            if (records.Any())
            {
                PackageDroppedArgs args = new PackageDroppedArgs(records, droppingReason, datapackageIdentifier);
                if (PackageDropped != null)
                {
                    foreach (PackageDroppedHandler packageDroppedHandler in PackageDropped.GetInvocationList())
                    {
                        try
                        {
                            packageDroppedHandler?.Invoke(this, args);
                        }
                        catch (Exception ex)
                        {
                            Diagnostics.LimitingTraceLogger.TraceError(
                                "Caught exception while triggering RecordsDropped event. Exception was: {0}", ex);
                        }
                    }
                }

                if (_publicEvents != null)
                {
                    // SingleRecordTooBig becomes a public rejection with SizeLimitExceeded, and
                    // the other two reasons become drops. A reason added to
                    // PackageDroppedArgs.Reason without a case here raises no public event.
                    switch (droppingReason)
                    {
                        case PackageDroppedArgs.Reason.Unknown:
                            _publicEvents.TriggerEventsDropped(records.LongCount(), EventsDroppedArgs.EventsDroppedReason.Unknown);
                            break;
                        case PackageDroppedArgs.Reason.SingleRecordTooBig:
                            _publicEvents.TriggerEventsRejected(records.LongCount(), EventsRejectedArgs.EventsRejectedReason.SizeLimitExceeded);
                            break;
                        case PackageDroppedArgs.Reason.MemoryLimitAchieved:
                            _publicEvents.TriggerEventsDropped(records.LongCount(), EventsDroppedArgs.EventsDroppedReason.MemoryLimitReached);
                            break;
                    }
                }
            }
        }

        internal void TriggerPackageSendRetrying(IEnumerable<Record> records, Exception lastException, String datapackageIdentifier, String tenantToken, EventsRetryingArgs.EventsRetryReason reason)
        {
            // Unlike failures, sends and drops, retries have no internal All event, so retries of
            // internal KPI packages raise nothing here.
            if (IsInternalKPIEvent(tenantToken))
            {
                return;
            }
            PackageSendRetryingArgs args = new PackageSendRetryingArgs(records, lastException, datapackageIdentifier);
            if (PackageSendRetrying != null)
            {
                foreach (PackageSendRetryingHandler packageSendRetryingHandler in PackageSendRetrying.GetInvocationList())
                {
                    try
                    {
                        packageSendRetryingHandler?.Invoke(this, args);
                    }
                    catch (Exception ex)
                    {
                        Diagnostics.LimitingTraceLogger.TraceError(
                            "Caught exception while triggering PackageSendRetrying event. Exception was: {0}", ex);
                    }
                }
            }

            // The public retry event uses the reason passed in; it is not derived from
            // lastException.
            _publicEvents?.TriggerEventsRetrying(records.LongCount(), reason);
        }

        internal void TriggerPackageSending(IEnumerable<Record> records, String datapackageIdentifier, String tenantToken)
        {
            // Sending has no public count counterpart; only the package-level event is raised.
            if (IsInternalKPIEvent(tenantToken))
            {
                return;
            }

            PackageSendingArgs args = new PackageSendingArgs(records, datapackageIdentifier);
            if (PackageSending != null)
            {
                foreach (PackageSendingHandler packageSendingHandler in PackageSending.GetInvocationList())
                {
                    try
                    {
                        packageSendingHandler?.Invoke(this, args);
                    }
                    catch (Exception ex)
                    {
                        Diagnostics.LimitingTraceLogger.TraceError(
                            "Caught exception while triggering PackageSending event. Exception was: {0}", ex);
                    }
                }
            }
        }

        internal void TriggerPackageSent(IEnumerable<Record> records, Int32 numberOfRetries, String datapackageIdentifier, String tenantToken)
        {
            PackageSentArgs allPackageSentArgs = new PackageSentArgs(records, numberOfRetries, datapackageIdentifier);
            // The same args instance goes to internal and client handlers, with numberOfRetries
            // passed through unchanged.
            TriggerAllPackageSent(allPackageSentArgs);

            if (IsInternalKPIEvent(tenantToken))
            {
                return;
            }

            if (PackageSent != null)
            {
                foreach (PackageSentHandler packageSentHandler in PackageSent.GetInvocationList())
                {
                    try
                    {
                        packageSentHandler?.Invoke(this, allPackageSentArgs);
                    }
                    catch (Exception ex)
                    {
                        Diagnostics.LimitingTraceLogger.TraceError(
                            "Caught exception while triggering PackageSent event. Exception was: {0}", ex);
                    }
                }
            }

            // The public sent count covers the whole package, because internal KPI packages have
            // already returned above.
            _publicEvents?.TriggerEventsSent(records.LongCount());
        }

        /// <summary>
        /// Internal-only fan-out with the same per-handler exception isolation as the public
        /// triggers.
        /// </summary>
        private void TriggerAllPackageSent(PackageSentArgs args)
        {
            if (AllPackageSent != null)
            {
                foreach (AllPackageSentHandler allPackageSentHandler in AllPackageSent.GetInvocationList())
                {
                    try
                    {
                        allPackageSentHandler?.Invoke(this, args);
                    }
                    catch (Exception ex)
                    {
                        Diagnostics.LimitingTraceLogger.TraceError(
                            "Caught exception while triggering internal AllPackageSent event. Exception was: {0}", ex);
                    }
                }
            }
        }

        private void TriggerAllPackageSendFailed(PackageSendFailedArgs args)
        {
            if (AllPackageSendFailed != null)
            {
                foreach (AllPackageSendFailedHandler allPackageSendFailedHandler in AllPackageSendFailed.GetInvocationList())
                {
                    try
                    {
                        allPackageSendFailedHandler?.Invoke(this, args);
                    }
                    catch (Exception ex)
                    {
                        Diagnostics.LimitingTraceLogger.TraceError(
                            "Caught exception while triggering AllPackageSendFailed event. Exception was: {0}", ex);
                    }
                }
            }
        }

        private void TriggerAllPackageDropped(IEnumerable<RecordWithMetadata> recordsWithMetadatas, PackageDroppedArgs.Reason droppingReason, String datapackageIdentifier)
        {
            // The Select is lazy, so every enumeration by a handler projects the records again.
            PackageDroppedArgs args = new PackageDroppedArgs(recordsWithMetadatas.Select(record => record.Record), droppingReason, datapackageIdentifier);

            // The KPI counter includes every dropped record, internal tenants included; Count
            // enumerates the sequence once more.
            StaticTelemetryManager.UpdateMetricForIntenalKPI(TelemetryManagerMetrics.RecordsDroppedByClientCount, recordsWithMetadatas.Count());

            if (AllPackageDropped != null)
            {
                foreach (AllPackageDroppedHandler allPackageDroppedHandler in AllPackageDropped.GetInvocationList())
                {
                    try
                    {
                        allPackageDroppedHandler?.Invoke(this, args);
                    }
                    catch (Exception ex)
                    {
                        Diagnostics.LimitingTraceLogger.TraceError(
                            "Caught exception while triggering AllRecordsDropped event. Exception was: {0}", ex);
                    }
                }
            }
        }

        private bool IsInternalKPIEvent(String tenantToken)
        {
            // A null or empty token counts as a client token, so such packages reach client
            // handlers.
            if (String.IsNullOrEmpty(tenantToken))
            {
                return false;
            }
            // Membership in TenantTokens.ASTTenantTokensSet alone marks a package as internal.
            return TenantTokens.ASTTenantTokensSet.Contains(tenantToken);
        }

        /// <summary>
        /// Delegate for PackageDropped.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">PackageDroppedArgs.</param>
        public delegate void PackageDroppedHandler(Object sender, PackageDroppedArgs e);

        /// <summary>
        /// Delegate for PackageSendFailed events. 
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">PackageSendFailedArgs.</param>
        public delegate void PackageSendFailedHandler(Object sender, PackageSendFailedArgs e);

        /// <summary>
        /// Delegate for PackageSendRetrying event handler.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">PackageSendRetryingArgs.</param>
        public delegate void PackageSendRetryingHandler(Object sender, PackageSendRetryingArgs e);

        /// <summary>
        /// Delegate for PackageSending event handler.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">PackageSendingArgs.</param>
        public delegate void PackageSendingHandler(Object sender, PackageSendingArgs e);

        /// <summary>
        /// Delegate for PackageSent.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">PackageSentArgs.</param>
        public delegate void PackageSentHandler(Object sender, PackageSentArgs e);

        /// <summary>
        /// Internal delegates keep the handler types of the All events out of the public surface.
        /// </summary>
        internal delegate void AllPackageSentHandler(Object sender, PackageSentArgs e);

        internal delegate void AllPackageSendFailedHandler(Object sender, PackageSendFailedArgs e);

        internal delegate void AllPackageDroppedHandler(Object sender, PackageDroppedArgs e);

    }
}
