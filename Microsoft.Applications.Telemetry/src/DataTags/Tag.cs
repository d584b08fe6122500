namespace Microsoft.Applications.Telemetry.DataTags
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Applications.Telemetry.DataModels;

    /// <summary>
    /// Represents additional info which can be attached to telemetry data.
    /// Generally it's some "mark" which explains how should reporting flow handle logged data
    /// </summary>
    public static class Tag
    {
        /// <summary>
        /// The placeholder printed instead of PII in the ToString output of user and conference
        /// tags. PstnTag prints the same text.
        /// </summary>
        public const string PiiText = "PII not printed";

        /// <summary>
        /// Attaches arbitrary extension to the data
        /// </summary>
        /// <param name="key">corresponds to something meaningful regarding the extension value. Must be unique for each event, where extension would be attached</param>
        /// <param name="value">extension value</param>
        public static ExtensionTag WithExt(string key, string value)
        {
            // The factories only construct tags. Validation runs in the constructors, so a null or
            // empty key throws here, while duplicates fail only in ApplyTo.
            return new ExtensionTag(key, value);
        }

        /// <summary>
        /// Attaches arbitrary extension with Int64 value to the data
        /// </summary>
        /// <param name="key">corresponds to something meaningful regarding the extension value. Must be unique for each event, where extension would be attached</param>
        /// <param name="value">extension value</param>
        public static ExtensionInt64Tag WithExtInt64(string key, long value)
        {
            return new ExtensionInt64Tag(key, value);
        }

        /// <summary>
        /// Attaches arbitrary extension with Double value to the data
        /// </summary>
        /// <param name="key">corresponds to something meaningful regarding the extension value. Must be unique for each event, where extension would be attached</param>
        /// <param name="value">extension value</param>
        public static ExtensionDoubleTag WithExtDouble(string key, double value)
        {
            return new ExtensionDoubleTag(key, value);
        }

        /// <summary>
        /// Attaches information about target user
        /// </summary>
        /// <param name="userName">user name to be included into telemetry</param>
        /// <param name="uiVersion">optional UI version</param>
        /// <param name="pstn">optional PSTN</param>
        /// <param name="endpoint">optional endpoint</param>
        /// <param name="email">optional email </param>
        /// <param name="userExtension">user extension dictionary</param>
        public static UserTag WithTargetUser(
            string userName,
            string uiVersion = null,
            Pstn pstn = null,
            Endpoint endpoint = null,
            string email = null,
            Dictionary<string, string> userExtension = null)
        {
            // Target users are appended to a list, so one record may have several.
            return new UserTag(UserTag.UserType.Target, userName, uiVersion, pstn, endpoint, email, userExtension);
        }

        /// <summary>
        /// Attaches information about initiating user
        /// </summary>
        /// <param name="userName">user name to be included into telemetry</param>
        /// <param name="uiVersion">optional UI version</param>
        /// <param name="pstn">optional PSTN</param>
        /// <param name="endpoint">optional endpoint</param>
        /// <param name="email">optional email </param>
        /// <param name="userExtension">user extension dictionary</param>
        public static UserTag WithInitUser(
            string userName,
            string uiVersion = null,
            Pstn pstn = null,
            Endpoint endpoint = null,
            string email = null,
            Dictionary<string, string> userExtension = null)
        {
            // A record takes only one initiating user. Applying a second one fails.
            return new UserTag(UserTag.UserType.Initiating, userName, uiVersion, pstn, endpoint, email, userExtension);
        }

        /// <summary>
        /// Attaches PSTN information to the data
        /// </summary>
        /// <param name="key">key for which the pstn would be attached to the record</param>
        /// <param name="pstnNumber">the PSTN number</param>
        public static PstnTag WithPstn(string key, string pstnNumber)
        {
            return new PstnTag(key, pstnNumber);
        }

        /// <summary>
        /// Attaches context information to data
        /// </summary>
        /// <param name="key">key for which the context id would be attached to the record</param>
        /// <param name="contextId">context id</param>
        public static ContextIdTag WithContexId(string key, string contextId)
        {
            // The same as new ContextIdTag(key, contextId). The key must be non-empty and the id
            // non-null.
            return new ContextIdTag(key, contextId);
        }

        /// <summary>
        /// Attach conference data to telemetry.
        /// </summary>
        public static ConferenceTag WithConference(string conferenceUri, string domainName, string uriScheme)
        {
            return new ConferenceTag(conferenceUri, domainName, uriScheme);
        }

        /// <summary>
        /// Add an exception detail to the record
        /// </summary>
        /// <param name="exception">the exception</param>
        /// <param name="forceVerboseToString">strigifying method for the tag</param>
        public static ExceptionTag WithException(Exception exception, bool forceVerboseToString = false)
        {
            return new ExceptionTag(exception, forceVerboseToString);
        }

        /// <summary>
        /// Attaches a PII to the record.
        /// </summary>
        public static PIITag WithPII(string piiContent, PIIKind piiKind)
        {
            // The key stays unset until DataTagsHelper.FindTags assigns the argument index, or the
            // caller uses Record.AddPII instead.
            return new PIITag(piiContent, piiKind);
        }
    }
}
