/*
 * Provides BondNullable, which carries an optional value and serializes it as a Bond list holding
 * zero or one element. It also provides the abstract BondPerformanceStream, which fixes the direct
 * read and write primitives a byte stream must supply. HasValue is derived from the value, so
 * assigning null through the constructor, the setter or the implicit conversion leaves it false.
 * Write and Read mirror each other: a count of 0 or 1, the element if present, then the container
 * end. Equality and hashing treat an empty nullable like null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

namespace Microsoft.Bond
{
    //
    // We do not support typedefs of nullables (bond type alias).
    //
    // This eliminates confusion over nested nullables and avoids saving a few bytes on
    // the wire.
    //
    [SuppressMessage(
        "StyleCop.CSharp.MaintainabilityRules",
        "SA1404:CodeAnalysisSuppressionMustHaveJustification",
        Justification = "Implemented as C# struct mutuable per C# pattern.")]
    public struct BondNullable<NetType> : IBondWrapper
    {
        /// <summary>
        /// Always a list on the wire; Write lays it out with 0 or 1 elements.
        /// </summary>
        public BondDataType WireType { get { return BondDataType.BT_LIST; } }

        public NetType Value
        {
            get
            {
                return m_value;
            }

            set
            {
                m_value = value;
                // A null reference makes the wrapper empty; for a non-nullable value-type NetType
                // the comparison is never true, so any assigned value counts as present.
                m_hasValue = (m_value == null ? false : true);
            }
        }


        public bool HasValue
        {
            get
            {
                return m_hasValue;
            }
        }

        public BondNullable(NetType value)
        {
            m_value = value;
            m_hasValue = (m_value == null ? false : true);
        }

        /// <summary>
        /// Lets a plain NetType, including null, be used wherever a BondNullable is expected.
        /// </summary>
        public static implicit operator BondNullable<NetType>(NetType value)
        {
            return new BondNullable<NetType>(value);
        }

        public static explicit operator NetType(BondNullable<NetType> value)
        {
            // Returns the stored value even when the wrapper is empty, which then gives null or
            // default(NetType).
            return value.Value;
        }

        public bool IsDefault(Metadata metadata)
        {
            // Metadata is not consulted; only an empty nullable counts as default.
            return !m_hasValue;
        }

        public void Write(IProtocolWriter writer)
        {
            // The count is 1 or 0, and the element type is still derived from NetType when the
            // count is 0.
            UInt32 count = (uint)(HasValue ? (1) : (0));
            writer.WriteContainerBegin(count, GenericHelper.GetBondDataType(typeof(NetType)));
            if (count != 0)
            {
                GenericHelper.Write(writer, m_value, typeof(NetType));
            }
            writer.WriteContainerEnd();
        }

        public void Read(IProtocolReader reader, BondDataType typeInPayload)
        {
            // Resets first, so an empty list leaves the wrapper empty instead of keeping an older
            // value.
            m_value = default(NetType);
            m_hasValue = false;

            uint size;
            BondDataType elementType;

            reader.ReadContainerBegin(out size, out elementType);
            if (size == 1)
            {
                // Reads using the element type found in the payload, not the one derived from
                // NetType; an element that reads back as null still leaves HasValue false.
                GenericHelper.Read(ref m_value, reader, elementType);
                m_hasValue = (m_value == null ? false : true);
            }
            else if (size != 0)
            {
                throw new BondException("Invalid size for nullable in payload: expecting 0 or 1, got " + size);
            }

            reader.ReadContainerEnd();
        }

        public override bool Equals(Object obj)
        {
            if (obj is BondNullable<NetType>)
            {
                BondNullable<NetType> that = (BondNullable<NetType>)obj;
                // Two empty nullables are equal and an empty one never equals a filled one;
                // otherwise the values' Equals decides.
                return !this.HasValue || !that.HasValue ?
                    (this.HasValue == that.HasValue) :
                    (this.m_value.Equals(that.m_value));
            }
            else
            {
                // Against any other object, an empty wrapper equals only null and a filled one
                // compares its value, so new BondNullable<int>(5).Equals(5) is true.
                return !this.HasValue ? (obj == null) : (obj == null ? false : this.m_value.Equals(obj));
            }
        }

        public override int GetHashCode()
        {
            // An empty wrapper hashes to 0.
            return !this.HasValue ? 0 : this.m_value.GetHashCode();
        }

        /// <summary>
        /// default(BondNullable&lt;NetType&gt;) has both fields zeroed, so it starts out empty.
        /// </summary>
        private NetType m_value;
        private bool m_hasValue;
    }

    // this performance stream is used by ArraySegmentProtocolReader/Writer to
    // speed up reads/writes so we don't have to go to ArraySegment<byte> and use
    // Array.Copy (which is very slow for <= 256 bytes). Array.Copy to/from byte[] is
    // quite fast because it suports native implicit casting (non-CLR stuff).
    //
    abstract public class BondPerformanceStream : Stream
    {
        /// <summary>
        /// These abstract members are internal, so only types in this assembly can derive a
        /// concrete subclass.
        /// </summary>
        internal abstract ArraySegment<byte> ReadBytesDirect(int count);

        internal abstract int ReadByteDirect();

        internal abstract int ReadDirect(byte[] buffer, int offset, int count);

        internal abstract short ReadInt16();

        internal abstract int ReadInt32();

        internal abstract Int64 ReadInt64();

        internal abstract string ReadString(int count);

        internal abstract string ReadWString(int count);

        internal abstract UInt16 ReadVarUInt16();

        internal abstract UInt32 ReadVarUInt32();

        internal abstract UInt64 ReadVarUInt64();

        internal abstract void WriteDirect(byte value);

        internal abstract void WriteDirect(byte[] buffer, int offset, int count);

        internal abstract void WriteInt16(short value);
        internal abstract void WriteInt32(int value);
        internal abstract void WriteInt64(Int64 value);
        internal abstract void WriteString(string value, int count);

        internal abstract void WriteWString(string value, int count);

        internal abstract void WriteVarUInt16(UInt16 value);

        internal abstract void WriteVarUInt32(UInt32 value);

        internal abstract void WriteVarUInt64(UInt64 value);

        internal abstract void EnsureCapacity(long capacity);

        internal abstract Stream Clone(bool isNewStreamReadonly);
    }
}
