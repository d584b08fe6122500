/*
 * Reports the current UTC time and the number of whole milliseconds elapsed since the Unix epoch.
 * Subclasses may override Now, but the static helper always reads the real clock through a shared
 * base instance.
 */
using System;

namespace Microsoft.Applications.Telemetry.External
{
    internal class Clock
    {
        private static readonly Clock _singleton = new Clock();
        private static readonly DateTime UnixEpoch = new DateTime(1970, 01, 01, 0, 0, 0, DateTimeKind.Utc);

        public Clock()
        {
        }

        public virtual DateTime Now
        {
            get
            {
                return DateTime.UtcNow;
            }
        }

        public long NowMillisFromEpoch
        {
            get
            {
                // The TimeSpan difference is converted from a double, and the cast drops any
                // fractional millisecond toward zero.
                return (long)(this.Now - Clock.UnixEpoch).TotalMilliseconds;
            }
        }

        public static long GetNowMillisFromEpoch()
        {
            return _singleton.NowMillisFromEpoch;
        }
    }
}
