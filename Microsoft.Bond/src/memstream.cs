/*
 * Keeps a growable byte array as an in-memory stream and adds fast paths for Bond's primitive
 * encodings. m_data is the backing array, m_length the logical end and m_position the cursor;
 * writes move the cursor and push m_length forward when they pass it, and buffer growth goes
 * through InternalEnsureCapacity, which may swap m_data for a larger copy. The public Read,
 * ReadByte, Write and SetLength check the open and read-only state first, while the internal
 * Direct, fixed-width, varint and string overrides work on the fields without those checks.
 * Marking a stream read-only lets clones and ReadBytesDirect share the array instead of copying
 * it.
 */
namespace Microsoft.Bond
{
    using System;
    using System.IO;     // SeekOrigin
    using System.Text;

    /// <summary>
    /// Memory stream for use in tests when measuring just serialization/deserialization overhead
    /// </summary>
    public sealed class MemStream : BondPerformanceStream
    {
        /// <summary>
        /// Cleared by Close; CanRead, CanSeek, CanWrite and the Check methods read it, so after
        /// Close the public Read, ReadByte, Write and SetLength throw ObjectDisposedException.
        /// </summary>
        private bool m_isOpen = true;
        /// <summary>
        /// Backing array; its length is the capacity and may exceed m_length, and bytes between
        /// m_length and the end of the array are not part of the stream.
        /// </summary>
        private byte[] m_data;
        /// <summary>
        /// Cursor; Seek stores any value here without checking it against m_length, so later reads
        /// and writes start from wherever it was put.
        /// </summary>
        private long m_position;
        /// <summary>
        /// Logical end of the data; reads stop here, writes only ever raise it, and only SetLength
        /// and Close lower it.
        /// </summary>
        private long m_length;
        /// <summary>
        /// When set, CheckWritable refuses writes, the clone constructor may share m_data with
        /// another read-only stream, and ReadBytesDirect returns slices of m_data rather than
        /// copies.
        /// </summary>
        private bool m_readOnly;
        /// <summary>
        /// Buffer size for the parameterless constructor and the minimum buffer size for a writable
        /// clone of a stream that is not a MemStream.
        /// </summary>
        private const int DefaultInitialSize = 4096;
        /// <summary>
        /// ReadDirect copies counts below this with a byte loop and uses Buffer.BlockCopy from this
        /// size up.
        /// </summary>
        private const int MinBlockCopySize = 9;

        public override bool CanRead
        {
            get { return m_isOpen; }
        }

        public override bool CanSeek
        {
            get { return m_isOpen; }
        }

        public override bool CanWrite
        {
            // A read-only stream reports itself as not writable even while open.
            get { return m_isOpen && !m_readOnly; }
        }

        public override Int64 Length
        {
            get { return m_length; }
        }

        public override Int64 Position
        {
            get { return m_position; }
            // Routed through Seek, so assignments are not range-checked either.
            set { Seek(value, SeekOrigin.Begin); }
        }

        /// <summary>
        /// Create empty stream with default initial size.
        /// </summary>
        public MemStream()
        {
            // Length and position stay 0; only capacity is preallocated.
            m_data = new byte[DefaultInitialSize];
        }

        /// <summary>
        /// Create stream with specified initial size.
        /// </summary>
        /// <param name="size">initial size of stream</param>
        public MemStream(Int32 size)
            : this(new byte[size], 0)
        {
        }

        /// <summary>
        /// Create stream wrapping specified buffer.
        /// Stream is initialized with buffer size as initial length and position is set to zero.
        /// </summary>
        /// <param name="data">buffer</param>
        public MemStream(byte[] data)
            : this(data, data.Length, 0)
        {
        }

        /// <summary>
        /// Create stream wrapping specified buffer.
        /// Stream is initialized with given initial length and position is set to zero.
        /// </summary>
        /// <param name="data">buffer</param>
        /// <param name="length">initial stream length</param>
        public MemStream(byte[] data, Int32 length)
            : this(data, length, 0)
        {
        }

