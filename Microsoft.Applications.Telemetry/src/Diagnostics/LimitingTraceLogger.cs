using System.Diagnostics;
using System.Runtime.Caching;

namespace Microsoft.Applications.Telemetry.Diagnostics
{
    using System;

    /// <summary>
    /// Wrapper class for Trace.Trace&lt;level&gt; messages, caches recently seen messages to 
    /// discard the duplicates.
    /// </summary>
    internal static class LimitingTraceLogger
    {
        /// <summary>
        /// Zero turns suppression off. A change applies only to messages cached afterwards;
        /// existing entries keep their old expiry.
        /// </summary>
        internal static TimeSpan ExpirationTimeSpan = TimeSpan.FromSeconds(60);
        /// <summary>
        /// Replaceable so traces can be redirected, since TraceProvider members are virtual.
        /// </summary>
        internal static TraceProvider InternalTraceProvider = new TraceProvider();

        private static readonly object CacheValue = new object();
        private static readonly object Lock = new object();
        /// <summary>
        /// Entries share the process-wide default cache with any other user of MemoryCache.Default.
        /// </summary>
        private static readonly MemoryCache Cache = MemoryCache.Default;

        internal static TimeSpan CacheExpirationTimeSpan
        {
            get
            {
                return ExpirationTimeSpan;
            }

            set
            {
                ExpirationTimeSpan = value;
            }
        }

        public static void TraceInformation(string msg, params object[] args)
        {
            // Suppression keys on the format string only. Within the window the same msg with
            // different args is dropped: "Failed {0}" with "a" and then "b" logs only "a".
            if (CacheMessageAdded(msg))
            {
                InternalTraceProvider.TraceInformation(msg, args);
            }
        }

        public static void TraceWarning(string msg, params object[] args)
        {
            if (CacheMessageAdded(msg))
            {
                InternalTraceProvider.TraceWarning(msg, args);
            }
        }
        
        public static void TraceError(string msg, params object[] args)
        {
            if (CacheMessageAdded(msg))
            {
                InternalTraceProvider.TraceError(msg, args);
            }
        }

        public static void TraceDebug(string msg, params object[] args)
        {
        }

        /// <summary>
        /// Returns true when msg should be written. Expiry is absolute, counted from the first
        /// write, and suppressed repeats do not extend it. A null msg makes Contains throw
        /// ArgumentNullException.
        /// </summary>
        private static bool CacheMessageAdded(string msg)
        {
            if (ExpirationTimeSpan == TimeSpan.Zero)
            {
                return true;
            }

            // We don't have a Lazy-only Add method, but there is AddOrGetExisting which is thread-safe 
            // but ends up paying the cost of creating complex objects even in the case where the item exists already.
            // To fix this we check if the item is contained, and only add it if it is not there.  We add a lock here
            // primarily to make sure only one thread gets to do the add and hence pay the whole cost of creatating 
            // and inserting the item into the cache.
            lock (Lock)
            {
                if (Cache.Contains(msg))
                {
                    return false;
                }

                // Contains was just false under the same lock, so Add normally succeeds and
                // returns true.
                return Cache.Add(
                    msg,
                    CacheValue,
                    new DateTimeOffset(DateTime.Now.Add(CacheExpirationTimeSpan)));
            }
        }
    }

    /// <summary>
    /// Base class for debugging trace writing.
    /// </summary>
    public class TraceProvider
    {
        public virtual void TraceDebug(string msg, params object[] args)
        {
        }

        public virtual void TraceError(string msg, params object[] args)
        {
            Trace.TraceError(msg, args);
        }

        public virtual void TraceWarning(string msg, params object[] args)
        {
            Trace.TraceWarning(msg, args);
        }

        public virtual void TraceInformation(string msg, params object[] args)
        {
            Trace.TraceInformation(msg, args);
        }
    }
}
