/*
 * Counts, without writing anything, the bytes a compact binary version 2 writer would produce,
 * adding to one running total for each writer call. Each root struct reserves a slot in m_lengths
 * when it begins and fills it when it ends, so slots stay in begin order even though inner structs
 * finish first. Reset must run before counting another value.
 */
namespace Microsoft.Bond
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Pass 0 of compact binary version 2: writes nothing, but counts the bytes that the version 2
    /// writer will write for each root struct (from after its length prefix to its end marker),
    /// in the order the structs begin, so that the writer can put each length in front.
    /// </summary>
    internal sealed class CompactBinaryCounter : IProtocolWriter
    {
        readonly SimpleArray m_lengths = new SimpleArray();
        /// <summary>
        /// Open structs, innermost on top: the key is the struct's m_lengths slot or -1, and the
        /// value is m_count at the struct's start.
        /// </summary>
        readonly Stack<KeyValuePair<long, UInt64>> m_open = new Stack<KeyValuePair<long, UInt64>>();
        UInt64 m_count;

        public SimpleArray GetLengths()
        {
            return m_lengths;
        }

        public void Reset()
        {
            m_lengths.Clear();
            m_open.Clear();
            m_count = 0;
        }

        public override bool HasCapability(Protocol capability)
        {
            return capability == Protocol.Marshaling || capability == Protocol.CanOmitFields || base.HasCapability(capability);
        }

        public override void WriteVersion()
        {
            m_count += 2 * sizeof(UInt16);
        }

        public override void WriteStructBegin(IBondSerializable metadata, bool isBase, bool isRoot)
        {
            // -1 marks a struct that gets no length.
            long index = isRoot ? (long)m_lengths.Add(0) : -1;
            m_open.Push(new KeyValuePair<long, UInt64>(index, m_count));
        }

        public override void WriteStructEnd(bool isBase)
        {
            // The end marker is counted before the length is taken, so the length includes it.
            m_count += 1;

            var open = m_open.Pop();
            if (open.Key >= 0)
            {
                // Example: a root struct begun at count 4 with 10 bytes of fields ends at 15, so
                // its length is 11; checked throws OverflowException past UInt32.MaxValue.
                var length = checked((UInt32)(m_count - open.Value));
                m_lengths[(uint)open.Key] = length;
                // The length prefix is added only after the length is taken, so it falls outside
                // this struct's own length but inside the length of any enclosing root struct.
                m_count += (UInt64)IntegerHelper.GetVarUIntSize(length);
            }
        }

        public override void WriteFieldBegin(BondDataType type, UInt16 id, IBondSerializable metadata)
        {
            // Ids 0 to 5 cost one byte, 6 to 255 two, and larger ids three; for example, id 300
            // adds 3.
            m_count += (id <= 5) ? 1u : (id <= 255) ? 2u : 3u;
        }

        public override void WriteFieldEnd() { }

        public override void WriteContainerBegin(UInt32 size, BondDataType elementType)
        {
            // Size 5 adds one byte; size 10 adds one plus GetVarUIntSize(10).
            m_count += (size < 7) ? 1u : 1u + (UInt64)IntegerHelper.GetVarUIntSize(size);
        }

        public override void WriteContainerBegin(UInt32 size, BondDataType keyType, BondDataType valueType)
        {
            m_count += 2u + (UInt64)IntegerHelper.GetVarUIntSize(size);
        }

        public override void WriteContainerEnd() { }

        public override void WriteBool(bool value) { m_count += 1; }

        public override void WriteUInt8(byte value) { m_count += 1; }

        public override void WriteInt8(sbyte value) { m_count += 1; }

        public override void WriteUInt16(UInt16 value) { m_count += (UInt64)IntegerHelper.GetVarUIntSize(value); }

        public override void WriteUInt32(UInt32 value) { m_count += (UInt64)IntegerHelper.GetVarUIntSize(value); }

        public override void WriteUInt64(UInt64 value) { m_count += (UInt64)IntegerHelper.GetVarUIntSize(value); }

        /// <summary>
        /// Counted at the size of the zigzag form, so small negative values stay short.
        /// </summary>
        public override void WriteInt16(Int16 value) { WriteUInt16(IntegerHelper.EncodeZigzag16(value)); }

        public override void WriteInt32(Int32 value) { WriteUInt32(IntegerHelper.EncodeZigzag32(value)); }

        public override void WriteInt64(Int64 value) { WriteUInt64(IntegerHelper.EncodeZigzag64(value)); }

        public override void WriteFloat(float value) { m_count += sizeof(float); }

        public override void WriteDouble(double value) { m_count += sizeof(double); }

        public override void WriteBlob(ArraySegment<byte> value) { m_count += (UInt64)value.Count; }

        public override void WriteString(string value)
        {
            // Null counts as empty, with size 0 and no bytes; otherwise the UTF-8 byte count is
            // used, so "héllo" adds 6 plus the size of its prefix.
            var length = string.IsNullOrEmpty(value) ? 0 : Encoding.UTF8.GetByteCount(value);
            WriteUInt32((UInt32)length);
            m_count += (UInt64)length;
        }

        public override void WriteWString(string value)
        {
            var length = string.IsNullOrEmpty(value) ? 0 : value.Length;
            WriteUInt32((UInt32)length);
            // Two bytes for each UTF-16 code unit.
            m_count += (UInt64)length * 2;
        }

        public override void Dispose() { }
    }
}