        /// <summary>
        /// Create stream wrapping byte array segment.
        /// Stream length is initialized to segment end and stream position is initialized to segment start.
        /// </summary>
        /// <param name="seg">byte array segment</param>
        public MemStream(ArraySegment<byte> seg)
            : this(seg.Array, seg.Offset + seg.Count, seg.Offset)
        {
        }

        /// <summary>
        /// Wraps the caller's array without copying, so writes that fit change that array until a
        /// growth step replaces m_data. Only length is checked against data.Length; position is
        /// stored unchecked. The size constructor passes length 0, the single-array constructor
        /// uses the array length, and the segment constructor uses Offset + Count as length and
        /// Offset as position, e.g. offset 4 and count 10 give length 14 and position 4.
        /// </summary>
        public MemStream(byte[] data, Int32 length, Int32 position)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            if (length > data.Length)
                throw new ArgumentOutOfRangeException("length");

            m_data = data;
            m_length = length;
            m_position = position;
        }

        public override void Flush()
        {
        }

        /// <summary>
        /// Computes the new cursor from origin without clamping; seeking past the end does not
        /// change Length, and a later write there extends the stream, leaving the gap with whatever
        /// bytes the buffer already held. Returns the new position.
        /// </summary>
        public override long Seek(Int64 offset, SeekOrigin origin)
        {
            switch (origin)
            {
                case SeekOrigin.Begin:
                    m_position = offset;
                    break;

                case SeekOrigin.Current:
                    m_position += offset;
                    break;

                case SeekOrigin.End:
                    m_position = Length + offset;
                    break;

                default:
                    throw new System.ArgumentException("Unknown origin value: " + origin);
            }

            return m_position;
        }

        /// <summary>
        /// Resets length and position but keeps m_data; afterwards the public entry points throw,
        /// while the internal Direct methods never consult m_isOpen.
        /// </summary>
        public override void Close()
        {
            m_length = 0;
            m_position = 0;

            m_isOpen = false;
        }

        /// <summary>
        /// Growing only reserves capacity and moves the end marker, so bytes between the old and
        /// new length are whatever the buffer held; shrinking leaves the data in the array but
        /// outside the stream. Example: length 100, position 80, SetLength(50) sets length 50 and
        /// clamps position to 50.
        /// </summary>
        public override void SetLength(Int64 newLength)
        {
            CheckWritable();

            if (newLength > m_length)
            {
                EnsureCapacity(newLength);
            }

            m_length = newLength;

            // if stream position is beyond new end of stream then adjust stream position to the end of the stream
            if (m_position > newLength)
            {
                m_position = newLength;
            }
        }

        /// <summary>
        /// Writes a sequence of bytes into memory stream.
        /// This method checks that stream is writable, ensures capacity and updates the stream position.
        /// </summary>
        /// <param name="buffer">The buffer to write.</param>
        /// <param name="offset">The index to begin writing from.</param>
        /// <param name="count">
        /// Number of bytes to be written, may be less than buffer.Length.
        /// Defines the amount of bytes that will be read from the buffer.
        /// </param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // The check lives here and not in WriteDirect, which itself tests neither the closed
            // nor the read-only state.
            CheckWritable();

