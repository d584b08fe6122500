namespace Microsoft.Applications.Telemetry.DataTags
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Applications.Telemetry.External;
    using Microsoft.Applications.Telemetry.DataModels;

    /// <summary>
    /// Can be used for attaching arbitrary long datas
    /// </summary>
    public class ExtensionInt64Tag : DictionaryBasedTag<long>
    {
        // can throw ArgumentNullException
        public ExtensionInt64Tag(string key, long value)
            : base(key, value, "ExtInt")
        {
        }

        /// <summary>
        /// Int64 values go to record.ExtensionInt64, separately from the string and double
        /// extensions.
        /// </summary>
        protected override Dictionary<string, long> ExtractExtensionDictionary(Record record)
        {
            return record.ExtensionInt64;
        }
    }
}
