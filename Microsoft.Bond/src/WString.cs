using System;

namespace Microsoft.Bond
{
    #region
    #endregion

    /// <summary>
    /// Wrapper for wstring (Unicode string) type. CLR String should be used instead whenever possible - this type should only
    /// be used to round-trip existing wstring instances through _containers_ (list/vector/map).
    /// </summary>
    public struct WString : IBondWrapper
    {
        /// <summary>
        /// default(WString) leaves this null, so an uninitialized struct and one built from a null
        /// string are indistinguishable, and both report HasValue false.
        /// </summary>
        internal string m_value;

        /// <summary>
        /// BondDataType corresponding to this type.
        /// </summary>
        public BondDataType WireType { get { return BondDataType.BT_WSTRING; } }

        /// <summary>
        /// Gets or sets the string value
        /// </summary>
        public string Value { get { return m_value; } set { m_value = value;} }

        /// <summary>
        /// Gets whether this instance has a value
        /// </summary>
        public bool HasValue { get { return m_value != null; } }
        
        /// <summary>
        /// Creates an instance of WString holding the specified <paramref name="value"/>
        /// </summary>
        /// <param name="value">String value to store</param>
        public WString(string value)
        {
            this.m_value = value;
        }

        /// <summary>
        /// String wrapper constructor
        /// </summary>
        /// <param name="value">Value to convert to WString</param>
        /// <returns>
        /// WString instance with the value set to <paramref name="value"/>
        /// </returns>
        public static implicit operator WString(string value)
        {
            return new WString(value);
        }

        /// <summary>
        /// To string conversion helper
        /// </summary>
        /// <param name="value">WString value to convert</param>
        /// <returns>String object instance from the specified WString instance</returns>
        public static explicit operator string(WString value)
        {
            // Returns null when HasValue is false.
            return value.Value;
        }

        /// <summary>
        /// Determines whether this instance holds the default value given by the metadata
        /// </summary>
        /// <param name="metadata">Field metadata holding the default value</param>
        /// <returns>True, if the value equals the default, False - otherwise</returns>
        public bool IsDefault(Metadata metadata)
        {
            // Plain string equality, so a null value counts as default only when the metadata
            // default is also null.
            return m_value == metadata.default_value.wstring_value;
        }

        /// <summary>
        /// Serializes this instance to the protocol writer specified
        /// </summary>
        /// <param name="writer">Serialization protocol writer</param>
        public void Write(IProtocolWriter writer)
        {
            writer.WriteWString(m_value);
        }

        /// <summary>
        /// Deserializes the specified protocol reader
        /// </summary>
        /// <param name="reader">The protocol reader with object information</param>
        /// <param name="typeInPayload">Actual type of the object in the protocol stream</param>
        public void Read(IProtocolReader reader, BondDataType typeInPayload)
        {
            m_value = ReadHelper.ReadWString(reader, typeInPayload);
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>True, if the object is a WString holding the same value, False - otherwise</returns>
        public override bool Equals(object obj)
        {
            // Only a boxed WString can match. A plain string with the same text returns false,
            // because the implicit conversion does not apply to an object argument.
            if (!(obj is WString))
                return false;

            // String equality compares by content, ordinal and case-sensitive. Null equals only
            // null, so a null value and an empty one differ.
            return this.m_value == ((WString)obj).m_value;
        }
        
        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object" />.
        /// </returns>
        public override int GetHashCode()
        {
            // A null value hashes to 0, matching Equals, where two WStrings holding null compare
            // equal.
            return this.HasValue ? this.m_value.GetHashCode() : 0;
        }
    }
}
