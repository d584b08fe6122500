using System.Collections.Generic;

namespace Microsoft.Applications.Telemetry.DataTags
{
    using Microsoft.Applications.Telemetry.DataModels;

    /// <summary>
    /// Tag to describe PSTN number of system/user for the data that is tagged.
    /// </summary>
    public class PstnTag : DictionaryBasedTag<Pstn>
    {
        /// <summary>
        /// Constructs a PSTN tag, to be included into data.
        /// </summary>
        public PstnTag(string key, string pstnNumber) : base(key, new Pstn(pstnNumber), "Pstn")
        {
        }

        protected override Dictionary<string, Pstn> ExtractExtensionDictionary(Record record)
        {
            // The number is stored under Key in PstnNumbersComposite.
            return record.PstnNumbersComposite;
        }

        /// <summary>
        /// Keeps the phone number out of ToString, e.g. "Pstn(home-&gt;PII not printed)".
        /// </summary>
        protected override string ValueToString()
        {
            return "PII not printed";
        }
    }
}
