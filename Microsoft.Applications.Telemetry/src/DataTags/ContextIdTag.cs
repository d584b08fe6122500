namespace Microsoft.Applications.Telemetry.DataTags
{
    using System.Collections.Generic;
    using Microsoft.Applications.Telemetry.DataModels;
    using Microsoft.Applications.Telemetry.External;

    /// <summary>
    /// Tag to describe a context id corresponding to the data that is tagged.
    /// </summary>
    public class ContextIdTag : DictionaryBasedTag<string>
    {
        /// <summary>
        /// Constructs ctxid tag
        /// </summary>
        /// <param name="key">key under which contextid is logged</param>
        /// <param name="contextId">context id</param>
        public ContextIdTag(string key, string contextId) : base(key, contextId, "CtxId")
        {
        }

        /// <summary>
        /// Writes into record.ContextIds. A key already present there is rejected by the base
        /// ApplyTo.
        /// </summary>
        protected override Dictionary<string, string> ExtractExtensionDictionary(Record record)
        {
            return record.ContextIds;
        }
    }
}
