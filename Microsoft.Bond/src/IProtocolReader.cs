namespace Microsoft.Bond
{
    using System;

    /// <summary>
    /// Base of every protocol reader. A reader reports what it can do through HasCapability.
    /// </summary>
    public abstract class IProtocolReader : IDisposable
    {
        public virtual bool HasCapability(Protocol capability)
        {
            return false;
        }

        public virtual Int64 Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// True when the writer writes this reader's format, so a payload can be copied as it is.
        /// </summary>
        public virtual bool IsProtocolSame(IProtocolWriter writer)
        {
            return false;
        }

        public abstract void ReadStructBegin(bool isRoot = false);

        public abstract void ReadStructEnd();

        public abstract void ReadFieldBegin(out BondDataType type, out UInt16 id);

        public abstract void ReadFieldEnd();

        /// <summary>
        /// Untagged protocols with omitted-field flags: true when the next field was left out.
        /// </summary>
        public virtual bool ReadFieldOmitted()
        {
            return false;
        }

        public abstract void ReadContainerBegin(out UInt32 size, out BondDataType elementType);

        public abstract void ReadContainerBegin(out UInt32 size, out BondDataType keyType, out BondDataType valueType);

        public abstract void ReadContainerEnd();

        public abstract bool ReadBool();

        public abstract string ReadString();

        public abstract string ReadWString();

        public abstract float ReadFloat();

        public abstract double ReadDouble();

        public abstract ArraySegment<byte> ReadBlob(UInt32 size);

        public abstract byte ReadUInt8();

        public abstract UInt16 ReadUInt16();

        public abstract UInt32 ReadUInt32();

        public abstract UInt64 ReadUInt64();

        public abstract sbyte ReadInt8();

        public abstract Int16 ReadInt16();

        public abstract Int32 ReadInt32();

        public abstract Int64 ReadInt64();

        public virtual void Skip(BondDataType type)
        {
            SkipHelper.Skip(this, type);
        }

        /// <summary>
        /// A reader over a copy of the stream at the current position, or null when the stream
        /// can't be copied.
        /// </summary>
        public abstract IProtocolReader Clone();

        public abstract void Dispose();
    }
}
