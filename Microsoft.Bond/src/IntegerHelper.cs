/*
 * Converts signed integers to zigzag form, so that small magnitudes of either sign become small
 * unsigned values. It also writes, reads and sizes the 7-bit varint form of unsigned integers. The
 * encoders write into a caller's byte array and return the next index, the readers pull bytes from
 * a Stream, and GetVarUIntSize predicts how many bytes EncodeVarUInt64 writes.
 */
namespace Microsoft.Bond
{
    using System;
    using System.IO;

    /// <summary>
    /// Zigzag and variable-length (7 bits a byte, lowest group first) integer encodings.
    /// </summary>
    internal static class IntegerHelper
    {
        public static UInt16 EncodeZigzag16(Int16 value)
        {
            // The arithmetic right shift gives 0 for non-negative values and -1 for negative ones,
            // so -1 becomes 1, 1 becomes 2 and -2 becomes 3.
            return (UInt16)((value << 1) ^ (value >> 15));
        }

        public static UInt32 EncodeZigzag32(Int32 value)
        {
            return (UInt32)((value << 1) ^ (value >> 31));
        }

        public static UInt64 EncodeZigzag64(Int64 value)
        {
            return (UInt64)((value << 1) ^ (value >> 63));
        }

        public static Int16 DecodeZigzag16(UInt16 value)
        {
            // The low bit picks the sign, so 3 gives 1 ^ -1 = -2.
            return (Int16)((value >> 1) ^ (-(value & 1)));
        }

        public static Int32 DecodeZigzag32(UInt32 value)
        {
            return (Int32)((value >> 1) ^ (UInt32)(-(Int32)(value & 1)));
        }

        public static Int64 DecodeZigzag64(UInt64 value)
        {
            return (Int64)((value >> 1) ^ (UInt64)(-(Int64)(value & 1)));
        }

        /// <summary>
        /// Encodes value into data at index and returns the index after the last byte written.
        /// </summary>
        public static int EncodeVarUInt16(byte[] data, UInt16 value, int index)
        {
            return EncodeVarUInt64(data, value, index);
        }

        public static int EncodeVarUInt32(byte[] data, UInt32 value, int index)
        {
            return EncodeVarUInt64(data, value, index);
        }

        public static int EncodeVarUInt64(byte[] data, UInt64 value, int index)
        {
            // Each byte carries seven bits, with the high bit marking that more bytes follow, so
            // 300 writes 0xAC then 0x02. The array must have room for up to ten bytes for a 64-bit
            // value.
            while (value >= 0x80)
            {
                data[index++] = (byte)(value | 0x80);
                value >>= 7;
            }

            data[index++] = (byte)value;
            return index;
        }

        public static UInt16 ReadVarInt16(Stream stream)
        {
            // The cast drops any bits above sixteen.
            return (UInt16)ReadVarInt64(stream);
        }

        public static UInt32 ReadVarInt32(Stream stream)
        {
            return (UInt32)ReadVarInt64(stream);
        }

        /// <summary>
        /// Reads byte by byte; the end of the stream before the last byte throws EndOfStreamException.
        /// </summary>
        public static UInt64 ReadVarInt64(Stream stream)
        {
            UInt64 value = 0;
            int shift = 0;
            int b;

            do
            {
                b = stream.ReadByte();
                if (b < 0)
                {
                    ProtocolHelper.ThrowReadPastEof();
                }

                value |= (UInt64)(b & 0x7F) << shift;
                // The shift limit stops the loop after ten bytes even when the continuation bit is
                // still set.
                shift += 7;
            }
            while ((b & 0x80) != 0 && shift < 70);

            return value;
        }

        /// <summary>
        /// Bytes that EncodeVarUInt64 writes for value.
        /// </summary>
        public static int GetVarUIntSize(UInt64 value)
        {
            int size = 1;
            while (value >= 0x80)
            {
                value >>= 7;
                ++size;
            }

            return size;
        }
    }
}
