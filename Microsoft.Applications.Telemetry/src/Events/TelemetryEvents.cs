using System;

namespace Microsoft.Applications.Telemetry.Events
{
    /// <summary>
    /// Event Args which are sent to event handlers when SDK calls back after
    /// events are rejected from being added to package for sending.
    /// </summary>
    public class EventsRejectedArgs : TelemetryEventsArgs
    {
        /// <summary>
        /// Indicates why events are rejected by SDK.
        /// </summary>
        public enum EventsRejectedReason
        {
            /// <summary>
            /// The size of the offending event(s) is larger than the allowed size limit
            /// for an event in the current version of the SDK.
            /// </summary>
            SizeLimitExceeded = 0
        }

        /// <summary>
        /// Only SDK code creates these args; the reason cannot change after construction, so every
        /// handler reads the same value.
        /// </summary>
        internal EventsRejectedArgs(long eventsCount, EventsRejectedReason reason) : base(eventsCount)
        {
            RejectedReason = reason;
        }

        /// <summary>
        /// Indicates why event was rejected.
        /// </summary>
        public EventsRejectedReason RejectedReason { get; private set; }
    }

    /// <summary>
    /// Event Args which are sent to event handlers when SDK calls back after
    /// it attempted sending events and is retrying to send the events again after
    /// certain time delay.
    /// </summary>
    public class EventsRetryingArgs : TelemetryEventsArgs
    {
        /// <summary>
        /// Indicates why events are being retried by SDK.
        /// </summary>
        public enum EventsRetryReason
        {
            /// <summary>
            /// The grant backend, which is the destination that the SDK sends events to, returned
            /// a HTTP status that the SDK thinks is retryable. Transient network and server issues
            /// can cause retryable HTTP status returns. For example, 502 Bad Gateway and 503 
            /// Service Unavailable are 2 of the common HTTP statuses that can be retried. Some HTTP
            /// statuses can be either retryable or non-retryable depending on the situation.
            /// The SDK usually retries many times for retryable HTTP status returns until it is able to
            /// successfully send the events without any issues or reaches exceeds the maximum retry count.
            /// </summary>
            RetryableHttpStatus = 0,
            /// <summary>
            /// An exception occurred during a previous attempt to send events and the events were 
            /// removed from queue for sending. As a result, telemetry manager had to add these events
            /// back to the queue again for sending.
            /// </summary>
            EventsRetriedAfterDequeue
        }
        internal EventsRetryingArgs(long eventsCount, EventsRetryReason reason) : base(eventsCount)
        {
            RetryReason = reason;
        }

        /// <summary>
        /// Indicates why events are being retried.
        /// </summary>
        public EventsRetryReason RetryReason { get; private set; }
    }

    /// <summary>
    /// Event Args which are sent to event handlers when SDK calls back after
    /// events have been dropped by SDK and SDK no longer attempts to send
    /// the events to the backend.
    /// </summary>
    /// <seealso cref="Microsoft.Applications.Telemetry.Events.TelemetryEventsArgs" />
    public class EventsDroppedArgs : TelemetryEventsArgs
    {
        /// <summary>
        /// Indicates why events are dropped by SDK.
        /// </summary>
        public enum EventsDroppedReason
        {
            /// <summary>
            /// Indicates that events are dropped for unknown reason.
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// Indicates that the grant backend, which is the destination that the SDK sends events to, returned
            /// with an HTTP status that the SDK considers non-retryable. Mostly indicates permission related problems with
            /// tenant token like an invalid or expired token.
            /// </summary>
            NonRetryableHttpStatus,
            /// <summary>
            /// Indicates that the maximum dequeue count for the event(s) was reached before the SDK could 
            /// successfully send the event(s).
            /// </summary>
            DequeueCountExceeded,
            /// <summary>
            /// Indicates that the SDK ran out of memory allocated for the incoming and pending events.
            /// Events will be dropped when memory limit is reached.
            /// </summary>
            MemoryLimitReached,
            /// <summary>
            /// INTERNAL USE ONLY. DO NOT USE.
            /// By design, SDK does not send events to the backend if a tenant token belonging to
            /// certain old OneCollector notification services is encountered to prevent unneeded
            /// traffic overhead on services receiving those tenant tokens. 
            /// </summary>
            TenantTokenKilled
        }
        internal EventsDroppedArgs(long eventsCount, EventsDroppedReason reason) : base(eventsCount)
        {
            DroppedReason = reason;
        }
        /// <summary>
        /// Indicates why events were dropped.
        /// </summary>
        public EventsDroppedReason DroppedReason { get; private set; }
    }

    /// <summary>
    /// Event Args which are sent to event handlers when SDK calls back after
    /// events have been successfully sent by SDK (protocol and format).
    /// </summary>
    public class EventsSentArgs : TelemetryEventsArgs
    {
        /// <summary>
        /// Carries only the count, since a successful send has no reason to report.
        /// </summary>
        internal EventsSentArgs(long eventsCount) : base(eventsCount) { }
    }

    /// <summary>
    /// Telemetry events that aren't related to internal telemetry manager logic.
    /// </summary>
    public class TelemetryEvents
    {
        /// <summary>
        /// Registered callers will be called back when one or more events are successfully sent.
        /// </summary>
        public event EventsSentHandler EventsSent;
        /// <summary>
        /// Delegate for EventsSent.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">EventsSentArgs.</param>
        public delegate void EventsSentHandler(object sender, EventsSentArgs e);

