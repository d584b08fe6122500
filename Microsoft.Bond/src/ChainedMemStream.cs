using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Microsoft.Bond
{
    /// <summary>
    /// A stream that stores all data in memory in a series of byte arrays (chains).
    /// </summary>
    public class ChainedMemStream : BondPerformanceStream
    {
        /// <summary>
        /// Below this many bytes, copies use a loop instead of Buffer.BlockCopy. It is also the
        /// size of the integer scratch buffer.
        /// </summary>
        const int MinBlockCopySize = 10;
        const int DefaultInitialBufferSize = 1024;

        private IList<BondBlob> m_blobList;
        private ArraySegment<byte> m_currentBlobData;
        /// <summary>
        /// Absolute index into the current blob's array, so it already includes the segment offset.
        /// </summary>
        private int m_indexInBlobArray;
        /// <summary>
        /// Exclusive end index of the current blob inside its array, that is Offset plus Count, not
        /// a byte count. Example: offset 16 and count 100 give 116.
        /// </summary>
        private int m_currentBlobLength;
        private bool m_isOpen = true;
        private readonly IBufferAllocator m_bufferAllocator;
        private int m_indexOfBlob;
        /// <summary>
        /// Logical position across the whole chain; a seek can leave it past the length.
        /// </summary>
        private long m_unifiedStreamPosition;
        private long m_length;
        /// <summary>
        /// Sum of the sizes of all blobs in the chain.
        /// </summary>
        private long m_capacity;
        private bool m_isReadonly;
        private ArraySegment<byte> m_bufferForIntergerWrite;

        /// <summary>
        /// Create a ChainedMemStream with the given list of pre-allocated bond blobs. THe constructed instance
        /// will act as a readonly stream.
        /// </summary>
        /// <param name="blobList">
        /// A list of BondBlobs. This list must not be empty. The length of the new stream will be equal to
        /// total bytes in given blobList. It is the caller's responsibility to make sure that actual size of
        /// the blobs in the list is not less than the speicified Count. That also implies that this list can have no
        /// trailing empty space (list of BondBlobs that has non-zero capacity but zero or less count of bytes are ignored).
        /// </param>
        /// <param name="bufferAllocator">
        /// Buffer allocator to use when needing to allocate temporary buffer. Required in certain cases such as
        /// 64-bits integer write as well as other Write calls and ReadBytes.
        /// </param>
        /// <exception cref="ArgumentNullException">Thrown when the given BondBlob list is null.</exception>
        public ChainedMemStream(IList<BondBlob> blobList, IBufferAllocator bufferAllocator = null)
        {
            // The given list is kept and modified in place: empty blobs are removed from it.
            // Length and capacity both become the sum of the remaining blob counts, so there is no
            // spare room.
            if (blobList == null)
            {
                throw new ArgumentNullException("blobList");
            }

            m_bufferAllocator = bufferAllocator == null ? DefaultBufferAllocator.Instance : bufferAllocator;
            m_blobList = blobList;
            m_unifiedStreamPosition = 0;
            m_indexOfBlob = 0;
            m_indexInBlobArray = 0;
            m_length = 0;
            m_isReadonly = true;

            //Cleanup the given list by removing empty blobs as well as computing total length and capacity.
            var blobListIndexesToBeRemoved = new List<int>();
            for (var i = 0; i < m_blobList.Count; i++)
            {
                if (m_blobList[i].Count == 0)
                {
                    blobListIndexesToBeRemoved.Add(i);
                    continue;
                }

                m_length += m_blobList[i].Count;
            }

            m_capacity = m_length;

            //Removal at the end will help reduce array copies for shifting the list for futrue removes.
            for (var i = blobListIndexesToBeRemoved.Count - 1; i >= 0; i--)
            {
                // Removing from the highest index down keeps the recorded indexes of blobs still
                // to be removed valid.
                m_blobList.RemoveAt(blobListIndexesToBeRemoved[i]);
            }

            // When every blob was empty, the list ends up empty and the current blob stays a
            // default segment. Seeks then return early.
            if (blobList.Count > 0)
            {
                m_currentBlobData = m_blobList[0].Data;
                m_indexInBlobArray = m_currentBlobData.Offset;
                m_currentBlobLength = m_currentBlobData.Count + m_currentBlobData.Offset;
            }
        }

        /// <summary>
        /// Create an empty stream
        /// </summary>
        /// <param name="initialBufferSize"/>
        public ChainedMemStream(int initialBufferSize = DefaultInitialBufferSize)
            : this(DefaultBufferAllocator.Instance, initialBufferSize)
        {
        }

        /// <summary>
        /// Create an empty stream with the default initial buffer size.
        /// </summary>
        public ChainedMemStream()
            : this(DefaultBufferAllocator.Instance, DefaultInitialBufferSize)
        {
        }

        /// <summary>
        /// Create an empty stream with user-defined buffer allocator.
        /// </summary>
        /// <param name="bufferAllocator"/>
        /// <param name="initialBufferSize"/>
        public ChainedMemStream(IBufferAllocator bufferAllocator, int initialBufferSize = DefaultInitialBufferSize)
        {
            // A null allocator falls back to the shared default allocator.
            m_bufferAllocator = bufferAllocator == null ? DefaultBufferAllocator.Instance : bufferAllocator;
            var blob = new BondBlob(m_bufferAllocator.Allocate(initialBufferSize));
            m_blobList = new List<BondBlob> { blob };
            m_currentBlobData = blob.Data;
            m_indexOfBlob = 0;
            m_indexInBlobArray = blob.Data.Offset;
            m_currentBlobLength = blob.Data.Offset + blob.Data.Count;
            m_capacity = initialBufferSize;
            m_length = 0;
            m_unifiedStreamPosition = 0;
            m_isReadonly = false;
            // Scratch buffer for variable-length integers that straddle two blobs. Ten bytes
            // covers the largest one written here. Only writable streams get it.
            m_bufferForIntergerWrite = m_bufferAllocator.Allocate(MinBlockCopySize);
        }

        /// <summary>
        /// Create a ChainedMemStream with the specified array and default allocator.
        /// The constructed instance will act as a readonly stream.
        /// </summary>
        /// <param name="data">Byte array used to create the underlying blob.</param>
        public ChainedMemStream(byte[] data)
            : this((IList<BondBlob>)new[] { new BondBlob(data) }, null)
        {
        }

        #region Overridden and implemented methods

        #region Public method overrides

        public override bool CanSeek { get { return m_isOpen; } }

        public override long Length { get { return m_length; } }

        public override long Position
        {
            get { return m_unifiedStreamPosition; }
            // Goes through Seek, so a negative value throws ArgumentException.
            set { Seek(value, SeekOrigin.Begin); }
        }

        /// <summary>
        /// Sets the stream to the specified position
        /// </summary>
        /// <exception cref="ArgumentException">
        /// Cannot seek before the beginning of the stream.
        /// </exception>
        public override long Seek(long offset, SeekOrigin origin)
        {
            // A position past the length is allowed. A negative result throws ArgumentException
            // before the position changes.
            SeekOrigin actualOrigin = origin;

            switch (actualOrigin)
            {
                case SeekOrigin.Begin:
                    UpdateInternalPosition(0, offset, true);
                    m_unifiedStreamPosition = offset;
                    break;

                case SeekOrigin.Current:
                    UpdateInternalPosition(m_unifiedStreamPosition, offset, false);
                    m_unifiedStreamPosition += offset;
                    break;

                case SeekOrigin.End:
                    UpdateInternalPosition(0, m_length + offset, true);
                    m_unifiedStreamPosition = m_length + offset;
                    break;

                default:
                    throw new ArgumentException("Unknown origin value: " + origin);
            }

            return m_unifiedStreamPosition;
        }

        /// <summary>
        /// Sets the length of the current stream to the specified value.
        /// </summary>
        public override void SetLength(long newLength)
        {
            // An unchanged length returns before the writable check, so it succeeds even on a
            // read-only stream.
            if (newLength == m_length)
            {
                return;
            }

            CheckWritable();
            // Shrinking keeps every blob; only the length changes, and bytes beyond it stay in the
            // buffers.
            EnsureCapacity(newLength);
            m_length = newLength;
            if (m_unifiedStreamPosition > newLength)
            {
                //duplicates a behaviour of MemoryStream
                Seek(newLength, SeekOrigin.Begin);
            }
        }

        public override void Close()
        {
            // After this, CanRead, CanSeek and CanWrite report false, and the checked members
            // throw ObjectDisposedException.
            m_length = 0;
            m_unifiedStreamPosition = 0;
            m_isOpen = false;
            m_blobList = null;
            m_currentBlobData = new ArraySegment<byte>();
        }

        #endregion Public method overrides

        #region Readonly stream methods

        public override bool CanRead { get { return m_isOpen; } }

        public override int Read(byte[] buffer, int offset, int count)
        {
            CheckReadable();
            // A count larger than the remaining data is not an error; the read returns fewer
            // bytes.
            if (buffer.Length < offset + count)
            {
                throw new ArgumentException("The sum of offset and count is larger than the buffer length.");
            }

            return ReadDirect(buffer, offset, count);
        }

        public override int ReadByte()
        {
            CheckReadable();
            return ReadByteDirect();
        }

        #endregion Readonly and Seekable stream methods

        #region Readwrite stream methods

        /// <summary>
        /// Read-only streams and closed streams both report false.
        /// </summary>
        public override bool CanWrite { get { return !m_isReadonly && m_isOpen; } }

        public override void Write(byte[] buffer, int offset, int count)
        {
            CheckWritable();
            WriteDirect(buffer, offset, count);
        }

        /// <summary>
        /// This methods is not functional. It's included for backward compatibility.
        /// </summary>
        public override void Flush()
        {
            // All data already lives in memory, so there is nothing to flush.
            return;
        }

        #endregion Readwrite stream methods

        #endregion Overridden and implemented methods

        /// <summary>
        /// Returns the contents of the stream as an array of ArraySegments, having preserved the current stream position.
        /// </summary>
        public ArraySegment<byte>[] ToArraySegmentArray()
        {
            // An empty stream yields a single default segment rather than an empty array.
            if (m_length == 0)
            {
                return new ArraySegment<byte>[] { new ArraySegment<byte>() };
            }

            // Number of blobs required to create a new stream.
            int numberOfBlobsNeeded = 1;
            long length = 0;
            // Counts the blobs needed to cover the length and sums the sizes of all but the last.
            // Example: blobs of 1024 and 512 with length 1100 give two blobs and a sum of 1024.
            while (numberOfBlobsNeeded <= m_blobList.Count && (length + m_blobList[numberOfBlobsNeeded - 1].Data.Count) < m_length)
            {
                length += m_blobList[numberOfBlobsNeeded - 1].Data.Count;
                numberOfBlobsNeeded++;
            }

            // The segments share the stream's arrays. Nothing is copied, so later writes to the
            // stream show through them.
            var newBlobList = new ArraySegment<byte>[numberOfBlobsNeeded];
            for (var i = 0; i < newBlobList.Length - 1; i++)
            {
                newBlobList[i] = m_blobList[i].Data;
            }

            var lastBlobOriginalData = m_blobList[newBlobList.Length - 1].Data;
            if (length + lastBlobOriginalData.Count == m_length)
            {
                newBlobList[newBlobList.Length - 1] = lastBlobOriginalData;
            }
            else
            {
                // Trims the last segment to the data actually written; in the example above it
                // holds 76 bytes.
                newBlobList[newBlobList.Length - 1] = new ArraySegment<byte>(lastBlobOriginalData.Array, lastBlobOriginalData.Offset, (int)(m_length - length));
            }

            return newBlobList;
        }

        /// <summary>
        /// Returns the ArraySegment of the stream that contains all data written to the stream.
        /// </summary>
        public ArraySegment<byte> ToArraySegment()
        {
            // Reads from the start and then restores the position, so the caller's position is
            // unchanged.
            var startingStreamPosition = Position;
            Seek(0, SeekOrigin.Begin);
            // On a read-only stream whose data fits in the current blob, this wraps the stored
            // array without copying.
            var arraySegment = ReadBytesDirect((int)m_length);
            Seek(startingStreamPosition, SeekOrigin.Begin);
            return arraySegment;
        }

        /// <summary>
        /// Creates a stream that shares the underlying buffer but have it's own position.
        /// This fails when the stream has been closed.
        /// </summary>
        /// <param name="isNewStreamReadonly"/>
        internal override Stream Clone(bool isNewStreamReadonly)
        {
            CheckOpen();

            ChainedMemStream cloneStream;

            // A read-only clone of a read-only stream shares the same blob list; no bytes are
            // copied.
            if (isNewStreamReadonly && m_isReadonly)
            {
                cloneStream = new ChainedMemStream(m_blobList, m_bufferAllocator);
                cloneStream.m_currentBlobData = m_currentBlobData;
                cloneStream.m_indexInBlobArray = m_indexInBlobArray;
                cloneStream.m_indexOfBlob = m_indexOfBlob;
                cloneStream.m_currentBlobLength = m_currentBlobData.Count + m_currentBlobData.Offset;
            }
            else
            {
                // Any other combination copies every blob, including unused capacity, into one
                // buffer of the full capacity. The sizes match because capacity is the sum of the
                // blob sizes.
                var allocatedBuffer = m_bufferAllocator.Allocate((int)m_capacity);
                var currentIndex = 0;
                foreach (var blob in m_blobList)
                {
                    var data = blob.Data;
                    Buffer.BlockCopy(data.Array, blob.Data.Offset, allocatedBuffer.Array, allocatedBuffer.Offset + currentIndex, blob.Data.Count);
                    currentIndex += blob.Data.Count;
                }

                var newBlob = new BondBlob(allocatedBuffer);
                cloneStream = new ChainedMemStream((IList<BondBlob>)new List<BondBlob> { newBlob }, m_bufferAllocator);
                cloneStream.m_currentBlobData = newBlob.Data;
                cloneStream.m_indexInBlobArray = newBlob.Data.Offset + (int)m_unifiedStreamPosition;
                cloneStream.m_indexOfBlob = 0;
                cloneStream.m_currentBlobLength = newBlob.Data.Count + newBlob.Data.Offset;
            }

            // The constructor derived length and capacity from the blob counts; these assignments
            // replace them with the source's values.
            cloneStream.m_unifiedStreamPosition = m_unifiedStreamPosition;
            cloneStream.m_length = m_length;
            cloneStream.m_isOpen = m_isOpen;
            cloneStream.m_isReadonly = isNewStreamReadonly;
            cloneStream.m_capacity = m_capacity;
            if (!isNewStreamReadonly)
            {
                cloneStream.m_bufferForIntergerWrite = m_bufferAllocator.Allocate(MinBlockCopySize);
            }

            return cloneStream;
        }

        /// <summary>
        /// Ensures that the capacity of this stream is at least the specified value. If size is greater than the stream's
        /// current capacity then the buffer for the stream is reallocated.
        /// </summary>
        internal override void EnsureCapacity(long capacity)
        {
            if (capacity > m_capacity)
            {
                CheckWritable();

                // Grows by at least half the current capacity, so repeated small writes add few
                // blobs. Example: capacity 1024 and a request of 1100 give 1536, a new 512-byte
                // blob; a request of 4000 gives 4000, a new 2976-byte blob.
                long newCapacity = m_capacity * 3L / 2L;
                if (newCapacity < capacity)
                {
                    newCapacity = capacity;
                }

                long newBufferSize = newCapacity - m_capacity;
                var buffer = m_bufferAllocator.Allocate((int)newBufferSize);
                // Existing blobs are never moved or resized; growth only appends a blob covering
                // the extra capacity.
                m_blobList.Add(new BondBlob(buffer));

                //Reset the position if the position is greater than the last capacity.
                //We need to set the position values to where it was.
                long oldCapacity = m_capacity;
                m_capacity = newCapacity;
                // A position at or past the old capacity was pinned to the end of the last blob.
                // Now that a blob follows it, the indices are recomputed from the stream position.
                if (m_unifiedStreamPosition >= oldCapacity)
                {
                    UpdateInternalPosition(0, m_unifiedStreamPosition, true);
                }
            }
        }

        internal override int ReadDirect(byte[] buffer, int offset, int count)
        {
            // Reading past the end, or a zero count, returns 0 without moving.
            if (m_unifiedStreamPosition >= m_length || count == 0)
            {
                return 0; //EOF
            }

            long newUnifiedStreamPosition = m_unifiedStreamPosition + count;
            // Clamps to the remaining data. Example: length 100, position 95 and count 10 copy and
            // return 5 bytes.
            if (newUnifiedStreamPosition > m_length)
            {
                newUnifiedStreamPosition = m_length;
                count = (int)(m_length - m_unifiedStreamPosition);
            }

            var numberOfBytesCopied = count;
            while (count > 0)
            {
                var numberOfBytesForCopy = GetNumberOfBytesLeftInCurrentBlob(count);
                if (numberOfBytesForCopy < MinBlockCopySize)
                {
                    var currentData = m_blobList[m_indexOfBlob].Data;
                    for (var i = 0; i < numberOfBytesForCopy; i++)
                    {
                        buffer[offset + i] = currentData.Array[m_indexInBlobArray + i];
                    }
                }
                else
                {
                    var currentData = m_blobList[m_indexOfBlob].Data;
                    Buffer.BlockCopy(currentData.Array, m_indexInBlobArray, buffer, offset, numberOfBytesForCopy);
                }

                count -= numberOfBytesForCopy;
                m_indexInBlobArray += numberOfBytesForCopy;
                offset += numberOfBytesForCopy;
                if (count > 0)
                {
                    // Continues at the start of the next blob; the clamp above guarantees one
                    // exists.
                    m_indexInBlobArray = m_blobList[++m_indexOfBlob].Data.Offset;
                }
            }

            //We're reading till the end of the stream, so the current blob is updated beforehand to point to the data in next blob.
            //This saves us from updating the blob later when the position actually moves to the next blob.
            RefreshDataForCurrentBlob(m_indexOfBlob);
            m_unifiedStreamPosition = newUnifiedStreamPosition;
            // A read that ends exactly at a blob's end moves to the next blob, if any, so the
            // in-blob index stays inside a real blob.
            if (m_indexInBlobArray == m_currentBlobLength && m_indexOfBlob < m_blobList.Count - 1)
            {
                UpdateCurrentBlobIndex(++m_indexOfBlob, 0);
            }

            return numberOfBytesCopied;
        }

        internal override int ReadByteDirect()
        {
            if (m_unifiedStreamPosition >= m_length)
            {
                return -1; //EOF
            }

            return InternalReadByteDirect();
        }

        internal override ArraySegment<byte> ReadBytesDirect(int count)
        {
            // Zero bytes give a default segment, even past the end of the stream.
            if (count == 0)
            {
                return new ArraySegment<byte>();
            }

            if (m_unifiedStreamPosition + count > m_length)
            {
                ProtocolHelper.ThrowReadPastEof();
            }

            ArraySegment<byte> data;

            //If count of bytes requested is contained in the current blob and the stream is marked as readonly, we wrap the current blob.
            //This saves one copy.
            if (count <= m_currentBlobLength - m_indexInBlobArray && m_isReadonly)
            {
                // The returned segment shares storage with the stream; no copy is made.
                data = new ArraySegment<byte>(m_currentBlobData.Array, m_indexInBlobArray, count);
                Seek(count, SeekOrigin.Current);
                return data;
            }

            // Otherwise the bytes are gathered into a buffer from the allocator, possibly spanning
            // several blobs.
            var allocatedBuffer = m_bufferAllocator.Allocate(count);
            ReadDirect(allocatedBuffer.Array, allocatedBuffer.Offset, count);
            return allocatedBuffer;
        }

        internal override Int16 ReadInt16()
        {
            int result = 0;
            // One length check covers all the bytes, so the byte reads below skip their own
            // checks.
            if (m_unifiedStreamPosition + sizeof(Int16) > m_length)
            {
                ProtocolHelper.ThrowReadPastEof();
            }
            result = InternalReadByteDirect();
            // Little-endian: bytes 0x34 then 0x12 give 0x1234.
            result |= InternalReadByteDirect() << 8;

            return (Int16)result;
        }

        internal override Int32 ReadInt32()
        {
            int result = 0;
            if (m_unifiedStreamPosition + sizeof(Int32) > m_length)
            {
                ProtocolHelper.ThrowReadPastEof();
            }
            result = ReadByteDirect();
            result |= InternalReadByteDirect() << 8;
            result |= InternalReadByteDirect() << 16;
            result |= InternalReadByteDirect() << 24;

            return result;
        }

        internal override Int64 ReadInt64()
        {
            Int64 result = 0;
            if (m_unifiedStreamPosition + sizeof(Int64) > m_length)
            {
                ProtocolHelper.ThrowReadPastEof();
            }
            result = ReadByteDirect();
            // Each byte is widened to Int64 before shifting. An int shift count is taken modulo
            // 32, so shifting an int by 32 or more would not reach the high bytes.
            result |= ((Int64)(InternalReadByteDirect())) << 8;
            result |= ((Int64)(InternalReadByteDirect())) << 16;
            result |= ((Int64)(InternalReadByteDirect())) << 24;
            result |= ((Int64)(InternalReadByteDirect())) << 32;
            result |= ((Int64)(InternalReadByteDirect())) << 40;
            result |= ((Int64)(InternalReadByteDirect())) << 48;
            result |= ((Int64)(InternalReadByteDirect())) << 56;
            return result;
        }

        internal override UInt16 ReadVarUInt16()
        {
            return IntegerHelper.ReadVarInt16(this);
        }

        internal override UInt32 ReadVarUInt32()
        {
            return IntegerHelper.ReadVarInt32(this);
        }

        internal override UInt64 ReadVarUInt64()
        {
            return IntegerHelper.ReadVarInt64(this);
        }

        internal override string ReadString(int count)
        {
            return ReadStringInternal(count, Encoding.UTF8);
        }

        internal override string ReadWString(int count)
        {
            return ReadStringInternal(count, Encoding.Unicode);
        }

        private string ReadStringInternal(int count, Encoding encoding)
        {
            if (m_unifiedStreamPosition + count > m_length)
            {
                ProtocolHelper.ThrowReadPastEof();
            }

            string result;
            // When all the bytes lie in the current blob, they are decoded in place. Otherwise
            // they are first gathered into a temporary buffer.
            if (count <= m_currentBlobLength - m_indexInBlobArray)
            {
                result = encoding.GetString(m_currentBlobData.Array, m_indexInBlobArray, count);
                Seek(count, SeekOrigin.Current);
                return result;
            }

            var allocatedBuffer = m_bufferAllocator.Allocate(count);
            ReadDirect(allocatedBuffer.Array, allocatedBuffer.Offset, allocatedBuffer.Count);
            result = encoding.GetString(allocatedBuffer.Array, allocatedBuffer.Offset, allocatedBuffer.Count);
            return result;
        }

        internal override void WriteDirect(byte value)
        {
            // Grows when this byte would fill the last slot, not only when it would overflow, so
            // another blob already follows the one the write fills.
            if (m_capacity <= m_unifiedStreamPosition + sizeof(byte))
            {
                EnsureCapacity(m_unifiedStreamPosition + sizeof(byte));
            }

            InternalWriteDirect(value);
        }

        internal override void WriteDirect(byte[] buffer, int offset, int count)
        {
            long newUnifiedStreamPosition = m_unifiedStreamPosition + count;
            // Same rule as the single-byte write: a write ending exactly at capacity also grows
            // the chain.
            if (newUnifiedStreamPosition >= m_capacity)
            {
                EnsureCapacity(newUnifiedStreamPosition);
            }

            WriteBytesToBlobList(buffer, offset, count);
        }

        private void WriteBytesToBlobList(byte[] buffer, int offset, int count)
        {
            long newUnifiedStreamPosition = m_unifiedStreamPosition + count;
            while (count > 0)
            {
                var numberOfBytesForCopy = GetNumberOfBytesLeftInCurrentBlob(count);
                if (numberOfBytesForCopy < MinBlockCopySize)
                {
                    for (var i = 0; i < numberOfBytesForCopy; i++)
                    {
                        m_currentBlobData.Array[m_indexInBlobArray + i] = buffer[offset + i];
                    }
                }
                else
                {
                    Buffer.BlockCopy(buffer, offset, m_currentBlobData.Array, m_indexInBlobArray, numberOfBytesForCopy);
                }

                count -= numberOfBytesForCopy;
                m_indexInBlobArray += numberOfBytesForCopy;
                offset += numberOfBytesForCopy;
                if (count > 0)
                {
                    // Continues at the start of the next blob; the caller has already ensured
                    // capacity.
                    UpdateCurrentBlobIndex(++m_indexOfBlob, 0);
                }
            }

            // Ending exactly at a blob's end moves to the next blob, if any, so the next write
            // starts inside a real blob.
            if (m_indexInBlobArray == m_currentBlobLength && m_indexOfBlob + 1 < m_blobList.Count)
            {
                UpdateCurrentBlobIndex(++m_indexOfBlob, 0);
            }

            m_currentBlobLength = m_currentBlobData.Count + m_currentBlobData.Offset;

            m_unifiedStreamPosition = newUnifiedStreamPosition;
            // Writes inside existing data leave the length alone; it only grows.
            if (m_unifiedStreamPosition > m_length)
            {
                m_length = m_unifiedStreamPosition;
            }
        }

        private void InternalWriteDirect(byte value)
        {
            m_currentBlobData.Array[m_indexInBlobArray++] = value;
            m_unifiedStreamPosition++;
            if (m_indexInBlobArray >= m_currentBlobLength)
            {
                if (++m_indexOfBlob < m_blobList.Count)
                {
                    UpdateCurrentBlobIndex(m_indexOfBlob, 0);
                }
            }

            if (m_unifiedStreamPosition > m_length)
            {
                m_length = m_unifiedStreamPosition;
            }
        }

        internal override void WriteInt16(Int16 value)
        {
            EnsureCapacity(m_unifiedStreamPosition + sizeof(Int16));

            // Little-endian, low byte first. Capacity is ensured once up front, so the per-byte
            // writes do no checks.
            InternalWriteDirect((byte)value);
            InternalWriteDirect((byte)(value >> 8));
        }

        internal override void WriteInt32(Int32 value)
        {
            EnsureCapacity(m_unifiedStreamPosition + sizeof(Int32));

            // Example: 0x11223344 is written as 44 33 22 11. Shifting a negative value fills with
            // sign bits, which does not matter because only the low byte of each step is kept.
            InternalWriteDirect((byte)value);
            value >>= 8;
            InternalWriteDirect((byte)value);
            value >>= 8;
            InternalWriteDirect((byte)value);
            value >>= 8;
            InternalWriteDirect((byte)value);
        }

        internal override void WriteInt64(Int64 value)
        {
            EnsureCapacity(m_unifiedStreamPosition + sizeof(Int64));

            InternalWriteDirect((byte)value);
            value >>= 8;
            InternalWriteDirect((byte)value);
            value >>= 8;
            InternalWriteDirect((byte)value);
            value >>= 8;
            InternalWriteDirect((byte)value);
            value >>= 8;
            InternalWriteDirect((byte)value);
            value >>= 8;
            InternalWriteDirect((byte)value);
            value >>= 8;
            InternalWriteDirect((byte)value);
            value >>= 8;
            InternalWriteDirect((byte)value);
        }

        internal override void WriteVarUInt16(UInt16 value)
        {
            // Reserves 3 bytes, the most a 16-bit value takes at 7 bits per byte.
            EnsureCapacity(m_unifiedStreamPosition + 3);
            var numberOfBytes = GetNumberOfBytesLeftInCurrentBlob(3);
            //If the entire integer can be written to current blob we avoid using temporary buffer for copying and writting the integer bytes.
            if (numberOfBytes >= 3)
            {
                // Fast path: the whole encoding fits in the current blob, so it is written in
                // place and Seek advances the indices.
                int endIndex = IntegerHelper.EncodeVarUInt16(m_currentBlobData.Array, value, m_indexInBlobArray);
                var numberOfBytesWritten = endIndex - m_indexInBlobArray;
                Seek(numberOfBytesWritten, SeekOrigin.Current);
                if (m_unifiedStreamPosition > m_length)
                {
                    m_length = m_unifiedStreamPosition;
                }
            }
            else
            {
                // Slow path: the encoding may straddle blobs, so it goes through the scratch
                // buffer and the general copy.
                int endIndex = IntegerHelper.EncodeVarUInt16(m_bufferForIntergerWrite.Array, value, m_bufferForIntergerWrite.Offset);
                var numberOfBytesWritten = endIndex - m_bufferForIntergerWrite.Offset;
                WriteBytesToBlobList(m_bufferForIntergerWrite.Array, m_bufferForIntergerWrite.Offset, numberOfBytesWritten);
            }
        }

        internal override void WriteVarUInt32(UInt32 value)
        {
            // 5 bytes is the most a 32-bit value takes at 7 bits per byte.
            EnsureCapacity(m_unifiedStreamPosition + 5);
            var numberOfBytes = GetNumberOfBytesLeftInCurrentBlob(5);
            //If the entire integer can be written to current blob we avoid using temporary buffer for copying and writting the integer bytes.
            if (numberOfBytes >= 5)
            {
                int endIndex = IntegerHelper.EncodeVarUInt32(m_currentBlobData.Array, value, m_indexInBlobArray);
                var numberOfBytesWritten = endIndex - m_indexInBlobArray;
                Seek(numberOfBytesWritten, SeekOrigin.Current);
                if (m_unifiedStreamPosition > m_length)
                {
                    m_length = m_unifiedStreamPosition;
                }
            }
            else
            {
                int endIndex = IntegerHelper.EncodeVarUInt32(m_bufferForIntergerWrite.Array, value, m_bufferForIntergerWrite.Offset);
                var numberOfBytesWritten = endIndex - m_bufferForIntergerWrite.Offset;
                WriteBytesToBlobList(m_bufferForIntergerWrite.Array, m_bufferForIntergerWrite.Offset, numberOfBytesWritten);
            }
        }

        internal override void WriteVarUInt64(UInt64 value)
        {
            // 10 bytes is the most a 64-bit value takes at 7 bits per byte, and also the scratch
            // buffer size.
            EnsureCapacity(m_unifiedStreamPosition + 10);
            var numberOfBytes = GetNumberOfBytesLeftInCurrentBlob(10);
            //If the entire integer can be written to current blob we avoid using temporary buffer for copying and writting the integer bytes.
            if (numberOfBytes >= 10)
            {
                int endIndex = IntegerHelper.EncodeVarUInt64(m_currentBlobData.Array, value, m_indexInBlobArray);
                var numberOfBytesWritten = endIndex - m_indexInBlobArray;
                Seek(numberOfBytesWritten, SeekOrigin.Current);
                if (m_unifiedStreamPosition > m_length)
                {
                    m_length = m_unifiedStreamPosition;
                }
            }
            else
            {
                var endIndex = IntegerHelper.EncodeVarUInt64(m_bufferForIntergerWrite.Array, value, m_bufferForIntergerWrite.Offset);
                var numberOfBytesWritten = endIndex - m_bufferForIntergerWrite.Offset;
                WriteBytesToBlobList(m_bufferForIntergerWrite.Array, m_bufferForIntergerWrite.Offset, numberOfBytesWritten);
            }
        }

        internal override void WriteString(string value, int numberOfBytesToWrite)
        {
            WriteStringInternal(value, numberOfBytesToWrite, Encoding.UTF8);
        }

        internal override void WriteWString(string value, int numberOfBytesToWrite)
        {
            WriteStringInternal(value, numberOfBytesToWrite, Encoding.Unicode);
        }

        private void WriteStringInternal(string value, int numberOfBytesToWrite, Encoding encoding)
        {
            // numberOfBytesToWrite must be the encoded size of value in this encoding. Zero writes
            // nothing, whatever value holds.
            if (numberOfBytesToWrite == 0)
            {
                return;
            }

            long newUnifiedStreamPosition = m_unifiedStreamPosition + numberOfBytesToWrite;
            if (newUnifiedStreamPosition >= m_capacity)
            {
                EnsureCapacity(newUnifiedStreamPosition);
            }

            // Fast path: when the whole encoding fits in the current blob, it is encoded straight
            // into it without an intermediate array.
            if (GetNumberOfBytesLeftInCurrentBlob(numberOfBytesToWrite) == numberOfBytesToWrite)
            {
                encoding.GetBytes(value, 0, value.Length, m_currentBlobData.Array, m_indexInBlobArray);
                m_indexInBlobArray += numberOfBytesToWrite;
                if (m_indexInBlobArray == m_currentBlobLength && m_indexOfBlob < m_blobList.Count - 1)
                {
                    UpdateCurrentBlobIndex(++m_indexOfBlob, 0);
                }

                m_unifiedStreamPosition = newUnifiedStreamPosition;
            }
            else
            {
                // Otherwise the string is encoded into a new array and copied across blobs.
                var stringBytes = encoding.GetBytes(value);
                WriteBytesToBlobList(stringBytes, 0, numberOfBytesToWrite);
            }

            if (m_unifiedStreamPosition > m_length)
            {
                m_length = m_unifiedStreamPosition;
            }
        }

        /// <summary>
        /// Directly read next byte and move to next position.
        /// This method is ONLY invoked after capacity and position are checked.
        /// i.a. this method should ONLY be called after current position + required length of data is checked to be valid.
        /// </summary>
        private int InternalReadByteDirect()
        {
            // Precondition: the caller has already checked that the bytes to be read lie before
            // the stream length, so no bounds check is made here.
            var byteRead = m_currentBlobData.Array[m_indexInBlobArray++];
            m_unifiedStreamPosition++;
            if (m_indexInBlobArray >= m_currentBlobLength)
            {
                //move to the next blob unless there is no more blob.
                if (++m_indexOfBlob < m_blobList.Count)
                {
                    UpdateCurrentBlobIndex(m_indexOfBlob, 0);
                }
            }

            return byteRead;
        }

        /// <summary>
        /// Checks the stream for read accessibility
        /// </summary>
        /// <exception cref="ObjectDisposedException">Throws if stream is closed</exception>
        private void CheckReadable()
        {
            CheckOpen();
        }

        /// <summary>
        /// Checks the stream for write access and validity.
        /// </summary>
        /// <exception cref="InvalidOperationException">Throws if stream is readonly</exception>
        /// /// <exception cref="ObjectDisposedException">Throws if the stream is closed</exception>
        private void CheckWritable()
        {
            CheckOpen();
            if (m_isReadonly) throw new InvalidOperationException("Stream is readonly.");
        }

        /// <summary>
        /// Checks the stream to see if it is open
        /// </summary>
        /// <exception cref="ObjectDisposedException">Throws if stream is closed</exception>
        private void CheckOpen()
        {
            if (!m_isOpen) throw new ObjectDisposedException("Stream is closed.");
        }

        private void UpdateInternalPosition(long startPosition, long offset, bool resetInternalPosition)
        {
            // Checked before any field changes, so a rejected seek leaves the position as it was.
            if (startPosition + offset < 0) throw new ArgumentException("Cannot seek to before the beginning of the stream.");

            // A read-only stream built only from empty blobs has no blob to point at.
            if (m_blobList.Count == 0)
            {
                return;
            }

            if (startPosition + offset >= m_capacity)
            {
                m_indexOfBlob = m_blobList.Count - 1;
                m_indexInBlobArray = m_blobList[m_indexOfBlob].Data.Count + m_blobList[m_indexOfBlob].Data.Offset;
                return;
            }

            if (resetInternalPosition)
            {
                UpdateCurrentBlobIndex(0, 0);
            }

            if (offset == 0)
            {
                return;
            }

            // Rebases the offset to the start of the current blob, so both walks below count whole
            // blobs. Example: in-blob offset 20 and a relative offset of -30 give -10, one step
            // back into the previous blob.
            offset += (m_indexInBlobArray - m_blobList[m_indexOfBlob].Data.Offset);
            m_indexInBlobArray = m_blobList[m_indexOfBlob].Data.Offset;
            if (offset > 0)
            {
                var blockLength = m_blobList[m_indexOfBlob].Data.Count;
                // Uses >= so a target exactly on a blob boundary lands at offset 0 of the next
                // blob. With blobs of 1024 and 512, target 1024 gives blob 1, offset 0.
                while (offset >= blockLength)
                {
                    offset -= blockLength;
                    m_indexOfBlob++;
                    blockLength = m_blobList[m_indexOfBlob].Data.Count;
                }
            }
            else
            {
                while (offset < 0)
                {
                    m_indexOfBlob--;
                    offset += m_blobList[m_indexOfBlob].Data.Count;
                }
            }

            UpdateCurrentBlobIndex(m_indexOfBlob, (int)offset);
        }

        private void UpdateCurrentBlobIndex(int indexOfBlob, int offset)
        {
            // Blob data, blob index and end index change together here, so they stay in step.
            RefreshDataForCurrentBlob(indexOfBlob);
            m_indexInBlobArray = m_currentBlobData.Offset + offset;
        }

        private void RefreshDataForCurrentBlob(int indexOfBlob)
        {
            m_indexOfBlob = indexOfBlob;
            m_currentBlobData = m_blobList[indexOfBlob].Data;
            m_currentBlobLength = m_currentBlobData.Count + m_currentBlobData.Offset;
        }

        private int GetNumberOfBytesLeftInCurrentBlob(int bytesToCopy)
        {
            var data = m_blobList[m_indexOfBlob].Data;
            // Example: a blob at offset 0 holding 1024 bytes, index 1020 and a request of 10 give
            // 4.
            return Math.Min(data.Offset + data.Count - m_indexInBlobArray, bytesToCopy);
        }
    }

    /// <summary>
    /// An allocator that allocates buffers as regular byte arrays. This basically calls into operator new. It
    /// is the default allocator when none is supplied.
    /// </summary>
    public sealed class DefaultBufferAllocator : IBufferAllocator
    {
        /// <summary>
        /// Singleton for the default buffer allocator to avoid unnecessary object allocation.
        /// </summary>
        public static readonly IBufferAllocator Instance = new DefaultBufferAllocator();

        /// <summary>
        /// Allocate a buffer
        /// </summary>
        /// <param name="size">size of requested buffer</param>
        /// <returns>The newly allocated byte array.</returns>
        public ArraySegment<byte> Allocate(int size)
        {
            // The segment has Offset 0 and Count equal to size.
            return new ArraySegment<byte>(new byte[size]);
        }

        /// <summary>
        /// Plain arrays are reclaimed by the garbage collector, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Private, so the shared Instance is the only one.
        /// </summary>
        private DefaultBufferAllocator()
        {
        }
    }
}
