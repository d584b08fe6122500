/*
 * Reads Bond's primitive values from a stream: fixed-size integers, floats, varints, UTF-8 and
 * UTF-16 strings and raw byte runs. On every call it chooses between a BondPerformanceStream's
 * direct methods and the plain Stream API, using a type check made once in the constructor.
 * Plain-stream reads that get too few bytes throw through ProtocolHelper.ThrowReadPastEof instead
 * of returning a short result. Close closes the stream only when the adapter was not told to leave
 * it open.
 */
namespace Microsoft.Bond
{
    using System;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Reads the primitive encodings from a stream, through the fast paths of a
    /// BondPerformanceStream where the stream is one. It never reads ahead, so the stream's
    /// position is always that of the next unread byte.
    /// </summary>
    internal sealed class BondReaderAdapter
    {
        readonly Stream m_stream;
        /// <summary>
        /// Null when the input is an ordinary stream. Every read tests it to pick the fast or plain
        /// path.
        /// </summary>
        readonly BondPerformanceStream m_fast;
        /// <summary>
        /// When true, Close leaves the stream open for its owner.
        /// </summary>
        readonly bool m_leaveOpen;

        public BondReaderAdapter(Stream input)
            : this(input, false)
        { }

        public BondReaderAdapter(Stream input, bool leaveOpen)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            m_stream = input;
            m_fast = input as BondPerformanceStream;
            m_leaveOpen = leaveOpen;
        }

        public Stream Stream
        {
            get { return m_stream; }
        }

        public bool CanSeek
        {
            get { return m_stream.CanSeek; }
        }

        public Int64 Position
        {
            get { return m_stream.Position; }
            set { m_stream.Position = value; }
        }

        public void CheckReadable()
        {
            // A MemStream runs its own readability check; any other stream only needs CanRead.
            var mem = m_stream as MemStream;
            if (mem != null)
            {
                mem.CheckReadable();
            }
            else if (!m_stream.CanRead)
            {
                ProtocolHelper.ThrowNonReadable();
            }
        }

        public byte ReadByte()
        {
            var value = (m_fast != null) ? m_fast.ReadByteDirect() : m_stream.ReadByte();
            // Stream.ReadByte returns -1 at the end of the stream, and that becomes an exception,
            // so a caller only ever sees 0 to 255.
            if (value < 0)
            {
                ProtocolHelper.ThrowReadPastEof();
            }

            return (byte)value;
        }

        public UInt16 ReadUInt16()
        {
            // Unsigned reads reuse the signed ones and reinterpret the bits, so an Int16 of -1
            // comes back as 65535.
            return (UInt16)ReadInt16();
        }

        public UInt32 ReadUInt32()
        {
            return (UInt32)ReadInt32();
        }

        public UInt64 ReadUInt64()
        {
            return (UInt64)ReadInt64();
        }

        public Int16 ReadInt16()
        {
            if (m_fast != null)
            {
                return m_fast.ReadInt16();
            }

            // ReadExactly gathers both bytes before converting, so a stream that hands them over
            // in separate Read calls still yields one value.
            return BitConverter.ToInt16(ReadExactly(sizeof(Int16)), 0);
        }

        public Int32 ReadInt32()
        {
            if (m_fast != null)
            {
                return m_fast.ReadInt32();
            }

            return BitConverter.ToInt32(ReadExactly(sizeof(Int32)), 0);
        }

        public Int64 ReadInt64()
        {
            if (m_fast != null)
            {
                return m_fast.ReadInt64();
            }

            return BitConverter.ToInt64(ReadExactly(sizeof(Int64)), 0);
        }

        public UInt16 ReadVarUInt16()
        {
            return (m_fast != null) ? m_fast.ReadVarUInt16() : IntegerHelper.ReadVarInt16(m_stream);
        }

        public UInt32 ReadVarUInt32()
        {
            return (m_fast != null) ? m_fast.ReadVarUInt32() : IntegerHelper.ReadVarInt32(m_stream);
        }

        public UInt64 ReadVarUInt64()
        {
            return (m_fast != null) ? m_fast.ReadVarUInt64() : IntegerHelper.ReadVarInt64(m_stream);
        }

        public float ReadFloat()
        {
            // Floats have no dedicated fast method, but ReadExactly still uses ReadDirect when the
            // stream is a fast one.
            return BitConverter.ToSingle(ReadExactly(sizeof(float)), 0);
        }

        public double ReadDouble()
        {
            // A double is read as its 64-bit pattern and reinterpreted, so it shares ReadInt64's
            // fast path.
            return BitConverter.Int64BitsToDouble(ReadInt64());
        }

        /// <summary>
        /// Reads count bytes of UTF-8.
        /// </summary>
        public string ReadString(int count)
        {
            return (m_fast != null) ? m_fast.ReadString(count) : Encoding.UTF8.GetString(ReadExactly(count));
        }

        /// <summary>
        /// Reads count bytes of UTF-16.
        /// </summary>
        public string ReadWString(int count)
        {
            return (m_fast != null) ? m_fast.ReadWString(count) : Encoding.Unicode.GetString(ReadExactly(count));
        }

        public ArraySegment<byte> ReadBytes(UInt32 count)
        {
            if (m_fast != null)
            {
                // checked turns a count above Int32.MaxValue into an OverflowException instead of
                // a negative length.
                return m_fast.ReadBytesDirect(checked((int)count));
            }

            return new ArraySegment<byte>(ReadExactly(checked((int)count)));
        }

        /// <summary>
        /// Moves the position; a seek past the end throws EndOfStreamException.
        /// </summary>
        public void Seek(Int64 offset, SeekOrigin origin)
        {
            if (m_stream.CanSeek)
            {
                var position = m_stream.Seek(offset, origin);
                // Stream.Seek may move past the end without error, so the new position is compared
                // with Length. For example, seeking to 10 in an 8-byte stream throws.
                if (position > m_stream.Length)
                {
                    ProtocolHelper.ThrowReadPastEof();
                }
            }
            else if (origin == SeekOrigin.Current && offset >= 0)
            {
                // A forward skip on a non-seekable stream reads and discards the bytes, so
                // skipping past the end throws as well.
                ReadExactly(checked((int)offset));
            }
            else
            {
                throw new NotSupportedException("The stream cannot seek.");
            }
        }

        public void Close()
        {
            if (!m_leaveOpen)
            {
                m_stream.Close();
            }
        }

        byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            var offset = 0;

            // Stream.Read may return fewer bytes than asked, so the loop goes on until count bytes
            // arrive. Asking for 8 with reads of 5 and then 3 fills offsets 0 to 4, then 5 to 7,
            // and a read of 0 means the end of the stream.
            while (offset < count)
            {
                var read = (m_fast != null)
                    ? m_fast.ReadDirect(buffer, offset, count - offset)
                    : m_stream.Read(buffer, offset, count - offset);

                if (read <= 0)
                {
                    ProtocolHelper.ThrowReadPastEof();
                }

                offset += read;
            }

            return buffer;
        }
    }
}
