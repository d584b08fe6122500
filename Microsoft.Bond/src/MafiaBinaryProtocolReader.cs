/*
 * Reads a tagged binary payload: fixed-width integers, varint sizes for strings and containers,
 * and a type byte in front of each field and in each container header. Every read goes straight to
 * the BondReaderAdapter, so calls must follow the order in which the payload was written.
 */
namespace Microsoft.Bond
{
    using System;
    using System.IO;

    /// <summary>
    /// Reads what MafiaBinaryProtocolWriter writes: fixed-width integers, varint sizes, a type
    /// byte and a fixed-width UInt16 id in front of each field, and one marker byte at the end of
    /// each struct.
    /// </summary>
    public class MafiaBinaryProtocolReader : IProtocolReader
    {
        /// <summary>
        /// Internal so that a subclass such as SimpleProtocolReader can clone its stream.
        /// </summary>
        internal readonly BondReaderAdapter m_reader;

        public MafiaBinaryProtocolReader(Stream input)
            : this(input, false)
        { }

        public MafiaBinaryProtocolReader(Stream input, bool leaveOpen)
        {
            m_reader = new BondReaderAdapter(input, leaveOpen);
        }

        /// <summary>
        /// Reports Tagged and Marshaling; everything else falls to the base, which answers false.
        /// </summary>
        public override bool HasCapability(Protocol capability)
        {
            switch (capability)
            {
            case Protocol.Tagged:
            case Protocol.Marshaling:
                return true;
            }

            return base.HasCapability(capability);
        }

        public override void ReadStructBegin(bool isRoot)
        {
            m_reader.CheckReadable();
        }

        public override void ReadStructEnd()
        {
        }

        public override void ReadFieldBegin(out BondDataType type, out UInt16 id)
        {
            // The struct-end markers are a type byte alone.
            type = (BondDataType)m_reader.ReadByte();
            // A stop or base-stop marker has no id after it, so id is set to 0 and the next byte
            // stays unread.
            id = (type == BondDataType.BT_STOP || type == BondDataType.BT_STOP_BASE) ? (UInt16)0 : m_reader.ReadUInt16();
        }

        public override void ReadFieldEnd()
        {
        }

        public override void ReadContainerBegin(out UInt32 size, out BondDataType elementType)
        {
            elementType = (BondDataType)m_reader.ReadByte();
            // The element type byte comes before the item count.
            size = m_reader.ReadVarUInt32();
        }

        public override void ReadContainerBegin(out UInt32 size, out BondDataType keyType, out BondDataType valueType)
        {
            // Map header order: key type byte, value type byte, then the varint item count.
            keyType = (BondDataType)m_reader.ReadByte();
            valueType = (BondDataType)m_reader.ReadByte();
            size = m_reader.ReadVarUInt32();
        }

        public override void ReadContainerEnd()
        {
        }

        public override bool ReadBool()
        {
            // Any nonzero byte reads as true.
            return 0 != m_reader.ReadByte();
        }

        public override string ReadString()
        {
            var size = m_reader.ReadVarUInt32();
            // A size of 0 returns the empty string without touching the stream; checked throws
            // OverflowException for sizes above int.MaxValue.
            return (0 == size) ? string.Empty : m_reader.ReadString(checked((int)size));
        }

        public override string ReadWString()
        {
            // The payload counts UTF-16 code units, so 3 units mean 6 bytes; checked guards the
            // multiplication.
            var size = checked(m_reader.ReadVarUInt32() * sizeof(char));
            return (0 == size) ? string.Empty : m_reader.ReadWString(checked((int)size));
        }

        public override float ReadFloat()
        {
            return m_reader.ReadFloat();
        }

        public override double ReadDouble()
        {
            return m_reader.ReadDouble();
        }

        public override ArraySegment<byte> ReadBlob(UInt32 size)
        {
            return m_reader.ReadBytes(size);
        }

        public override byte ReadUInt8()
        {
            return m_reader.ReadByte();
        }

        public override UInt16 ReadUInt16()
        {
            return m_reader.ReadUInt16();
        }

        public override UInt32 ReadUInt32()
        {
            return m_reader.ReadUInt32();
        }

        public override UInt64 ReadUInt64()
        {
            return m_reader.ReadUInt64();
        }

        public override sbyte ReadInt8()
        {
            // Reinterprets the byte, so 0xFF reads as -1.
            return (sbyte)m_reader.ReadByte();
        }

        public override Int16 ReadInt16()
        {
            return m_reader.ReadInt16();
        }

        public override Int32 ReadInt32()
        {
            return m_reader.ReadInt32();
        }

        public override Int64 ReadInt64()
        {
            return m_reader.ReadInt64();
        }

        public override IProtocolReader Clone()
        {
            var stream = ProtocolHelper.CloneStream(m_reader.Stream, true);
            // Returns null when CloneStream gives no stream, so callers must check before reading.
            return (null != stream) ? new MafiaBinaryProtocolReader(stream) : null;
        }

        public override void Dispose()
        {
            m_reader.Close();
        }
    }
}
