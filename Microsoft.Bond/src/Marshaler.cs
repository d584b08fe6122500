using System;
using System.IO;
using Microsoft.Bond.Internal;

namespace Microsoft.Bond
{
    /// <summary>
    /// Static helpers that put a protocol header in front of a payload, so a reader can choose the
    /// right protocol before it reads the struct.
    /// </summary>
    public static class Marshaler
    {
        /// <summary>Writes a serializable object in marshaled format.</summary>
        /// <param name="obj">The object to write. Must not be null.</param>
        /// <param name="writer">A protocol writer. Must not be null.</param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="writer"/> or <paramref name="obj"/> is null.
        /// </exception>
        /// <exception cref="System.IO.IOException">
        /// Error accessing backing stream.
        /// </exception>
        public static void Marshal(IBondSerializable obj, IProtocolWriter writer)
        {
            if (writer == null) { throw new ArgumentNullException("writer"); }
            if (obj == null) { throw new ArgumentNullException("obj"); }

            // The header has to come before the struct. Unmarshal and GetReader read it first to
            // choose the protocol reader.
            writer.WriteVersion();
            obj.Write(writer);
        }

        /// <summary>Reads a serializable object from marshaled format.</summary>
        /// <param name="input">
        /// Data input stream. Must not be null.
        /// </param>
        /// <param name="obj">The serializable object. Must not be null.</param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="input"/> or <paramref name="obj"/> is null.
        /// </exception>
        /// <exception cref="System.IO.IOException">
        /// Error accessing backing stream.
        /// </exception>
        /// <exception cref="System.IO.EndOfStreamException">
        /// Premature end of payload.
        /// </exception>
        /// <exception cref="Microsoft.Bond.BondException">
        /// The data is malformed.
        /// </exception>
        public static void Unmarshal(Stream input, IBondSerializable obj)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            IProtocolReader reader = GetReader(input);
            obj.Read(reader);
        }

        public static void Unmarshal(
            Stream input,
            SchemaDef schema,
            IBondSerializable obj)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            IProtocolReader reader = GetReader(input);
            obj.Read(reader, schema);
        }

        public static IProtocolReader GetReader(Stream input)
        {
            var binaryReader = new BondBinaryReader(input);
            // Reads two UInt16 values, protocol first and then version, which uses up 4 bytes. The
            // protocol reader is then built on the same stream, just past the header.
            var protocol = (ProtocolType)binaryReader.ReadUInt16();
            var version = binaryReader.ReadUInt16();
            return ProtocolHelper.CreateReader(protocol, input, version);
        }

        internal static void Marshal(IProtocolWriter writer, WriteBonded writeBonded)
        {
            using (var memoryStream = new MemStream(4))
            {
                // The nested payload is always compact binary version 2, whatever the outer writer
                // is.
                const ushort Version = 2;
                CompactBinaryProtocolWriter compactWriter;

                using (compactWriter = new CompactBinaryProtocolWriter(memoryStream, Version))
                {
                    compactWriter.WriteVersion();
                    writeBonded(compactWriter);
                    // The bytes are read and the blob is written inside both using blocks, before
                    // the stream and the writer are disposed.
                    memoryStream.SetReadOnly();
                    memoryStream.Position = 0;

                    ArraySegment<byte> buffer
                        = memoryStream.ReadBytesDirect((int)memoryStream.Length);

                    // The UInt32 length prefix is what GetReader(IProtocolReader) reads back to
                    // know how many blob bytes follow.
                    writer.WriteUInt32((uint)buffer.Count);
                    writer.WriteBlob(buffer);
                }
            }
        }

        internal static IProtocolReader GetReader(IProtocolReader reader)
        {
            ArraySegment<byte> data;
            return GetReader(reader, out data);
        }

        /// <summary>
        /// data returns the whole blob, header included, not only the struct bytes.
        /// </summary>
        internal static IProtocolReader GetReader(
            IProtocolReader reader,
            out ArraySegment<byte> data)
        {
            var size = reader.ReadUInt32();
            data = reader.ReadBlob(size);
            var input = new MemStream(data);
            // Reading as Int16 and casting to ushort keeps the bit pattern, so a stored 65535
            // comes back as 65535 and not as -1.
            var protocol = (ProtocolType)(ushort)input.ReadInt16();
            var version = (ushort)input.ReadInt16();
            input.SetReadOnly();
            return ProtocolHelper.CreateReader(protocol, input, version);
        }
    }
}
