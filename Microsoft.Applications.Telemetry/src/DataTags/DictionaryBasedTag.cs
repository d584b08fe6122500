/*
 * Base for tags that store one key/value pair into a dictionary on the record chosen by the
 * subclass, with a description string used in check messages and in ToString.
 */
namespace Microsoft.Applications.Telemetry.DataTags
{
    using System.Collections.Generic;
    using Microsoft.Applications.Telemetry.DataModels;
    using Microsoft.Applications.Telemetry.External;

    public abstract class DictionaryBasedTag<TValue> : IDataTag
    {
        protected readonly string Key;
        protected readonly TValue Value;
        private readonly string _dataDescription;

        protected DictionaryBasedTag(string key, TValue value, string dataDescription)
        {
            // The description is validated first because the key and value messages embed it.
            _dataDescription = Preconditions.IsNotNull(dataDescription, "dataDescription mustn't be null");
            
            Key = Preconditions.IsNotNullOrEmpty(key, "Tag key must be neither null nor empty for {0}", _dataDescription);
            Value = Preconditions.IsNotNull(value, "Tag value mustn't be null for {0}", _dataDescription);
        }

        public void ApplyTo(Record record)
        {
            Dictionary<string, TValue> extensionDictionary = ExtractExtensionDictionary(record);

            // A key may be written only once per dictionary; for example, a second ExtensionTag
            // with key "a" applied to the same record trips this check.
            Preconditions.IsTrue(
                !extensionDictionary.ContainsKey(Key),
                "The data has been already tagged with key [{0}] for {1}",
                Key,
                _dataDescription);

            extensionDictionary[Key] = Value;
        }

        protected abstract Dictionary<string, TValue> ExtractExtensionDictionary(Record record);

        /// <summary>
        /// Subclasses override this to keep sensitive values out of ToString, as PstnTag does.
        /// </summary>
        protected virtual string ValueToString()
        {
            return Value.ToString();
        }

        public override string ToString()
        {
            return string.Format("{0}({1}->{2})", _dataDescription, Key, ValueToString());
        }
    }
}
