namespace Microsoft.Bond
{
    using System;
    using System.Linq;

    /// <summary>
    /// Represents an optional value and can be used instead of Nullable&lt;T&gt;
    /// for reference types.
    /// </summary>
    /// <typeparam name="NetType">Type of the contained value.</typeparam>
    public struct Maybe<NetType> : IBondWrapper
    {
        /// <summary>
        /// Wire type (serialization type) for the Maybe&lt;NetType&gt;.
        /// </summary>
        static BondDataType s_wireType = GenericHelper.GetBondDataType(typeof(NetType));

        /// <inheritdoc/>
        public BondDataType WireType
        {
            // Computed once for each NetType by the static initializer, not on each call.
            get { return s_wireType; }
        }

        NetType m_value;

        /// <summary>
        /// A default-constructed Maybe has m_hasValue false, so default(Maybe&lt;T&gt;) is nothing.
        /// </summary>
        bool m_hasValue;

        /// <summary>
        /// Returns the value of the current Maybe&lt;T&gt; object.
        /// </summary>
        /// <exception cref="BondException">
        /// If there is no value (Nothing).
        /// </exception>
        public NetType Value
        {
            get
            {
                // Throws rather than returning default, so nothing stays distinct from a stored
                // null or zero.
                if (!HasValue)
                    throw new BondException("Attempt to get value from nothing.");

                return m_value;
            }
            set
            {
                m_value = value;
                // Any assignment makes the value present, null included.
                m_hasValue = true;
            }
        }

        /// <summary>
        /// Indicates whether Maybe&lt;T&gt; wraps a value.
        /// </summary>
        public bool HasValue
        {
            get { return m_hasValue; }
        }

        /// <summary>
        /// Initializes a new instance of the Maybe&lt;T&gt; structure.
        /// </summary>
        /// <param name="value">Value wrapped by Maybe&lt;T&gt;.</param>
        public Maybe(NetType value)
        {
            m_value = value;
            m_hasValue = true;
        }

        /// <summary>
        /// Initiates the nothing state.
        /// </summary>
        public void SetNothing()
        {
            m_hasValue = false;
            // Clearing the value means the struct no longer holds the old reference.
            m_value = default(NetType);
        }

        /// <summary>
        /// Defines an implicit conversion of a T to a Maybe&lt;T&gt;.
        /// </summary>
        /// <param name="value">Value to convert to Maybe&lt;T&gt;.</param>
        public static implicit operator Maybe<NetType>(NetType value)
        {
            return new Maybe<NetType>(value);
        }

        /// <summary>
        /// Defines an explicit conversion of a Maybe&lt;T&gt; to a T.
        /// </summary>
        /// <param name="value">Value to convert to T.</param>
        /// <exception cref="BondException">
        /// If value is nothing.
        /// </exception>
        public static explicit operator NetType(Maybe<NetType> value)
        {
            return value.Value;
        }

        /// <inheritdoc/>
        public bool IsDefault(Metadata metadata)
        {
            // Only nothing counts as default, and metadata is ignored. A present value that equals
            // the field's default is still written.
            return !m_hasValue;
        }

        /// <inheritdoc/>
        /// <exception cref="BondException">
        /// If there is no value.
        /// </exception>
        public void Write(IProtocolWriter writer)
        {
            // Callers must check IsDefault first, because a nothing value cannot be written.
            if (!HasValue) throw new BondException("Attempt to serialize nothing.");

            GenericHelper.Write(writer, m_value, typeof(NetType));
        }

        /// <inheritdoc/>
        /// <exception cref="BondException">
        /// Conversion from stream type to <see cref="NetType"/> is not supported.
        /// </exception>
        /// <exception cref="EndOfStreamException">
        /// Premature end of payload.
        /// </exception>
        public void Read(IProtocolReader reader, BondDataType typeInPayload)
        {
            // HasValue is set only after the read returns. If the read throws, the earlier
            // presence flag is kept.
            GenericHelper.Read(ref m_value, reader, typeInPayload);
            m_hasValue = true;
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">Other object to compare with.</param>
        /// <returns>True if objects are equal, otherwise false.</returns>
        public override bool Equals(object obj)
        {
            // A Maybe can also be compared with a bare value. For example, Maybe(5) equals 5, and
            // nothing equals null.
            if (obj is Maybe<NetType>)
            {
                var other = (Maybe<NetType>)obj;

                // if nothing, only equal when both are nothing
                if (!HasValue || !other.HasValue)
                    return HasValue == other.HasValue;

                // false if null and other has value
                if (m_value == null)
                    return other.m_value == null;

                // use value's equals, it can deal with null for the parameter
                return m_value.Equals(other.m_value);
            }

            // comparison with nothing
            if (!HasValue)
                return obj == null;

            if (obj == null)
                return false;
            else
                return m_value != null && m_value.Equals(obj);
        }

        /// <summary>
        /// Retrieves hash code for the value wrapped by this Maybe&lt;T&gt;.
        /// </summary>
        /// <returns>Hash code.</returns>
        public override int GetHashCode()
        {
            // Every nothing value hashes to 0.
            if (!HasValue)
                return 0;

            return m_value == null ? 0 : m_value.GetHashCode();
        }
    }
}
