/*
 * Writes Bond's primitive values to a stream: little-endian fixed-size integers, floats and
 * doubles, varints, UTF-8 and UTF-16 strings and byte runs. Each call uses a
 * BondPerformanceStream's direct methods when the output is one, a check made once in the
 * constructor. Otherwise it encodes into a small reused scratch array and writes that to the plain
 * stream. Unsigned and signed writes share one path by reinterpreting the bits, and Close closes
 * the stream only when the adapter was not told to leave it open.
 */
namespace Microsoft.Bond
{
    using System;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Writes the primitive encodings to a stream, through the fast paths of a
    /// BondPerformanceStream where the stream is one. Every write goes straight to the stream:
    /// nothing is buffered, so the stream holds every byte as soon as a call returns.
    /// </summary>
    internal sealed class BondWriterAdapter
    {
        readonly Stream m_stream;
        readonly BondPerformanceStream m_fast;
        readonly bool m_leaveOpen;
        /// <summary>
        /// Scratch space for the plain path. Ten bytes hold the longest varint of a 64-bit value,
        /// since 64 bits at 7 per byte need 10 bytes, and any fixed integer of up to 8 bytes.
        /// </summary>
        readonly byte[] m_buffer = new byte[10];

        public BondWriterAdapter(Stream output, bool leaveOpen)
        {
            if (output == null)
            {
                throw new ArgumentNullException("output");
            }

            m_stream = output;
            m_fast = output as BondPerformanceStream;
            m_leaveOpen = leaveOpen;
        }

        public void CheckWritable()
        {
            var mem = m_stream as MemStream;
            if (mem != null)
            {
                mem.CheckWritable();
            }
            else if (!m_stream.CanWrite)
            {
                ProtocolHelper.ThrowNonWritable();
            }
        }

        public void EnsureCapacity(Int64 capacity)
        {
            if (m_fast != null)
            {
                // The capacity is counted from the current position, so at position 100
                // EnsureCapacity(16) asks for room up to 116. A plain stream has no such step, and
                // the call does nothing.
                m_fast.EnsureCapacity(m_fast.Position + capacity);
            }
        }

        public void Write(byte value)
        {
            if (m_fast != null)
            {
                m_fast.WriteDirect(value);
            }
            else
            {
                m_stream.WriteByte(value);
            }
        }

        public void Write(sbyte value)
        {
            // Signed and unsigned writes reinterpret the bits, so an sbyte of -1 is written as
            // 0xFF.
            Write((byte)value);
        }

        public void Write(UInt16 value)
        {
            Write((Int16)value);
        }

        public void Write(UInt32 value)
        {
            Write((Int32)value);
        }

        public void Write(UInt64 value)
        {
            Write((Int64)value);
        }

        public void Write(Int16 value)
        {
            if (m_fast != null)
            {
                m_fast.WriteInt16(value);
            }
            else
            {
                // Widening to UInt64 extends the sign, but only size bytes are taken, so an Int16
                // of -2 is written as FE FF.
                WriteLittleEndian((UInt64)value, sizeof(Int16));
            }
        }

        public void Write(Int32 value)
        {
            if (m_fast != null)
            {
                m_fast.WriteInt32(value);
            }
            else
            {
                WriteLittleEndian((UInt64)value, sizeof(Int32));
            }
        }

        public void Write(Int64 value)
        {
            if (m_fast != null)
            {
                m_fast.WriteInt64(value);
            }
            else
            {
                WriteLittleEndian((UInt64)value, sizeof(Int64));
            }
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            if (m_fast != null)
            {
                m_fast.WriteDirect(buffer, offset, count);
            }
            else
            {
                m_stream.Write(buffer, offset, count);
            }
        }

        public void WriteFloat(float value)
        {
            // A float has no fast method, so its four bytes go out through Write(byte[], int,
            // int).
            var bytes = BitConverter.GetBytes(value);
            Write(bytes, 0, bytes.Length);
        }

        public void WriteDouble(double value)
        {
            // A double goes out as its 64-bit pattern through the Int64 path, matching ReadDouble.
            Write(BitConverter.DoubleToInt64Bits(value));
        }

        /// <summary>
        /// count is the UTF-8 byte count of value.
        /// </summary>
        public void WriteString(string value, int count)
        {
            if (m_fast != null)
            {
                m_fast.WriteString(value, count);
            }
            else
            {
                // On the plain path the bytes come from encoding value here, and count is used
                // only by the fast stream.
                var bytes = Encoding.UTF8.GetBytes(value);
                m_stream.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// count is the UTF-16 byte count of value.
        /// </summary>
        public void WriteWString(string value, int count)
        {
            if (m_fast != null)
            {
                m_fast.WriteWString(value, count);
            }
            else
            {
                var bytes = Encoding.Unicode.GetBytes(value);
                m_stream.Write(bytes, 0, bytes.Length);
            }
        }

        public void WriteVarInt16(UInt16 value)
        {
            if (m_fast != null)
            {
                m_fast.WriteVarUInt16(value);
            }
            else
            {
                // The encoder returns how many bytes it filled, and only that many are written
                // from the scratch array.
                m_stream.Write(m_buffer, 0, IntegerHelper.EncodeVarUInt16(m_buffer, value, 0));
            }
        }

        public void WriteVarInt32(UInt32 value)
        {
            if (m_fast != null)
            {
                m_fast.WriteVarUInt32(value);
            }
            else
            {
                m_stream.Write(m_buffer, 0, IntegerHelper.EncodeVarUInt32(m_buffer, value, 0));
            }
        }

        public void WriteVarInt64(UInt64 value)
        {
            if (m_fast != null)
            {
                m_fast.WriteVarUInt64(value);
            }
            else
            {
                m_stream.Write(m_buffer, 0, IntegerHelper.EncodeVarUInt64(m_buffer, value, 0));
            }
        }

        public void Close()
        {
            if (!m_leaveOpen)
            {
                m_stream.Close();
            }
        }

        void WriteLittleEndian(UInt64 value, int size)
        {
            for (int i = 0; i < size; ++i)
            {
                // Byte i takes bits 8i to 8i+7, least significant first, so the Int32 0x01020304
                // is written as 04 03 02 01.
                m_buffer[i] = (byte)(value >> (8 * i));
            }

            m_stream.Write(m_buffer, 0, size);
        }
    }
}
