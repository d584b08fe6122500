namespace Microsoft.Applications.Telemetry.DataTags
{
    using Microsoft.Applications.Telemetry.DataModels;

    /// <summary>
    /// PII Extensions.
    /// </summary>
    public static class PIIExtensionMethods
    {
        /// <summary>
        /// Adds PII to the record.
        /// </summary>
        public static void AddPII(this Record record, string key, string pii, PIIKind piiKind)
        {
            var tag = new PIITag(pii, piiKind);
            // The key must be set before ApplyTo, because ApplyTo uses it as the dictionary key.
            tag.UpdateKey(key);
            tag.ApplyTo(record);
        }
    }
}
