/*
 * Holds a PII value and its kind, and on ApplyTo adds them to the record's PII dictionary under a
 * key that must be set beforehand through UpdateKey.
 */
namespace Microsoft.Applications.Telemetry.DataTags
{
    using System.Collections.Generic;
    using Microsoft.Applications.Telemetry.DataModels;

    /// <summary>
    /// Tag to describe a piece of PII corresponding to the data that is tagged.
    /// </summary>
    public class PIITag : IDataTag
    {
        public const string PIIText = "**PII**";
        /// <summary>
        /// The constructor does not set this; DataTagsHelper sets it to the argument index, and
        /// AddPII sets it to the caller's key.
        /// </summary>
        private string _key;

        private readonly string _piiContent;

        private readonly PIIKind _kind;

        public PIITag(string piiContent, PIIKind kind)
        {
            _piiContent = piiContent;
            _kind = kind;
        }

        public void ApplyTo(Record record)
        {
            // The PII dictionary is created on first use.
            if (record.PIIExtensions == null)
            {
                record.PIIExtensions = new Dictionary<string, PII>();
            }

            // Dictionary.Add rejects a duplicate key, so two tags with the same key cannot both
            // land on one record.
            record.PIIExtensions.Add(_key, GetPII());
        }

        public override string ToString()
        {
            // Only the key is printed, never the content; for example, key "2" gives "{2}**PII**".
            if (!string.IsNullOrWhiteSpace(_key))
            {
                return "{" + _key + "}" + PIIText;
            }

            return PIIText;
        }

        internal void UpdateKey(string key)
        {
            _key = key;
        }

        private PII GetPII()
        {
            // Every PII is marked with the O365 scrubber type.
            return new PII()
                       {
                           RawContent = _piiContent,
                           ScrubType = PIIScrubber.O365,
                           Kind = _kind
                       };
        }
    }
}
