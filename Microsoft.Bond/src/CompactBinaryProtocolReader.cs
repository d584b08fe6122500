/*
 * Reads Bond's compact binary encoding from a stream or a byte array, decoding each value through
 * a BondReaderAdapter. A field header packs the type and a small id into one control byte.
 * Unsigned integers are varints, and signed integers are zigzag-encoded varints. The version given
 * at construction decides two layout details: in version 2 a root struct starts with a varint
 * length, and small list or set sizes fit inside the control byte. Skip seeks or walks past a
 * value of any type, recursing through containers and structs, so fields the caller does not want
 * can be passed over.
 */
namespace Microsoft.Bond
{
    using System;
    using System.IO;

    public class CompactBinaryProtocolReader : IProtocolReader
    {
        /// <summary>
        /// CompactBinaryProtocolWriter.WriteVersion writes this value first, and CheckVersion
        /// compares against it.
        /// </summary>
        public const UInt16 magic = 0x4243;
        public const UInt16 v1 = 1;
        public const UInt16 v2 = 2;
        internal const UInt16 defaultVersion = v1;
        public const UInt16 version = v2;

        readonly BondReaderAdapter m_reader;

        /// <summary>
        /// Accepts any version up to v2, so 0, 1 and 2 pass while 3 is rejected.
        /// </summary>
        public static bool CheckVersion(UInt16 magic, UInt16 version)
        {
            return magic == CompactBinaryProtocolReader.magic && version <= v2;
        }

        /// <summary>
        /// Tagged and Marshaling are always reported. Deferred reads need a stream that
        /// ProtocolHelper can clone, and seeking follows the adapter.
        /// </summary>
        public override bool HasCapability(Protocol capability)
        {
            // NOTE: C# compiler won't generate jmp table for:
            // case Protocol.Marshaling:
            // because it does so only for contigous case labels
            switch ((int)capability)
            {
            case (int)Protocol.Tagged:
            case (int)Protocol.Marshaling:
                return true;

            case (int)Protocol.CanReadDeferred:
                return ProtocolHelper.IsCloneable(m_reader.Stream);

            case (int)Protocol.CanSeek:
                return m_reader.CanSeek;

            default:
                return base.HasCapability(capability);
            }
        }

        public override Int64 Position
        {
            get
            {
                return m_reader.Position;
            }

            set
            {
                m_reader.Position = value;
            }
        }

        /// <summary>
        /// A compact writer matches only when both sides use the same version, because the struct
        /// length prefix and the packed container sizes differ between versions. Any
        /// CompactBinaryCounter matches.
        /// </summary>
        public override bool IsProtocolSame(IProtocolWriter writer)
        {
            var n = writer as CompactBinaryProtocolWriter;

            return
                (null != n && n.m_version == m_version) ||
                (null != writer as CompactBinaryCounter);
        }

        /// <summary>
        /// Without an explicit version the reader assumes v1, so v2 data must be opened with
        /// version 2 passed in.
        /// </summary>
        public CompactBinaryProtocolReader(Stream input)
            : this(input, defaultVersion, false)
        { }

        public CompactBinaryProtocolReader(Stream input, bool leaveOpen)
            : this(input, defaultVersion, leaveOpen)
        { }

        public CompactBinaryProtocolReader(Stream input, UInt16 version)
            : this(input, version, false)
        { }

        /// <summary>
        /// Every constructor overwrites this. It selects the v1 or v2 layout in ReadStructBegin,
        /// ReadContainerBegin and Skip.
        /// </summary>
        internal UInt16 m_version = 1;

        public CompactBinaryProtocolReader(Stream input, UInt16 version, bool leaveOpen)
        {
            m_reader = new BondReaderAdapter(input, leaveOpen);
            m_version = version;
        }

        public CompactBinaryProtocolReader(byte[] data)
        {
            // The array is wrapped in a read-only MemStream that spans its full length.
            var memStream = new MemStream(data, data.Length);
            memStream.SetReadOnly();
            m_reader = new BondReaderAdapter(memStream);
            m_version = defaultVersion;
        }