        /// <summary>
        /// Registered callers will be called back when one or more events are dropped.
        /// </summary>
        public event EventsDroppedHandler EventsDropped;

        /// <summary>
        /// Delegate for EventsDroppedEvent.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">EventsDroppedArgs.</param>
        public delegate void EventsDroppedHandler(object sender, EventsDroppedArgs e);

        /// <summary>
        /// Registered callers will be called back when one or more events are rejected.
        /// </summary>
        public event EventsRejectedHandler EventsRejected;

        /// <summary>
        /// Delegate for EventsRejected.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">EventsRejectedArgs.</param>
        public delegate void EventsRejectedHandler(object sender, EventsRejectedArgs e);

        /// <summary>
        /// Registered callers will be called back when one or more events are being retried
        /// for sending.
        /// </summary>
        public event EventsRetryingHandler EventsRetrying;

        /// <summary>
        /// Delegate for EventsRetrying.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">EventsRetryingArgs.</param>
        public delegate void EventsRetryingHandler(object sender, EventsRetryingArgs e);

        /// <summary>
        /// TelemetryManagerEvents calls this only after records with internal KPI tenant tokens
        /// have been filtered out, so the count covers client records.
        /// </summary>
        internal void TriggerEventsSent(long eventsCount)
        {
            // One args object is shared by every handler, so all of them see the same count.
            EventsSentArgs args = new EventsSentArgs(eventsCount);
            // With no subscriber nothing is invoked; the args are still allocated first.
            if (EventsSent != null)
            {
                // Handlers are invoked one at a time from the invocation list so that one that
                // throws does not stop the rest; a plain multicast call would skip every handler
                // after the first exception.
                foreach (EventsSentHandler eventHandler in EventsSent.GetInvocationList())
                {
                    try
                    {
                        eventHandler?.Invoke(this, args);
                    }
                    catch (Exception ex)
                    {
                        // Handler exceptions are traced through LimitingTraceLogger and never
                        // propagate back into the sending path.
                        Diagnostics.LimitingTraceLogger.TraceError(
                            "Caught exception while triggering EventsSent event. Exception was: {0}", ex);
                    }
                }
            }
        }

        /// <summary>
        /// The reason is either passed through from a failed send or mapped from
        /// PackageDroppedArgs.Reason by TelemetryManagerEvents.
        /// </summary>
        internal void TriggerEventsDropped(long eventsCount, EventsDroppedArgs.EventsDroppedReason reason)
        {
            EventsDroppedArgs args = new EventsDroppedArgs(eventsCount, reason);
            if (EventsDropped != null)
            {
                // Same per-handler isolation as TriggerEventsSent: a throwing subscriber cannot
                // hide the drop from the others.
                foreach (EventsDroppedHandler eventHandler in EventsDropped.GetInvocationList())
                {
                    try
                    {
                        eventHandler?.Invoke(this, args);
                    }
                    catch (Exception ex)
                    {
                        Diagnostics.LimitingTraceLogger.TraceError(
                            "Caught exception while triggering EventsDropped event. Exception was: {0}", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Raised for records too large to add to a package, mapped from
        /// PackageDroppedArgs.Reason.SingleRecordTooBig.
        /// </summary>
        internal void TriggerEventsRejected(long eventsCount, EventsRejectedArgs.EventsRejectedReason reason)
        {
            EventsRejectedArgs args = new EventsRejectedArgs(eventsCount, reason);
            if (EventsRejected != null)
            {
                // Same per-handler isolation as the other triggers.
                foreach (EventsRejectedHandler eventHandler in EventsRejected.GetInvocationList())
                {
                    try
                    {
                        eventHandler?.Invoke(this, args);
                    }
                    catch (Exception ex)
                    {
                        Diagnostics.LimitingTraceLogger.TraceError(
                            "Caught exception while triggering EventsRejected event. Exception was: {0}", ex);
                    }
                }
            }
        }

        /// <summary>
        /// The retry reason arrives unchanged from TriggerPackageSendRetrying.
        /// </summary>
        internal void TriggerEventsRetrying(long eventsCount, EventsRetryingArgs.EventsRetryReason reason)
        {
            EventsRetryingArgs args = new EventsRetryingArgs(eventsCount, reason);
            if (EventsRetrying != null)
            {
                // Same per-handler isolation as the other triggers.
                foreach (EventsRetryingHandler eventHandler in EventsRetrying.GetInvocationList())
                {
                    try
                    {
                        eventHandler?.Invoke(this, args);
                    }
                    catch (Exception ex)
                    {
                        Diagnostics.LimitingTraceLogger.TraceError(
                            "Caught exception while triggering EventsRetrying event. Exception was: {0}", ex);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Event Args which are sent to event handlers from a TelemetryEvents callback.
    /// </summary>
    public class TelemetryEventsArgs
    {
        /// <summary>
        /// A long because callers pass Enumerable.LongCount results.
        /// </summary>
        internal TelemetryEventsArgs(long eventsCount)
        {
            EventsCount = eventsCount;
        }

        /// <summary>
        /// Gets the number of events.
        /// </summary>
        /// <value>
        /// The events count.
        /// </value>
        public long EventsCount { get; private set; }

    }
}