            WriteDirect(buffer, offset, count);
        }

        /// <summary>
        /// Read a sequence of bytes from memory stream and advances the stream position by the number of
        /// bytes read.
        /// This method checks if stream is readable.
        /// </summary>
        /// <param name="buffer">The buffer to read into.</param>
        /// <param name="offset">The index to begin writing to.</param>
        /// <param name="count">The maximum number of bytes to read.</param>
        /// <returns>Number of bytes read.</returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            CheckReadable();
            // May return fewer bytes than count; ReadDirect trims the request at the end of the
            // stream.
            return ReadDirect(buffer, offset, count);
        }

        /// <summary>
        /// Read a single byte from memory stream and advances the stream position by one byte.
        /// This method checks that stream is readable.
        /// </summary>
        /// <returns>
        /// The unsigned byte cast to an Int32, or -1 if at the end of the stream.
        /// </returns>
        public override int ReadByte()
        {
            CheckReadable();

            if (m_position >= m_length)
                return -1;

            return ReadByteDirect();
        }

        /// <summary>
        /// Mark memory stream as read-only.
        /// Read-only memory streams can share data with other read-only memory streams.
        /// </summary>
        public void SetReadOnly()
        {
            // Only sets the flag; the current array, possibly one passed in by the caller, stays
            // in use.
            m_readOnly = true;
        }

        /// <summary>
        /// Builds a copy of another stream with the same length and position. A MemStream source
        /// shares its array only when both it and the new stream are read-only; otherwise a new
        /// array of the source's capacity receives its first m_length bytes. Any other stream is
        /// read from its start into a new array sized exactly to its length when read-only, or to
        /// at least DefaultInitialSize when writable.
        /// </summary>
        internal MemStream(Stream that, bool readOnly)
        {
            m_readOnly = readOnly;

            MemStream mem = that as MemStream;
            if (mem != null)
            {
                // if both stream are readonly we can share data
                if (mem.m_readOnly && m_readOnly)
                {
                    m_data = mem.m_data;
                    m_length = mem.m_length;
                    m_position = mem.m_position;
                }
                else
                {
                    m_length = mem.m_length;
                    m_position = mem.m_position;
                    m_data = new byte[mem.m_data.Length];

                    Buffer.BlockCopy(mem.m_data, 0, m_data, 0, Math.Min(m_data.Length, (int)m_length));
                }
            }
            else
            {
                m_position = that.Position;
                m_length = that.Length;

                var bufferSize = readOnly ? m_length : Math.Max(that.Length, DefaultInitialSize);

                // Initialize stream with at least default stream size
                m_data = new byte[bufferSize];

                // Rewinding reads the whole content wherever the source cursor was; the final Seek
                // puts the source cursor back so cloning does not move it.
                that.Seek(0, SeekOrigin.Begin);
                that.Read(m_data, 0, (int)m_length);
                that.Seek(m_position, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// isNewStreamReadonly decides whether the clone may share this stream's array, as the
        /// constructor above shows.
        /// </summary>
        internal override Stream Clone(bool isNewStreamReadonly)
        {
            return new MemStream(this, isNewStreamReadonly);
        }

        internal override void EnsureCapacity(Int64 capacity)
        {
            InternalEnsureCapacity(capacity);
        }

        /// <summary>
        /// Grows m_data to at least capacity, and by at least half its current size: a 4096-byte
        /// buffer asked for 5000 becomes 6144, asked for 10000 becomes 10000. Old contents are
        /// copied and m_data is replaced; the current array, grown or not, is returned so callers
        /// index the result rather than an older reference.
        /// </summary>
        private byte[] InternalEnsureCapacity(Int64 capacity)
        {
            var data = m_data;

            if (capacity > data.Length)
            {
                Int32 oldBufferLength = data.Length;

                Int64 newBufferLength = oldBufferLength * 3 / 2;

                if (newBufferLength < capacity)
                {
                    newBufferLength = capacity;
                }

                byte[] oldBuffer = data;

                data = new byte[newBufferLength];

                if (oldBufferLength < 32)
                {
                    // manually copy small arrays
                    for (Int32 i = 0; i < oldBufferLength; ++i) data[i] = oldBuffer[i];
                }
                else
                {
                    // call into optimized system method
                    Buffer.BlockCopy(oldBuffer, 0, data, 0, oldBufferLength);
                }

                m_data = data;
            }

            return data;
        }

        /// <summary>
        /// Makes sure index position is inside the buffer before storing; no open or read-only
        /// check is made here.
        /// </summary>
        internal override void WriteDirect(byte value)
        {
            Int64 position = m_position;

            byte[] data = m_data;
            if (data.Length <= position + 1)
            {
                data = InternalEnsureCapacity(position + 1);
            }

            data[position] = value;
            position++;

            UpdatePositionForWrite(position);
        }

        /// <summary>
        /// Same as Write minus the writability check; if the cursor had been moved past m_length,
        /// the bytes between m_length and the old cursor become part of the stream unchanged.
        /// </summary>
        internal override void WriteDirect(byte[] buffer, int offset, int count)
        {
            Int64 position = m_position;
            Int64 newPosition = position + count;

            byte[] data = m_data;
            if (data.Length <= newPosition)
            {
                data = InternalEnsureCapacity(newPosition);
            }

            Buffer.BlockCopy(buffer, offset, data, (int)position, count);

            UpdatePositionForWrite(newPosition);
        }

        /// <summary>
        /// Trims the request to the bytes left before m_length: length 10, position 8, count 5
        /// gives count 2 and position 10. If the cursor is already past the end, Math.Max keeps it
        /// in place and count becomes 0, so nothing is copied. No readable check is made here.
        /// </summary>
        internal override int ReadDirect(byte[] buffer, int offset, int count)
        {
            Int64 remaining = m_position + count;
            if (remaining > m_length)
            {
                // trim count to position upto end of stream
                remaining = Math.Max(m_position, m_length);
                count = (int)(remaining - m_position);
            }

            if (count < MinBlockCopySize)
            {
                // manually copy small buffers
                byte[] data = m_data;
                for (int i = 0; i < count; ++i) buffer[offset + i] = data[m_position + i];
            }
            else
            {
                Buffer.BlockCopy(m_data, (int)m_position, buffer, offset, count);
            }

            m_position = remaining;
            return count;
        }

        /// <summary>
        /// count is expected to be the UTF-8 byte length of value: capacity is reserved and the
        /// cursor advanced by count, while the encoder writes however many bytes the string
        /// actually needs starting at the cursor.
        /// </summary>
        internal override void WriteString(String value, Int32 count)
        {
            Int64 length = m_position + count;

            if (m_data.Length <= length)
            {
                EnsureCapacity(length);
            }

            Encoding.UTF8.GetBytes(value, 0, value.Length, m_data, (int)m_position);

            UpdatePositionForWrite(length);
        }

        /// <summary>
        /// Same contract as WriteString with UTF-16 little-endian encoding, so count is expected to
        /// be twice the character count, e.g. 6 bytes for 3 characters.
        /// </summary>
        internal override void WriteWString(String value, Int32 count)
        {
            Int64 length = m_position + count;

            if (m_data.Length <= length)
            {
                EnsureCapacity(length);
            }

            Encoding.Unicode.GetBytes(value, 0, value.Length, m_data, (int)m_position);

            UpdatePositionForWrite(length);
        }

        /// <summary>
        /// The whole count is checked against m_length before the cursor moves, so a short stream
        /// throws EndOfStreamException and leaves the cursor unchanged; otherwise the bytes are
        /// decoded as UTF-8 straight from m_data.
        /// </summary>
        internal override String ReadString(Int32 count)
        {
            Int64 position = m_position;
            Int64 end = position + count;

            // detect premature stream end
            if (end > m_length)
            {
                ProtocolHelper.ThrowReadPastEof();
            }

            // advance stream position
            m_position = end;

            return Encoding.UTF8.GetString(m_data, (int)position, count);
        }

        internal override String ReadWString(Int32 count)
        {
            Int64 position = m_position;
            Int64 end = position + count;

            // detect premature stream end
            if (end > m_length)
            {
                ProtocolHelper.ThrowReadPastEof();
            }

            // advance stream position
            m_position = end;

            // Decodes from a count-sized copy of the bytes rather than from m_data itself.
            byte[] bytes = new byte[count];
            Buffer.BlockCopy(m_data, (int)position, bytes, 0, count);
            return Encoding.Unicode.GetString(bytes);
        }

        /// <summary>
        /// On a read-only stream the segment points into m_data, sharing memory with this stream
        /// and any clone or caller holding the same array; on a writable stream it gets its own
        /// copy, so later writes here cannot change it. Throws EndOfStreamException, without
        /// moving, when fewer than count bytes remain.
        /// </summary>
        internal override ArraySegment<byte> ReadBytesDirect(Int32 count)
        {
            Int64 position = m_position;
            Int64 end = position + count;

            // detect premature stream end
            if (end > m_length)
            {
                ProtocolHelper.ThrowReadPastEof();
            }

            ArraySegment<byte> value;

            if (m_readOnly)
            {
                value = new ArraySegment<byte>(m_data, (int)position, count);
            }
            else
            {
                byte[] data = new byte[count];
                Buffer.BlockCopy(m_data, (int)position, data, 0, count);
                value = new ArraySegment<byte>(data, 0, count);
            }

            // advance stream position
            m_position = end;

            return value;
        }

        #region Write/Read buffers

        /// <summary>
        /// Reserves 3 bytes, the most a 16-bit value needs at 7 bits per byte, then lets
        /// IntegerHelper.EncodeVarUInt16 write at the cursor; its return value becomes the cursor
        /// and, if further out, the length. The cursor is narrowed to Int32 here.
        /// </summary>
        internal override void WriteVarUInt16(UInt16 value)
        {
            Int32 position = (Int32)m_position;

            byte[] data = InternalEnsureCapacity(position + sizeof(UInt16) + 1);

            position = IntegerHelper.EncodeVarUInt16(data, value, position);
            m_position = position;

            if (position >  m_length)
            {
                m_length = position;
            }
        }

        /// <summary>
        /// Reserves 5 bytes, enough for 32 bits at 7 bits per byte; otherwise as WriteVarUInt16.
        /// </summary>
        internal override void WriteVarUInt32(UInt32 value)
        {
            Int32 position = (Int32)m_position;

            byte[] data = InternalEnsureCapacity(position + sizeof(UInt32) + 1);

            position = IntegerHelper.EncodeVarUInt32(data, value, position);
            m_position = position;

            if (position >  m_length)
            {
                m_length = position;
            }
        }

        /// <summary>
        /// Reserves 10 bytes, enough for 64 bits at 7 bits per byte; otherwise as WriteVarUInt16.
        /// </summary>
        internal override void WriteVarUInt64(UInt64 value)
        {
            Int32 position = (Int32)m_position;

            byte[] data = InternalEnsureCapacity(position + sizeof(UInt64) + 2);

            position = IntegerHelper.EncodeVarUInt64(data, value, position);
            m_position = position;

            if (position >  m_length)
            {
                m_length = position;
            }
        }

        /// <summary>
        /// Stores the value little-endian by taking the low byte and shifting right 8 seven times;
        /// sign extension from the shift does not matter because each byte cast keeps only the low
        /// 8 bits. Example: 0x0102030405060708 is written as 08 07 06 05 04 03 02 01.
        /// </summary>
        internal override void WriteInt64(Int64 value)
        {
            Int32 position = (Int32)m_position;

            byte[] data = InternalEnsureCapacity(position + sizeof(Int64));

            data[position++] = (byte)(value);
            value >>= 8;

            data[position++] = (byte)(value);
            value >>= 8;

            data[position++] = (byte)(value);
            value >>= 8;

            data[position++] = (byte)(value);
            value >>= 8;

            data[position++] = (byte)(value);
            value >>= 8;

            data[position++] = (byte)(value);
            value >>= 8;

            data[position++] = (byte)(value);
            value >>= 8;

            data[position++] = (byte)(value);

            m_position = position;

            if (position >  m_length)
            {
                m_length = position;
            }
        }

        /// <summary>
        /// Little-endian like WriteInt64: 0x01020304 is written as 04 03 02 01.
        /// </summary>
        internal override void WriteInt32(Int32 value)
        {
            Int32 position = (Int32)m_position;

            byte[] data = InternalEnsureCapacity(position + sizeof(Int32));

            data[position++] = (byte)(value);
            value >>= 8;

            data[position++] = (byte)(value);
            value >>= 8;

            data[position++] = (byte)(value);
            value >>= 8;

            data[position++] = (byte)(value);

            m_position = position;

            if (position >  m_length)
            {
                m_length = position;
            }
        }

        internal override void WriteInt16(Int16 value)
        {
            Int32 position = (Int32)m_position;

            byte[] data = InternalEnsureCapacity(position + sizeof(Int16));

            data[position++] = (byte)(value);
            // The uint cast sign-extends, but the byte cast keeps only bits 8 to 15, so -2
            // (0xFFFE) is written as FE FF.
            data[position++] = (byte)((uint)value >> 8);

            m_position = position;

            if (position >  m_length)
            {
                m_length = position;
            }
        }

        /// <summary>
        /// At or past the end returns -1 and leaves the cursor where it was; there is no readable
        /// check here.
        /// </summary>
        internal override int ReadByteDirect()
        {
            byte[] data = m_data;

            Int64 position = m_position;
            Int64 length = m_length;

            int value;

            if (position < length)
            {
                value = data[position++];
            }
            else
            {
                value = -1;
            }

            m_position = position;

            return value;
        }

        /// <summary>
        /// Rebuilds the value from two little-endian bytes and lets the Int16 cast restore the
        /// sign: FE FF gives 0xFFFE, which becomes -2. Throws EndOfStreamException, cursor
        /// unchanged, when fewer than 2 bytes remain.
        /// </summary>
        internal override Int16 ReadInt16()
        {
            Int32 value = 0;

            byte[] data = m_data;
            Int64 position = m_position;

            if (position + sizeof(Int16) > m_length) ProtocolHelper.ThrowReadPastEof();

            value = data[position++];
            value |= data[position++] << 8;

            m_position = position;

            return (Int16)value;
        }

        /// <summary>
        /// Same check and byte order; the top byte shifted by 24 lands in the sign bit, so negative
        /// values come out directly.
        /// </summary>
        internal override Int32 ReadInt32()
        {
            Int32 value = 0;

            byte[] data = m_data;
            Int64 position = m_position;

            if (position + sizeof(Int32) > m_length) ProtocolHelper.ThrowReadPastEof();

            value = data[position++];
            value |= data[position++] << 8;
            value |= data[position++] << 16;
            value |= data[position++] << 24;

            m_position = position;

            return value;
        }

        internal override Int64 ReadInt64()
        {
            Int64 value = 0;

            byte[] data = m_data;
            Int64 position = m_position;

            if (position + sizeof(Int64) > m_length) ProtocolHelper.ThrowReadPastEof();

            value = data[position++];
            // Each byte is widened to Int64 before shifting, because an Int32 shift count is
            // masked to 5 bits and a shift by 32 or more would wrap.
            value |= (Int64)data[position++] << 8;
            value |= (Int64)data[position++] << 16;
            value |= (Int64)data[position++] << 24;
            value |= (Int64)data[position++] << 32;
            value |= (Int64)data[position++] << 40;
            value |= (Int64)data[position++] << 48;
            value |= (Int64)data[position++] << 56;

            m_position = position;

            return value;
        }

        /// <summary>
        /// Decodes a base-128 varint: the low 7 bits of each byte go 7 bits above the previous
        /// byte's, and a set top bit means another byte follows. Example: AC 02 gives 0x2C + (2
        /// &lt;&lt; 7) = 300. At most 3 bytes are consumed and the result is truncated to 16 bits.
        /// </summary>
        internal override UInt16 ReadVarUInt16()
        {
            UInt32 value = 0;
            UInt32 b = 0;

            byte[] data = m_data;
            Int64 position = m_position;

            // we can consume up to three bytes and only if we know we have those 3 bytes
            // do fast-path decoding
            if (position + sizeof(UInt16) + 1 > m_length)
            {
                // Decoding is handed to IntegerHelper with this stream, so the fast path below
                // never indexes beyond m_length.
                return IntegerHelper.ReadVarInt16(this);
            }

            b = data[position++];
            value |= (b & 0x7F) << 0;

            if ((b & 0x80) != 0) {
                Int32 shift = 7;

                b = data[position++];
                value |= (b & 0x7F) << shift;

                if ((b & 0x80) != 0) {
                    shift += 7;

                    b = data[position++];
                    value |= (b & 0x7F) << shift;
                }
            }

            m_position = position;

            return (UInt16)value;
        }

        /// <summary>
        /// Same scheme with up to 5 bytes; the fifth byte lands at shift 28, and any of its bits
        /// above bit 31 are dropped by the UInt32 shift.
        /// </summary>
        internal override UInt32 ReadVarUInt32()
        {
            UInt32 value = 0, b = 0;

            byte[] data = m_data;
            Int64 position = m_position;

            // we can consume up to five bytes and only if we know we have those 5 bytes
            // do fast-path decoding
            if (position + sizeof(UInt32) + 1 > m_length)
            {
                return IntegerHelper.ReadVarInt32(this);
            }

            b = data[position++];
            value |= (b & 0x7F) << 0;

            if ((b & 0x80) != 0) {
                Int32 shift = 7;

                b = data[position++];
                value |= (b & 0x7F) << shift;

                if ((b & 0x80) != 0) {
                    shift += 7;

                    b = data[position++];
                    value |= (b & 0x7F) << shift;

                    if ((b & 0x80) != 0) {
                        shift += 7;

                        b = data[position++];
                        value |= (b & 0x7F) << shift;

                        if ((b & 0x80) != 0) {
                            shift += 7;

                            b = data[position++];
                            value |= (b & 0x7F) << shift;
                        }
                    }
                }
            }

            m_position = position;

            return value;
        }

        /// <summary>
        /// Same scheme with up to 10 bytes and shifts up to 63, matching the 10 bytes the guard
        /// requires; value and b are UInt64 so shifts past 31 are not masked.
        /// </summary>
        internal override UInt64 ReadVarUInt64()
        {
            byte[] data = m_data;
            Int64 position = m_position;

            // do fast-path decoding only if we know we won't run off the end of the stream
            if (position + sizeof(UInt64) + 2 > m_length)
            {
                return IntegerHelper.ReadVarInt64(this);
            }

            UInt64 value = 0, b = 0;

            b = data[position++];
            value |= (b & 0x7f);

            if ((b & 0x80) != 0)
            {
                Int32 shift = 7;

                {
                    b = data[position++];
                    value |= (b & 0x7F) << shift;
                }

                if ((b & 0x80) != 0)
                {
                    shift += 7;

                    {
                        b = data[position++];
                        value |= (b & 0x7F) << shift;
                    }

                    if ((b & 0x80) != 0)
                    {
                        shift += 7;

                        {
                            b = data[position++];
                            value |= (b & 0x7F) << shift;
                        }

                        if ((b & 0x80) != 0)
                        {
                            shift += 7;

                            {
                                b = data[position++];
                                value |= (b & 0x7F) << shift;
                            }

                            if ((b & 0x80) != 0)
                            {
                                shift += 7;

                                {
                                    b = data[position++];
                                    value |= (b & 0x7F) << shift;
                                }

                                if ((b & 0x80) != 0)
                                {
                                    shift += 7;

                                    {
                                        b = data[position++];
                                        value |= (b & 0x7F) << shift;
                                    }

                                    if ((b & 0x80) != 0)
                                    {
                                        shift += 7;

                                        {
                                            b = data[position++];
                                            value |= (b & 0x7F) << shift;
                                        }

                                        if ((b & 0x80) != 0)
                                        {
                                            shift += 7;

                                            {
                                                b = data[position++];
                                                value |= (b & 0x7F) << shift;
                                            }

                                            if ((b & 0x80) != 0)
                                            {
                                                shift += 7;

                                                {
                                                    b = data[position++];
                                                    value |= (b & 0x7F) << shift;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            m_position = position;

            return value;
        }
        #endregion

        /// <summary>
        /// Closed is tested before read-only, so a closed read-only stream throws
        /// ObjectDisposedException rather than NotSupportedException.
        /// </summary>
        internal void CheckWritable()
        {
            if (!m_isOpen) ThrowClosed();
            if (m_readOnly) ProtocolHelper.ThrowNonWritable();
        }

        internal void CheckReadable()
        {
            if (!m_isOpen) ThrowClosed();
        }

        /// <summary>
        /// Length only grows here; writing inside existing data moves the cursor but leaves
        /// m_length unchanged.
        /// </summary>
        private void UpdatePositionForWrite(long position)
        {
            m_position = position;

            if (m_position > m_length)
            {
                m_length = position;
            }
        }

        private static void ThrowClosed() { throw new ObjectDisposedException("Stream is closed."); }
    }
}
