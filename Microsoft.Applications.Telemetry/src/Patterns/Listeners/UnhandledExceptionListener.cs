using System;
using System.Collections.Generic;

namespace Microsoft.Applications.Telemetry.Patterns.Listeners
{
    /// <summary>
    /// Subscribed to AppDomain.UnhandledException from construction until FlushAndDispose.
    /// </summary>
    internal class UnhandledExceptionListener
    {
        private readonly ILogger _logger;
        private bool _disposingStarted;

        // Event properties
        private const String UnhandledExceptionEventName = "UnhandledExceptionFailure";

        // Lock for thread safety when messing with listener disposal
        private readonly System.Threading.ReaderWriterLockSlim _unhandledExceptionListenerLock = new System.Threading.ReaderWriterLockSlim();

        /// <summary>
        /// Class to execute code on unhandled exceptions for the system failure listener.
        /// </summary>
        internal UnhandledExceptionListener(ILogger logger)
        {
            // The logger is checked before subscribing, so a failed check leaves no handler
            // attached.
            _logger = External.Preconditions.IsNotNull(logger, "Logger is required.");

            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;
        }

        /// <summary>
        /// Disposes of UnhandledExceptionListener.
        /// </summary>
        public void FlushAndDispose()
        {
            // The write lock waits for any handler holding the read lock. After this returns, the
            // listener logs nothing more.
            _unhandledExceptionListenerLock.EnterWriteLock();
            try
            {
                _disposingStarted = true;

                AppDomain.CurrentDomain.UnhandledException -= UnhandledExceptionHandler;
            }
            finally
            {
                _unhandledExceptionListenerLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Gets the raw properties for the event from an object representing an exception. Marked internal to make this method available to unit tests.
        /// </summary>
        /// <param name="exception">Unhandled exception.</param>
        /// <returns>
        /// Dictionary containing the raw event properties.
        /// </returns>
        internal EventProperties GetPropertiesFromExceptionObject(Exception exception)
        {
            EventProperties failureExceptionEvent = new EventProperties {Name = UnhandledExceptionEventName};
            failureExceptionEvent.SetProperty("Source", exception.Source, PiiType.None);
            failureExceptionEvent.SetProperty("StackTrace", exception.StackTrace, PiiType.None);
            // TargetSite and InnerException may be null. Null is stored as the property value
            // instead of calling ToString.
            failureExceptionEvent.SetProperty("TargetSite", exception.TargetSite != null ? exception.TargetSite.ToString() : null, PiiType.None);
            failureExceptionEvent.SetProperty("InnerException", exception.InnerException != null ? exception.InnerException.ToString() : null, PiiType.None);
            failureExceptionEvent.SetProperty("HResult", exception.HResult, PiiType.None);

            return failureExceptionEvent;
        }

        /// <summary>
        /// A failure event is created from the provided exception object and logged.
        /// </summary>
        /// <param name="exceptionObject">Exception in the form of a null-able object.</param>
        internal void CreateFailureEventForExceptionObject(Object exceptionObject)
        {
            // ExceptionObject is typed object and need not be an Exception. After logging, the
            // call waits on TelemetryManager.WaitUntilAllRecordsAreSent before returning.
            var exception = exceptionObject as Exception;

            if (exception == null)
            {
                EventProperties failureExceptionEvent = new EventProperties {Name = UnhandledExceptionEventName};

                // For a non-Exception object, its type name is the signature and its ToString() is
                // the detail.
                _logger.LogFailure(exceptionObject.GetType().ToString(), exceptionObject.ToString(), "Unhandled Exceptions", Guid.NewGuid().ToString(), failureExceptionEvent);

            }
            else
            {
                EventProperties failureExceptionEvent = GetPropertiesFromExceptionObject(exception);
                // The signature has the form "<exception type>_<Source>_<HResult>".
                _logger.LogFailure(exception.GetType().ToString() + "_" + exception.Source + "_" + exception.HResult, exception.Message, "Unhandled Exceptions", Guid.NewGuid().ToString(), failureExceptionEvent);
            }
            ((TelemetryManager)StaticTelemetryManager.GetInstanceForDependencyInjection()).WaitUntilAllRecordsAreSent();
        }

        /// <summary>
        /// This is the unhandled exception handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="exceptionEvent">Unhandled exception event (not specifically of type exception).</param>
        private void UnhandledExceptionHandler(Object sender, UnhandledExceptionEventArgs exceptionEvent)
        {
            // Several crashing threads may log at once under the read lock, and FlushAndDispose is
            // kept out meanwhile.
            _unhandledExceptionListenerLock.EnterReadLock();
            try
            {
                // A handler already running when unsubscribe happens finds the flag set and logs
                // nothing.
                if (!_disposingStarted)
                {
                    CreateFailureEventForExceptionObject(exceptionEvent.ExceptionObject);
                }
            }
            finally
            {
                _unhandledExceptionListenerLock.ExitReadLock();
            }
        }

    }
}