        public CompactBinaryProtocolReader(byte[] data, UInt16 version)
        {
            var memStream = new MemStream(data, data.Length);
            memStream.SetReadOnly();
            m_reader = new BondReaderAdapter(memStream);
            m_version = version;
        }
        
        /// <summary>
        /// In v2 the writer puts a varint byte length before a root struct. It is read and dropped
        /// here so that the following field headers line up; a non-root struct has no prefix read
        /// at this point.
        /// </summary>
        public override void ReadStructBegin(bool isRoot)
        {
            m_reader.CheckReadable();

            if (2 == m_version)
            {
                if (isRoot)
                {
                    m_reader.ReadVarUInt32();
                }
            }
        }

        public override void ReadStructEnd()
        {
        }

        public override void ReadFieldBegin(out BondDataType type, out UInt16 id)
        {
            type = BondDataType.BT_STOP;
            id = UInt16.MaxValue;

            // In the control byte the low five bits hold the type, and the high three bits hold
            // either the id or an escape. Example: 0x4A gives type 0x0A and id bits 0x40, which
            // shift down to id 2.
            var ctl = m_reader.ReadByte();

            type = (BondDataType)(ctl & 0x1F);

            id = (UInt16)(ctl & (0x7 << 5));

            // All three high bits set means a 16-bit id follows; WriteFieldBegin uses this form
            // for ids above 255.
            if (0xE0 == id)
            {
                id = m_reader.ReadUInt16();
            }
            else if (0xC0 == id)
            {
                // High bits 110 mean the id, from 6 to 255, is stored in the next byte.
                id = m_reader.ReadByte();
            }
            else
            {
                // Ids 0 through 5 sit in the control byte itself.
                id >>= 5;
            }
        }

        public override void ReadFieldEnd()
        {
        }

        public override void ReadContainerBegin(out UInt32 size, out BondDataType elementType)
        {
            var ctl = ReadUInt8();

            elementType = (BondDataType)(ctl & 0x1F);

            // In v2 nonzero upper three bits store size plus one, which covers sizes 0 to 6.
            // Example: 0x80 >> 5 is 4, giving size 3. Zero upper bits, or any v1 data, mean a
            // varint size follows.
            if ((2 == m_version) && (0 != (ctl & 0xE0)))
            {
                size = (UInt32)((ctl >> 5) - 1);
            }
            else
            {
                size = ReadUInt32();
            }
        }

        /// <summary>
        /// A map header never packs the size: it is a key type byte, a value type byte, then a
        /// varint count.
        /// </summary>
        public override void ReadContainerBegin(out UInt32 size, out BondDataType keyType, out BondDataType valueType)
        {
            keyType = (BondDataType)ReadUInt8();
            valueType = (BondDataType)ReadUInt8();

            size = ReadUInt32();
        }

        public override void ReadContainerEnd()
        {
        }

        public override bool ReadBool()
        {
            // Any nonzero byte reads as true.
            return (0 == ReadUInt8()) ? false : true;
        }

        public override string ReadString()
        {
            // The length is a UTF-8 byte count. Zero returns an empty string without reading
            // further. A length above Int32.MaxValue throws OverflowException from the checked
            // cast.
            var size = m_reader.ReadVarUInt32();

            return
                (0 == size)
                ? string.Empty
                : m_reader.ReadString(checked((int)size));
        }

        public override string ReadWString()
        {
            // The stored length counts UTF-16 characters, so it is doubled to get bytes. Example:
            // 3 characters read 6 bytes. The checked multiply throws rather than wrapping.
            var size = checked(m_reader.ReadVarUInt32() * sizeof(char));

            return
                (0 == size)
                ? string.Empty
                : m_reader.ReadWString(checked((int)size));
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
            return m_reader.ReadVarUInt16();
        }

