/*
 * Writes Bond values in a binary layout through a BondWriterAdapter. Output starts with a 16-bit
 * header value and version 1, and each field starts with a type byte and a 16-bit id. Numbers go
 * through the adapter's plain Write and float overloads rather than varints. Only lengths, meaning
 * container sizes and string lengths, are varint-encoded, through WriteSize. Structs carry no
 * length prefix, and each one ends with a one-byte marker.
 */
namespace Microsoft.Bond
{
    using System;
    using System.Diagnostics;
    using System.Text;
    using System.IO;

    public class MafiaBinaryProtocolWriter : IProtocolWriter
    {
        private readonly BondWriterAdapter
            m_writer;

        public MafiaBinaryProtocolWriter(Stream outputStream)
            : this(outputStream, false)
        { }

        public MafiaBinaryProtocolWriter(Stream outputStream, bool leaveOpen)
        {
            m_writer = new BondWriterAdapter(outputStream, leaveOpen);
        }

        public override void WriteVersion()
        {
            m_writer.CheckWritable();
            // Writes the 16-bit header value followed by version 1.
            m_writer.Write((UInt16)0x464D);
            m_writer.Write((UInt16)1);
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

        public override void WriteStructBegin(IBondSerializable metadata, bool isBase)
        {
            // Writes no length prefix; it only checks that the output can be written.
            m_writer.CheckWritable();
        }

        public override void WriteStructEnd(bool isBase)
        {
            // 1 ends a base part, and 0 ends the whole struct.
            WriteUInt8((byte)(isBase ? 1 : 0));
        }

        public override void WriteFieldBegin(BondDataType type, UInt16 id, IBondSerializable metadata)
        {
            // Unlike the compact writer, the id is never packed into the type byte.
            WriteUInt8((byte)type);
            WriteUInt16(id);
        }

        public override void WriteFieldEnd()
        {
        }

        public override void WriteContainerBegin(UInt32 size, BondDataType elementType)
        {
            WriteUInt8((byte)elementType);
            WriteSize(size);
        }

        public override void WriteContainerBegin(UInt32 size, BondDataType keyType, BondDataType valueType)
        {
            WriteUInt8((byte)keyType);
            WriteUInt8((byte)valueType);
            WriteSize(size);
        }

        public override void WriteContainerEnd() { }

        public override void WriteBlob(ArraySegment<byte> value)
        {
            Debug.Assert(value.Offset + value.Count <= value.Array.Length);
            // The bytes are written raw, and no size is written here.
            m_writer.Write(value.Array, value.Offset, value.Count);
        }

        public override void WriteBool(bool value)
        {
            // True is written as byte 1 and false as byte 0.
            m_writer.Write((byte) (value ? 1 : 0));
        }

        public override void WriteFloat(float value)
        {
            m_writer.WriteFloat(value);
        }

        public override void WriteDouble(double value)
        {
            m_writer.WriteDouble(value);
        }

        public override void WriteUInt8(byte value)
        {
            m_writer.Write(value);
        }

        public override void WriteUInt16(UInt16 value)
        {
            // Integers go through the adapter's plain Write overloads, not the varint ones used
            // for sizes.
            m_writer.Write(value);
        }

        public override void WriteUInt32(UInt32 value)
        {
            m_writer.Write(value);
        }

        public override void WriteUInt64(UInt64 value)
        {
            m_writer.Write(value);
        }

        public override void WriteInt8(sbyte value)
        {
            m_writer.Write(value);
        }

        public override void WriteInt16(Int16 value)
        {
            m_writer.Write(value);
        }

        public override void WriteInt32(Int32 value)
        {
            m_writer.Write(value);
        }

        public override void WriteInt64(Int64 value)
        {
            m_writer.Write(value);
        }

        public override void WriteString(string value)
        {
            // Null and empty are both written as length 0. Otherwise the length is the UTF-8 byte
            // count.
            if (null == value || 0 == value.Length)
            {
                WriteSize(0);
            }
            else
            {
                int length = Encoding.UTF8.GetByteCount(value);
                WriteSize((UInt32)length);
                m_writer.WriteString(value, length);
            }
        }

        public override void WriteWString(string value)
        {
            if (null == value || 0 == value.Length)
            {
                WriteSize(0);
            }
            else
            {
                // The length counts characters, and the payload takes two bytes per character.
                WriteSize((UInt32)value.Length);
                m_writer.WriteWString(value, value.Length * 2);
            }
        }

        /// <summary>
        /// Every container size and string length passes through here as a varint.
        /// </summary>
        private void WriteSize(UInt32 value)
        {
            m_writer.WriteVarInt32(value);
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
