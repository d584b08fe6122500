/*
 * Wraps a byte range as a Bond blob that can be copied, concatenated, compared by content and
 * hashed. The constructors wrap the caller's array in an ArraySegment without copying, so later
 * writes to that array show through Data; Clone and the two Merge methods copy into new arrays
 * instead. Equality and hashing read only the bytes inside the segment window, using Offset as the
 * base index, so blobs over different arrays or offsets with equal bytes compare equal and hash
 * alike. BlobExtension adds null-tolerant helpers around these members.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Microsoft.Bond
{
    /// <summary>
    /// BondBlob is used to represent the structure bond type "blob." A blob is effectively

    /// a binary structure not to be interpreted by the reader, which can be large.
    /// </summary>
    [SuppressMessage(
        "StyleCop.CSharp.DocumentationRules",
        "SA1600:ElementsMustBeDocumented",
        Justification = "We are matching the c++ counterparts; documented there.")]
    [SuppressMessage(
        "StyleCop.CSharp.MaintainabilityRules",
        "SA1404:CodeAnalysisSuppressionMustHaveJustification",
        Justification = "Won't modify in place, so justification implicit.")]
    public class BondBlob
    {
        internal const BondDataType SerializationElementType = BondDataType.BT_INT8;

        public ArraySegment<byte> Data { get; private set; }

        /// <summary>
        /// Length of the window, not of the backing array: a segment at offset 4 of length 3 over a
        /// 10-byte array gives 3.
        /// </summary>
        public uint Count { get { return (uint)Data.Count; } }

        public BondBlob()
        {
            // An empty but non-null array, so Data.Array can be indexed and copied from without a
            // null check; Count is 0.
            Data = new ArraySegment<byte>(new byte[0]);
        }

        public BondBlob(ArraySegment<byte> buffer)
        {
            // Keeps the caller's segment as it is; no bytes are copied.
            Data = buffer;
        }

        public BondBlob(byte[] buffer)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            // Covers the whole array, which is shared rather than copied.
            Data = new ArraySegment<byte>(buffer, 0, buffer.Length);
        }

        public BondBlob(byte[] buffer, int offset, int length)
        {
            // ArraySegment throws here if buffer is null or if offset and length fall outside it.
            Data = new ArraySegment<byte>(buffer, offset, length);
        }

        /// <summary>
        /// Performs a memberwise (shallow) comparison between this entity
        /// and another entity of the same type.
        /// </summary>
        /// <param name="that">The other entity to compare.</param>
        /// <returns>True if the entities are equal; otherwise false.</returns>
        public bool MemberwiseCompare(BondBlob that)
        {
            if (that == null)
            {
                return false;
            }

            // The same array, offset and count mean the same bytes, so the byte loop is skipped.
            if (Data == that.Data)
            {
                return true;
            }

            if (Count != that.Count)
            {
                return false;
            }

            // Indexes each backing array from its own Offset, so windows at different positions
            // can still match.
            for (uint i = 0; i < Count; i++)
            {
                if (this.Data.Array[this.Data.Offset + i] != that.Data.Array[that.Data.Offset + i])
                {
                    return false;
                }
            }

            return true;
        }

        public BondBlob Clone()
        {
            BondBlob that = new BondBlob();
            this.CopyTo(that);
            return that;
        }

        private void CopyTo(BondBlob dst)
        {
            // The copy lands at offset 0 in an array sized exactly to Count, so the clone no
            // longer shares storage with this blob.
            dst.Data = new ArraySegment<byte>(new byte[this.Count]);
            Array.Copy(this.Data.Array, this.Data.Offset, dst.Data.Array, 0, dst.Data.Count);
        }

        public BondBlob Merge(BondBlob that)
        {
            // The result is this blob's bytes followed by that blob's: [1,2] merged with [3] gives
            // [1,2,3].
            byte[] buffer = new byte[this.Data.Count + that.Data.Count];
            Array.Copy(this.Data.Array, this.Data.Offset, buffer, 0, this.Data.Count);
            Array.Copy(that.Data.Array, that.Data.Offset, buffer, this.Data.Count, that.Data.Count);
            return new BondBlob(buffer);
        }

        public static BondBlob Merge(IList<BondBlob> blobs)
        {
            // The first pass sums the lengths so the buffer is allocated once, and the second pass
            // copies each blob at the running position; an empty list yields an empty blob.
            uint totalCount = 0;
            foreach (BondBlob v in blobs)
            {
                totalCount += v.Count;
            }

            byte[] buffer = new byte[totalCount];
            int pos = 0;
            foreach (BondBlob v in blobs)
            {
                Array.Copy(v.Data.Array, v.Data.Offset, buffer, pos, v.Data.Count);
                pos += v.Data.Count;
            }

            return new BondBlob(buffer);
        }

        public override bool Equals(object obj)
        {
            BondBlob that = obj as BondBlob;
            if (that == null)
            {
                return false;
            }

            return MemberwiseCompare(that);
        }

        public override int GetHashCode()
        {
            // For bytes [1,2]: h starts at 0, becomes 0*33^1 = 1, then 1*33^2 = 35.
            int h = 0;
            for (int i = 0; i < this.Count; i++)
            {
                byte b = this.Data.Array[this.Data.Offset + i];
                h = ((h << 5) + h) ^ b; // h * 33 ^ b
            }

            return h;
        }
    }

    public static class BlobExtension
    {
        public static uint GetCount(this BondBlob blob)
        {
            // A null blob counts as empty.
            return blob != null ? blob.Count : 0;
        }

        public static ArraySegment<byte> GetData(this BondBlob blob)
        {
            return blob.Data;
        }

        public static BondBlob FromData(this BondBlob blob, BondBlob that)
        {
            // Ignores the receiver and returns that as it is, without copying.
            return that;
        }

        public static BondBlob CloneData(this BondBlob blob)
        {
            return blob != null ? blob.Clone() : null;
        }

        public static bool CompareData(this BondBlob lhs, BondBlob rhs)
        {
            // Equal when both refer to the same object, including both null; a null lhs with a
            // non-null rhs is unequal.
            return lhs == rhs || (lhs != null && lhs.MemberwiseCompare(rhs));
        }
    }
}