        public override UInt32 ReadUInt32()
        {
            return m_reader.ReadVarUInt32();
        }

        public override UInt64 ReadUInt64()
        {
            return m_reader.ReadVarUInt64();
        }

        public override sbyte ReadInt8()
        {
            return (sbyte)m_reader.ReadByte();
        }

        public override Int16 ReadInt16()
        {
            // Zigzag decoding turns the unsigned varint back into a signed value, mirroring the
            // writer's encode.
            return IntegerHelper.DecodeZigzag16(m_reader.ReadVarUInt16());
        }

        public override Int32 ReadInt32()
        {
            return IntegerHelper.DecodeZigzag32(m_reader.ReadVarUInt32());
        }

        public override Int64 ReadInt64()
        {
            return IntegerHelper.DecodeZigzag64(m_reader.ReadVarUInt64());
        }

        /// <summary>
        /// Moves past one value of the given type without building it. Length-prefixed data is
        /// passed with a seek, and nested values are passed by recursion.
        /// </summary>
        public override void Skip(BondDataType type)
        {
            switch (type)
            {
            case BondDataType.BT_STRING:
                {
                    var size = ReadUInt32();
                    m_reader.Seek(size, SeekOrigin.Current);
                    return;
                }

            case BondDataType.BT_WSTRING:
                {
                    var size = checked(ReadUInt32() * (UInt32)sizeof(char));
                    m_reader.Seek(size, SeekOrigin.Current);
                    return;
                }

            case BondDataType.BT_LIST:
            case BondDataType.BT_SET:
                SkipContainer();
                return;

            case BondDataType.BT_STRUCT:
                // A v2 struct is read here as a varint byte length and skipped with one seek.
                if (2 == m_version)
                {
                    var size = m_reader.ReadVarUInt32();
                    m_reader.Seek(size, SeekOrigin.Current);
                    return;
                }

                BondDataType
                    fieldType;

                UInt16
                    fieldId;

                // In v1 the fields are walked one by one. The inner loop ends on either stop
                // marker. BT_STOP_BASE ends a base struct's fields, and the outer loop then
                // continues into the derived part; BT_STOP ends the whole struct.
                do
                {
                    ReadFieldBegin(out fieldType, out fieldId);

                    while (fieldType != BondDataType.BT_STOP && fieldType != BondDataType.BT_STOP_BASE)
                    {
                        Skip(fieldType);
                        ReadFieldEnd();

                        ReadFieldBegin(out fieldType, out fieldId);
                    }
                }
                while (fieldType != BondDataType.BT_STOP);

                return;

            default:
                // Types not listed here, such as plain numbers and maps, go to SkipHelper with
                // this reader.
                SkipHelper.Skip(this, type);
                break;
            }
        }

        private void SkipContainer()
        {
            BondDataType
                fieldType;

            UInt32
                size;

            ReadContainerBegin(out size, out fieldType);

            // Byte-sized elements take one byte each, so the whole container is passed with one
            // seek of size bytes. Other element types are skipped one at a time.
            if (BondDataType.BT_UINT8 == fieldType || BondDataType.BT_INT8 == fieldType)
            {
                m_reader.Seek(size, SeekOrigin.Current);
            }
            else
            {
                for (UInt32 i = 0; i < size; ++i)
                {
                    Skip(fieldType);
                }
            }

            ReadContainerEnd();
        }

        /// <summary>
        /// Returns null when the stream cannot be cloned. The new reader keeps this reader's
        /// version and is created without leaveOpen.
        /// </summary>
        public override IProtocolReader Clone()
        {
            var stream = ProtocolHelper.CloneStream(m_reader.Stream, true);
            return (null != stream) ? new CompactBinaryProtocolReader(stream, m_version) : null;
        }

        #region IDisposable

        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The adapter is closed only on the explicit Dispose path, never from a finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (null != m_reader)
                {
                    m_reader.Close();
                }
            }
        }

        #endregion
    }
}
