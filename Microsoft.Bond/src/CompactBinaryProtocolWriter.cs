/*
 * Writes Bond's compact binary encoding, the layout CompactBinaryProtocolReader decodes, through a
 * BondWriterAdapter. Version 1 writes values directly. Version 2 also prefixes each root struct
 * with its byte length. Those lengths come from a CompactBinaryCounter that the caller runs as a
 * first pass through GetPass0Writer; the real write then uses them in order, and EndDoublePass
 * resets the counter for the next object.
 */
namespace Microsoft.Bond
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Text;

    public class CompactBinaryProtocolWriter : IProtocolWriter
    {
        readonly BondWriterAdapter m_writer;
        /// <summary>
        /// Holds the lengths recorded by the counter pass, read in order through m_position; it is
        /// set only for version 2.
        /// </summary>
        SimpleArray m_lengths;

        /// <summary>
        /// Index of the next length to write. Zero means no root struct has been written in the
        /// current pass.
        /// </summary>
        uint m_position;
        CompactBinaryCounter m_pass0Writer;

        public CompactBinaryProtocolWriter(Stream output)
            : this(output, false)
        { }

        internal ushort m_version = 1;

        /// <summary>
        /// This overload always writes version 1.
        /// </summary>
        public CompactBinaryProtocolWriter(Stream output, bool leaveOpen)
        {
            m_version = 1;
            m_writer = new BondWriterAdapter(output, leaveOpen);
        }

        public CompactBinaryProtocolWriter(Stream output, ushort version)
            : this(output, version, false)
        { }

        public CompactBinaryProtocolWriter(Stream output, ushort version, bool leaveOpen)
        {
            // Only versions 1 and 2 have an encoding here; any other value throws
            // ArgumentException.
            if (1 != version && 2 != version)
            {
                throw new ArgumentException("Unsupported version of CompactBinaryProtocolWriter");
            }

            m_version = version;
            m_writer = new BondWriterAdapter(output, leaveOpen);

            if (2 == version)
            {
                m_pass0Writer = new CompactBinaryCounter();
                m_lengths = m_pass0Writer.GetLengths();
                m_position = 0;
            }
        }

        /// <summary>
        /// Hands out the counter only before the first root struct is written. Once m_position has
        /// moved on, the counter pass is over and null is returned. In version 1 the counter is
        /// never created, so the result is also null.
        /// </summary>
        public override IProtocolWriter GetPass0Writer()
        {
            if (m_position == 0)
            {
                return m_pass0Writer;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Resets the length index to 0 and clears the counter so the next double-pass object
        /// starts fresh.
        /// </summary>
        public override void EndDoublePass()
        {
            if (2 == m_version)
            {
                m_position = 0;
                m_pass0Writer.Reset();
            }
        }

        BondWriterAdapter GetWriterAdapter()
        {
            return m_writer;
        }

        /// <summary>
        /// The header is the reader's magic value followed by this writer's version, both written
        /// as 16-bit values.
        /// </summary>
        public override void WriteVersion()
        {
            m_writer.CheckWritable();
            m_writer.Write(CompactBinaryProtocolReader.magic);
            m_writer.Write(m_version);
        }

        public override bool HasCapability(Protocol capability)
        {
            // NOTE: C# compiler won't generate jmp table for:
            // case Protocol.Marshaling:
            // because it does so only for contigous case labels
            switch ((int)capability)
            {
            case (int)Protocol.Marshaling:
                return true;
            case (int)Protocol.MagicNumber:
                return true;
            case (int)Protocol.CanOmitFields:
                return true;
            }

            return base.HasCapability(capability);
        }

        /// <summary>
        /// In v2 a root struct gets a varint byte-length prefix, which ReadStructBegin skips. The
        /// first root struct also reserves buffer space for that length.
        /// </summary>
        public override void WriteStructBegin(IBondSerializable metadata, bool isBase, bool isRoot)
        {
            if (isRoot)
            {
                m_writer.CheckWritable();

                if (2 == m_version)
                {
                    if (0 == m_position)
                    {
                        m_writer.EnsureCapacity(m_lengths[m_position]);
                    }

                    WriteUInt32(m_lengths[m_position++]);
                }
            }
        }

        public override void WriteStructEnd(bool isBase)
        {
            // This closing marker is 1 after a base part and 0 after the whole struct.
            // ReadFieldBegin sees it as a control byte with id 0 and type 1 or 0.
            WriteUInt8((byte)(isBase ? 1 : 0));
        }

        public override void WriteFieldBegin(BondDataType type, UInt16 id, IBondSerializable metadata)
        {
            // The header mirrors ReadFieldBegin. Ids 0 to 5 go into the top three bits, ids up to
            // 255 use the 0xC0 escape plus one byte, and larger ids use 0xE0 plus a 16-bit id.
            // Example: type 0x10 with id 200 writes 0xD0 and then 200.
            var uiType = (byte)type;

            if (id <= 5)
            {
                m_writer.Write((byte)(uiType | (id << 5)));
            }
            else if (id <= 255)
            {
                m_writer.Write((byte)(uiType | 0xC0));
                m_writer.Write((byte)id);
            }
            else
            {
                m_writer.Write((byte)(uiType | 0xE0));
                m_writer.Write(id);
            }
        }

        public override void WriteFieldEnd() { }

        public override void WriteContainerBegin(UInt32 size, BondDataType elementType)
        {
            // In v2, sizes 0 to 6 fit in the control byte as size plus one, so zero upper bits
            // still mean a size follows. Example: size 3 with type 0x0B writes 0x8B. Larger sizes,
            // and all v1 sizes, are written as the type byte followed by a varint.
            if ((2 == m_version) && (size < 7))
            {
                WriteUInt8((byte)((byte)elementType | ((size + 1) << 5)));
            }
            else
            {
                WriteUInt8((byte)elementType);
                WriteUInt32(size);
            }
        }

        public override void WriteContainerBegin(UInt32 size, BondDataType keyType, BondDataType valueType)
        {
            WriteUInt8((byte)keyType);
            WriteUInt8((byte)valueType);
            WriteUInt32(size);
        }

        public override void WriteContainerEnd() { }

        public override void WriteBool(bool value)
        {
            WriteUInt8((byte)(value ? 1 : 0));
        }
        /// <summary>
        /// Null and empty both write length 0, which the reader returns as an empty string.
        /// Otherwise the length is the UTF-8 byte count, not the character count.
        /// </summary>
        public override void WriteString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                WriteUInt32(0);
                return;
            }

            int length = Encoding.UTF8.GetByteCount(value);
            WriteUInt32((UInt32)length);
            m_writer.WriteString(value, length);
        }

        public override void WriteWString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                WriteUInt32(0);
                return;
            }

            // The length is in characters, and the payload takes two bytes per character.
            WriteUInt32((UInt32)value.Length);
            m_writer.WriteWString(value, value.Length * 2);
        }

        public override void WriteFloat(float value)
        {
            m_writer.WriteFloat(value);
        }

        public override void WriteDouble(double value)
        {
            m_writer.WriteDouble(value);
        }

        public override void WriteBlob(ArraySegment<byte> value)
        {
            // The bytes are written raw with no length; ReadBlob receives the size from its
            // caller.
            Debug.Assert(value.Offset + value.Count <= value.Array.Length);
            m_writer.Write(value.Array, value.Offset, value.Count);
        }

        public override void WriteUInt8(byte value)
        {
            m_writer.Write(value);
        }

        public override void WriteUInt16(UInt16 value)
        {
            m_writer.WriteVarInt16(value);
        }

        public override void WriteUInt32(UInt32 value)
        {
            m_writer.WriteVarInt32(value);
        }

        public override void WriteUInt64(UInt64 value)
        {
            m_writer.WriteVarInt64(value);
        }

        public override void WriteInt8(sbyte value)
        {
            m_writer.Write((byte)value);
        }

        public override void WriteInt16(Int16 value)
        {
            // Signed values are zigzag-encoded before the varint write, matching the reader's
            // decode.
            WriteUInt16(IntegerHelper.EncodeZigzag16(value));
        }

        public override void WriteInt32(Int32 value)
        {
            WriteUInt32(IntegerHelper.EncodeZigzag32(value));
        }

        public override void WriteInt64(Int64 value)
        {
            WriteUInt64(IntegerHelper.EncodeZigzag64(value));
        }

        #region IDisposable

        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (null != m_writer)
                {
                    m_writer.Close();
                }
            }
        }

        #endregion
    }
}
