namespace Microsoft.Applications.Telemetry.DataTags
{
    using System.Collections.Generic;
    using Microsoft.Applications.Telemetry.DataModels;

    /// <summary>
    /// Tag to describe an arbitrary extension corresponding to the data that is tagged.
    /// </summary>
    public class ExtensionTag : DictionaryBasedTag<string>
    {
        /// <summary>
        /// Constructs Extension tag
        /// </summary>
        /// <param name="key">key under which extension is to be associated while logging</param>
        /// <param name="value">extension value</param>
        public ExtensionTag(string key, string value) : base(key, value, "Ext")
        {
        }

        /// <summary>
        /// String values go to record.Extension. A duplicate key is rejected by the base ApplyTo.
        /// </summary>
        protected override Dictionary<string, string> ExtractExtensionDictionary(Record record)
        {
            return record.Extension;
        }
    }
}
