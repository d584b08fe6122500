namespace Microsoft.Applications.Telemetry.DataTags
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Applications.Telemetry.External;
    using Microsoft.Applications.Telemetry.DataModels;

    /// <summary>
    /// Can be used for attaching arbitrary double datas
    /// </summary>
    public class ExtensionDoubleTag : DictionaryBasedTag<double>
    {
        // can throw ArgumentNullException
        public ExtensionDoubleTag(string key, double value)
            : base(key, value, "ExtDouble")
        {
        }

        /// <summary>
        /// Double values go to record.ExtensionDouble, separately from the string and Int64
        /// extensions.
        /// </summary>
        protected override Dictionary<string, double> ExtractExtensionDictionary(Record record)
        {
            return record.ExtensionDouble;
        }
    }
}
