namespace Microsoft.Applications.Telemetry
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using System.Net.Http;

    /// <summary>
    /// Manager for kill switches.
    /// </summary>
    internal class KillSwitchManager
    {
        private readonly object syncLock = new object();
        /// <summary>
        /// Maps a tenant token to the UTC time its kill ends. Tokens compare with the default
        /// case-sensitive ordinal comparer.
        /// </summary>
        internal readonly Dictionary<string, DateTime> _tenantKillSwitchDictionary = new Dictionary<string, DateTime>();

        internal const string KillTokensHeader = "kill-tokens";
        internal const string KillDurationSecondsHeader = "kill-duration-seconds";

        internal const string KillSwitchThisRequest = "this-request-only";

        /// <summary>
        /// Set the kill switches based on the response headers.
        /// </summary>
        /// <param name="responseMessage">Optional HTTP response to get kill switch tokens and duration from.</param>
        /// <returns>The tokens killed for this request only, or null otherwise.</returns>
        public IEnumerable<string> SetKillSwitchTenants(HttpResponseMessage responseMessage)
        {
            // The whole parse-and-update runs under syncLock, so concurrent responses and
            // IsTenantKilled checks see consistent end times.
            lock (syncLock)
            {
                if (responseMessage == null)
                {
                    return null;
                }

                // Get the header values from the response
                IEnumerable<string> killTokensHeader = responseMessage.Headers.Contains(KillTokensHeader) ?
                    responseMessage.Headers.GetValues(KillTokensHeader) : null;

                // Only the first value of the duration header is used.
                string killDurationSecondsHeader = responseMessage.Headers.Contains(KillDurationSecondsHeader) ?
                    responseMessage.Headers.GetValues(KillDurationSecondsHeader).First() : null;
                

                // if either header was empty, then return without parsing
                if (killTokensHeader == null || !killTokensHeader.Any() || string.IsNullOrEmpty(killDurationSecondsHeader))
                {
                    return null;
                }

                // If the duration header is a specific instruction to just not retry this request which turned out to be killed after all
                // then return that instruction without settign anything
                if (killDurationSecondsHeader.Equals(KillSwitchThisRequest))
                {
                    // Exact ordinal match. The tokens are returned for the caller to act on but
                    // nothing is stored, so IsTenantKilled is unaffected.
                    return killTokensHeader;
                }

                long durationSeconds;
                // A non-numeric duration makes the whole response ignored, tokens included.
                if (!long.TryParse(killDurationSecondsHeader, out durationSeconds))
                {
                    return null;
                }

                foreach (string tenantToken in killTokensHeader)
                {
                    // Kill durations from the self-describing headers will be relative to the time received, so get the current time.
                    DateTime killEndTime = DateTime.UtcNow.AddSeconds(durationSeconds);
                    // A later response overwrites the end time even when shorter. Duration "3600"
                    // received at 10:00 UTC kills the token until 11:00. A zero or negative
                    // duration gives an end time already treated as expired. A duration beyond the
                    // DateTime range makes AddSeconds throw ArgumentOutOfRangeException.
                    _tenantKillSwitchDictionary[tenantToken] = killEndTime;
                }
            }

            return null;
        }

        /// <summary>
        /// Check whether or not the tenant is killed.
        /// </summary>
        /// <param name="tenantToken">TenantToken to check.</param>
        /// <returns>Whether or not to drop the whole event pack.</returns>
        public bool IsTenantKilled(string tenantToken)
        {
            lock (syncLock)
            {
                // If this tenant isn't in the kill switch dictionary, return early.
                DateTime killEndTime;
                // A null tenantToken throws ArgumentNullException from TryGetValue.
                if (!_tenantKillSwitchDictionary.TryGetValue(tenantToken, out killEndTime))
                {
                    return false;
                }

                // If the kill period has expired, remove it from the dictionary.
                if (killEndTime <= DateTime.UtcNow)
                {
                    // Expired entries are removed only here, when their tenant is next checked.
                    _tenantKillSwitchDictionary.Remove(tenantToken);
                    return false;
                }

                return true;
            }
        }
    }
}
