namespace Microsoft.Applications.Telemetry
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Applications.Telemetry.External;

    /// <summary>
    /// Set of custom properties of a event.
    /// </summary>
    public class EventProperties
    {
        /// <summary>
        /// Enum to hold all properties types.
        /// </summary>
        internal enum DictionaryTypeEnum
        {
            /// <summary>
            /// String dictionary.
            /// </summary>
            String,

            /// <summary>
            /// Int64 dictionary.
            /// </summary>
            Long,

            /// <summary>
            /// Double dictionary.
            /// </summary>
            Double,

            /// <summary>
            /// Boolean dictionary.
            /// </summary>
            Bool,

            /// <summary>
            /// DateTime dictionary.
            /// </summary>
            DateTime,

            /// <summary>
            /// Guid dictionary.
            /// </summary>
            Guid
        }

        /// <summary>
        /// telemetry type, must not be null.
        /// </summary>
        private string _type;

        /// <summary>
        /// Prefix for custom properties to make sure there will be no conflict when merging 
        /// the set of custom properties with the reserved properties.
        /// </summary>
        private readonly string customPrefix = "custom.";

        #region Private data fields
        /// <summary>
        /// Every key in propertiesKeys is present in exactly one typed dictionary, the one its
        /// DictionaryTypeEnum tag names. Properties, Merge and RemoveKeyFromDictionaries index that
        /// dictionary by the tag, so a tagged key missing from it throws KeyNotFoundException.
        /// </summary>
        internal readonly Dictionary<string, string> propertiesString = new Dictionary<string, string>();
        internal readonly Dictionary<string, long> propertiesLong = new Dictionary<string, long>();
        internal readonly Dictionary<string, double> propertiesDouble = new Dictionary<string, double>();
        internal readonly Dictionary<string, bool> propertiesBool = new Dictionary<string, bool>();
        internal readonly Dictionary<string, System.DateTime> propertiesDateTime = new Dictionary<string, System.DateTime>();
        internal readonly Dictionary<string, System.Guid> propertiesGuid = new Dictionary<string, System.Guid>();
        /// <summary>
        /// Holds only keys whose kind is not PiiType.None, and only keys that are also in
        /// propertiesKeys.
        /// </summary>
        internal readonly Dictionary<string, PiiType> piiProperties = new Dictionary<string, PiiType>();
        internal readonly Dictionary<string, DictionaryTypeEnum> propertiesKeys = new Dictionary<string, DictionaryTypeEnum>();
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="EventProperties"/> class.
        /// </summary>
        public EventProperties()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EventProperties"/> class.
        /// <param name="name">String event name, must not be null.</param>
        /// </summary>
        public EventProperties(string name)
        {
            // Only null is rejected; an empty name is accepted.
            Preconditions.IsNotNull(name, "name");
            this.Name = name;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EventProperties"/> class.
        /// <param name="name">String event name, must not be null.</param>
        /// <param name="properties">set of string properties.</param>
        /// </summary>
        public EventProperties(string name, IEnumerable<KeyValuePair<string, string>> properties)
        {
            // properties is checked before name, so when both are null the failure names
            // properties.
            Preconditions.IsNotNull(properties, "properties");
            Preconditions.IsNotNull(name, "name");
            this.Name = name;
            foreach (KeyValuePair<string, string> pair in properties)
            {
                // Resolves to the string overload, so every value is stored as a string with no
                // PII kind. A duplicate key overwrites the earlier pair. An invalid key stops the
                // constructor with earlier pairs already stored.
                this.SetProperty(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EventProperties"/> class.
        /// <param name="name">String event name, must not be null.</param>
        /// <param name="properties">set of mixed properties. must not be null.</param>
        /// </summary>
        public EventProperties(string name, IEnumerable<KeyValuePair<string, object>> properties)
        {
            Preconditions.IsNotNull(properties, "properties");
            Preconditions.IsNotNull(name, "name");
            this.Name = name;
            foreach (KeyValuePair<string, object> pair in properties)
            {
                // Goes through the runtime-type dispatch in SetProperty(string, object). A null
                // value throws there because GetType is called on it.
                this.SetProperty(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Gets or sets the set of properties that doesn't have a defined meaning in Semantic Model.
        /// </summary>
        public Dictionary<string, object> Properties
        {
            get
            {
                // A fresh dictionary is built on every read, so changes to the returned object
                // never reach this instance. Entries come out in propertiesKeys order.
                var returnDictionary = new Dictionary<string, object>();

                foreach (KeyValuePair<string, DictionaryTypeEnum> pair in this.propertiesKeys)
                {
                    switch (pair.Value)
                    {
                        case DictionaryTypeEnum.String:
                            returnDictionary.Add(pair.Key, this.propertiesString[pair.Key]);
                            break;
                        case DictionaryTypeEnum.Long:
                            returnDictionary.Add(pair.Key, this.propertiesLong[pair.Key]);
                            break;
                        case DictionaryTypeEnum.Double:
                            returnDictionary.Add(pair.Key, this.propertiesDouble[pair.Key]);
                            break;
                        case DictionaryTypeEnum.Bool:
                            returnDictionary.Add(pair.Key, this.propertiesBool[pair.Key]);
                            break;
                        case DictionaryTypeEnum.DateTime:
                            returnDictionary.Add(pair.Key, this.propertiesDateTime[pair.Key]);
                            break;
                        case DictionaryTypeEnum.Guid:
                            returnDictionary.Add(pair.Key, this.propertiesGuid[pair.Key]);
                            break;
                    }
                }

                return returnDictionary;
            }

            set
            {
                // Assignment replaces every property and drops every PII mark, since the object
                // overload always stores PiiType.None. A null value throws in the foreach after
                // the dictionaries are already cleared, leaving the instance empty.
                this.ClearAllDictionaries();

                foreach (KeyValuePair<string, object> pair in value)
                {
                    this.SetProperty(pair.Key, pair.Value);
                }
            }
        }

        /// <summary>
        /// Gets the PII kind of the properties that would be specified using
        /// SetProperty api only.
        /// </summary>
        public IReadOnlyDictionary<string, PiiType> PiiProperties
        {
            get
            {
                // This is the live dictionary behind a read-only interface, so later SetProperty
                // calls show up in a reference obtained earlier.
                return piiProperties;
            }
        }

        /// <summary>
        /// Gets or sets the Event Time.
        /// </summary>
        public Nullable<DateTime> Timestamp { get; set; }

        /// <summary>
        /// Gets or sets the Event Name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the Event Type.
        /// </summary>
        public string Type
        {
            get
            {
                return _type;
            }
            set
            {
                // The value is validated without the prefix and stored with it. Assigning
                // "Purchase" stores "custom.Purchase", so the getter never returns the assigned
                // text. IsTypeSetInternaly is left as it was.
                _type = customPrefix + Preconditions.IsValidRecordType(value, "Type does not conform to regular expression ^[a-zA-Z0-9]([a-zA-Z0-9]|_){2,98}[a-zA-Z0-9]$");
            }
        }

        /// <summary>
        /// Gets a value indicating whether is type set internaly or not.
        /// </summary>
        internal bool IsTypeSetInternaly { get; set; }

        /// <summary>
        /// Method to add a string property to the properties collection.
        /// </summary>
        /// <param name="key">The name of the property.</param>
        /// <param name="value">The value for the property.</param>
        /// <param name="piiKind">
        /// PII kind of the field being set. Default value is None kind
        /// which means that the field is not a PII field.
        /// </param>
        /// <returns>EventProperties.</returns>
        public EventProperties SetProperty(string key, string value, PiiType piiKind = PiiType.None)
        {
            // Key validation comes first, so a rejected key leaves the instance unchanged.
            Preconditions.IsValidRecordExtensionKey(key);

            // Evicting the key from every dictionary first keeps the one-dictionary rule when a
            // key changes type. Without it, "n" set as long and then as string would sit in both
            // dictionaries.
            this.RemoveKeyFromDictionaries(key);

            this.propertiesString[key] = value;
            this.propertiesKeys[key] = DictionaryTypeEnum.String;

            // Same pattern in every typed overload: validate, evict, store the value and its tag,
            // then set or clear the PII kind. A None kind clears any earlier mark for the key.
            if (piiKind != PiiType.None)
            {
                this.piiProperties[key] = piiKind;
            }
            else
            {
                this.piiProperties.Remove(key);
            }

            return this;
        }

        /// <summary>
        /// Method to add a double property to the properties collection.
        /// </summary>
        /// <param name="key">The name of the property.</param>
        /// <param name="value">The value for the property.</param>
        /// <param name="piiKind">
        /// PII kind of the field being set. Default value is None kind
        /// which means that the field is not a PII field.
        /// </param>
        /// <returns>EventProperties.</returns>
        public EventProperties SetProperty(string key, double value, PiiType piiKind = PiiType.None)
        {
            Preconditions.IsValidRecordExtensionKey(key);

            this.RemoveKeyFromDictionaries(key);

            this.propertiesDouble[key] = value;
            this.propertiesKeys[key] = DictionaryTypeEnum.Double;
 
            if (piiKind != PiiType.None)
            {
                this.piiProperties[key] = piiKind;
            }
            else
            {
                this.piiProperties.Remove(key);
            }
            return this;
        }

        /// <summary>
        /// Method to add a long property to the properties collection.
        /// </summary>
        /// <param name="key">The name of the property.</param>
        /// <param name="value">The value for the property.</param>
        /// <param name="piiKind">
        /// PII kind of the field being set. Default value is None kind
        /// which means that the field is not a PII field.
        /// </param>
        /// <returns>EventProperties.</returns>
        public EventProperties SetProperty(string key, long value, PiiType piiKind = PiiType.None)
        {
            Preconditions.IsValidRecordExtensionKey(key);

            this.RemoveKeyFromDictionaries(key);

            this.propertiesLong[key] = value;
            this.propertiesKeys[key] = DictionaryTypeEnum.Long;

            if (piiKind != PiiType.None)
            {
                this.piiProperties[key] = piiKind;
            }
            else
            {
                this.piiProperties.Remove(key);
            }

            return this;
        }

        /// <summary>
        /// Method to add a boolean property to the properties collection.
        /// </summary>
        /// <param name="key">The name of the property.</param>
        /// <param name="value">The value for the property.</param>
        /// <param name="piiKind">
        /// PII kind of the field being set. Default value is None kind
        /// which means that the field is not a PII field.
        /// </param>
        /// <returns>EventProperties.</returns>
        public EventProperties SetProperty(string key, bool value, PiiType piiKind = PiiType.None)
        {
            Preconditions.IsValidRecordExtensionKey(key);

            this.RemoveKeyFromDictionaries(key);

            this.propertiesBool[key] = value;
            this.propertiesKeys[key] = DictionaryTypeEnum.Bool;

            if (piiKind != PiiType.None)
            {
                this.piiProperties[key] = piiKind;
            }
            else
            {
                this.piiProperties.Remove(key);
            }

            return this;
        }

        /// <summary>
        /// Method to add a DataTime property to the properties collection.
        /// </summary>
        /// <param name="key">The name of the property.</param>
        /// <param name="value">The value for the property.</param>
        /// <param name="piiKind">
        /// PII kind of the field being set. Default value is None kind
        /// which means that the field is not a PII field.
        /// </param>
        /// <returns>EventProperties.</returns>
        public EventProperties SetProperty(string key, DateTime value, PiiType piiKind = PiiType.None)
        {
            Preconditions.IsValidRecordExtensionKey(key);

            this.RemoveKeyFromDictionaries(key);

            this.propertiesDateTime[key] = value;
            this.propertiesKeys[key] = DictionaryTypeEnum.DateTime;

            if (piiKind != PiiType.None)
            {
                this.piiProperties[key] = piiKind;
            }
            else
            {
                this.piiProperties.Remove(key);
            }

            return this;
        }

        /// <summary>
        /// Method to add a Guid property to the properties collection.
        /// </summary>
        /// <param name="key">The name of the property.</param>
        /// <param name="value">The value for the property.</param>
        /// <param name="piiKind">
        /// PII kind of the field being set. Default value is None kind
        /// which means that the field is not a PII field.
        /// </param>
        /// <returns>EventProperties.</returns>
        public EventProperties SetProperty(string key, Guid value, PiiType piiKind = PiiType.None)
        {
            Preconditions.IsValidRecordExtensionKey(key);

            this.RemoveKeyFromDictionaries(key);

            this.propertiesGuid[key] = value;
           this.propertiesKeys[key] = DictionaryTypeEnum.Guid;

            if (piiKind != PiiType.None)
            {
                this.piiProperties[key] = piiKind;
            }
            else
            {
                this.piiProperties.Remove(key);
            }

            return this;
        }

        /// <summary>
        /// This function will keep it here for internal use only to not break any code
        /// that depends on it.
        /// </summary>
        /// <param name="key">The name of the property.</param>
        /// <param name="value">The value for the property.</param>
        internal void SetProperty(string key, object value)
        {
            // Dispatch is on the runtime type's short name, so only the exact names listed reach
            // the typed overloads. Anything else, such as Decimal, Char or an enum, is stored
            // through ToString. A null value throws NullReferenceException here.
            string name = value.GetType().Name;

            switch (name)
            {
                case "Boolean":
                    this.SetProperty(key, Convert.ToBoolean(value));
                    return;

                case "Single":
                case "Double":
                    this.SetProperty(key, Convert.ToDouble(value));
                    return;

                case "SByte":
                case "Int16":
                case "Int32":
                case "Byte":
                case "UInt16":
                case "UInt32":
                case "UInt64":
                case "Int64":
                    // Every listed integer type is widened to long. A UInt64 above Int64.MaxValue
                    // makes Convert.ToInt64 throw OverflowException.
                    this.SetProperty(key, Convert.ToInt64(value));
                    return;

                case "DateTime":
                    this.SetProperty(key, Convert.ToDateTime(value));
                    return;

                case "Guid":
                    this.SetProperty(key, (Guid)value);
                    return;
                
                default:
                    // Try casting to string as. It will be parsed on server-side.
                    this.SetProperty(key, value.ToString());
                    return;
            }
        }


        /// <summary>
        /// This function is used internally to merge this EvnetProperties
        /// with the other passed one.
        ///
        /// for now, it merge the custom properties only not the created fields.
        /// </summary>
        /// <param name="otherProperties">Properties that this should be merged with.</param>
        internal void Merge(EventProperties otherProperties)
        {
            // Only keys absent here are copied. A key already present keeps this instance's value,
            // type and PII kind, even when otherProperties holds it under another type. Name, Type
            // and Timestamp are never copied.
            foreach(var propertyKey in otherProperties.propertiesKeys)
            {
                // If the property does't exist in this object
               if (!this.propertiesKeys.ContainsKey(propertyKey.Key))
               {
                    // Get the property type.
                    switch (propertyKey.Value)
                    {
                        case DictionaryTypeEnum.String:
                            this.propertiesString.Add(propertyKey.Key,
                                otherProperties.propertiesString[propertyKey.Key]);
                            break;
                        case DictionaryTypeEnum.Long:
                            this.propertiesLong.Add(propertyKey.Key,
                                otherProperties.propertiesLong[propertyKey.Key]);
                            break;
                        case DictionaryTypeEnum.Double:
                            this.propertiesDouble.Add(propertyKey.Key,
                                otherProperties.propertiesDouble[propertyKey.Key]);
                            break;
                        case DictionaryTypeEnum.Bool:
                            this.propertiesBool.Add(propertyKey.Key,
                                otherProperties.propertiesBool[propertyKey.Key]);
                            break;
                        case DictionaryTypeEnum.DateTime:
                            this.propertiesDateTime.Add(propertyKey.Key,
                                otherProperties.propertiesDateTime[propertyKey.Key]);
                            break;
                        case DictionaryTypeEnum.Guid:
                            this.propertiesGuid.Add(propertyKey.Key,
                                otherProperties.propertiesGuid[propertyKey.Key]);
                            break;
                    }

                    // Update the keys.
                    this.propertiesKeys.Add(propertyKey.Key, propertyKey.Value);

                    // update the PII properties too if the new property has a value.
                    if (otherProperties.piiProperties.ContainsKey(propertyKey.Key)) {
                        // Add cannot collide: a key absent from propertiesKeys has no PII entry,
                        // because the setters keep PII entries only for existing keys.
                        this.piiProperties.Add(propertyKey.Key,
                                    otherProperties.piiProperties[propertyKey.Key]);
                    }
                }
            }
        }

        /// <summary>
        /// This function is to be used internally by the sdk when the type must be
        /// set without adding any prefix to it.
        /// </summary>
        /// <param name="type">event type value.</param>
        internal void SetTypeInternallyWithoutPrefix(string type)
        {
            // Unlike the Type setter, no "custom." prefix is added, so "Purchase" is stored as
            // "Purchase". The flag records that the type came from this path.
            _type = Preconditions.IsValidRecordType(type, "Type does not conform to regular expression ^[a-zA-Z0-9]([a-zA-Z0-9]|_){2,98}[a-zA-Z0-9]$");
            IsTypeSetInternaly = true;
        }

        /// <summary>
        /// Clear all properties dictionaries.
        /// </summary>
        private void ClearAllDictionaries()
        {
            // piiProperties is cleared along with the rest so no PII mark outlives its key.
            this.propertiesKeys.Clear();
            this.propertiesString.Clear();
            this.propertiesBool.Clear();
            this.propertiesDateTime.Clear();
            this.propertiesDouble.Clear();
            this.propertiesLong.Clear();

            this.propertiesGuid.Clear();
            this.piiProperties.Clear();
        }

        /// <summary>
        /// Remove key from all properties dictionaries.
        /// </summary>
        /// <param name="key">property key that should be removed.</param>
        private void RemoveKeyFromDictionaries(string key)
        {
            DictionaryTypeEnum type;

            // A key that was never set is a no-op, including for piiProperties.
            if (this.propertiesKeys.TryGetValue(key, out type))
            {
                switch (type)
                {
                    case DictionaryTypeEnum.String:
                        this.propertiesString.Remove(key);
                        break;
                    case DictionaryTypeEnum.Long:
                        this.propertiesLong.Remove(key);
                        break;
                    case DictionaryTypeEnum.Double:
                        this.propertiesDouble.Remove(key);
                        break;
                    case DictionaryTypeEnum.Bool:
                        this.propertiesBool.Remove(key);
                        break;
                    case DictionaryTypeEnum.DateTime:
                        this.propertiesDateTime.Remove(key);
                        break;
                    case DictionaryTypeEnum.Guid:
                        this.propertiesGuid.Remove(key);
                        break;
                }
                this.piiProperties.Remove(key);
            }
        }
    }
}
