namespace Microsoft.Bond
{
    using System;

    /// <summary>
    /// Base of every protocol writer. A writer reports what it can do through HasCapability.
    /// </summary>
    public abstract class IProtocolWriter : IDisposable
    {
        public virtual bool HasCapability(Protocol capability)
        {
            return false;
        }

        /// <summary>
        /// True when fields at their default value may be left out.
        /// </summary>
        public bool MayOmitFields
        {
            get { return HasCapability(Protocol.CanOmitFields); }
        }

        /// <summary>
        /// The writer of a first, counting pass, or null when the protocol needs none.
        /// </summary>
        public virtual IProtocolWriter GetPass0Writer()
        {
            return null;
        }

        public virtual void EndDoublePass()
        {
        }

        public abstract void WriteVersion();

        public virtual void WriteStructBegin(IBondSerializable metadata, bool isBase)
        {
        }

        public virtual void WriteStructBegin(IBondSerializable metadata, bool isBase, bool isRoot)
        {
            WriteStructBegin(metadata, isBase);
        }

        public abstract void WriteStructEnd(bool isBase);

        public abstract void WriteFieldBegin(BondDataType type, UInt16 id, IBondSerializable metadata);

        public abstract void WriteFieldEnd();

        /// <summary>
        /// Called for a field left out at its default value; tagged protocols write nothing.
        /// </summary>
        public virtual void WriteFieldOmitted(BondDataType type, UInt16 id, IBondSerializable metadata)
        {
        }

        public abstract void WriteContainerBegin(UInt32 size, BondDataType elementType);

        public abstract void WriteContainerBegin(UInt32 size, BondDataType keyType, BondDataType valueType);

        public abstract void WriteContainerEnd();

        public abstract void WriteBool(bool value);

        public abstract void WriteString(string value);

        public abstract void WriteWString(string value);

        public abstract void WriteFloat(float value);

        public abstract void WriteDouble(double value);

        public abstract void WriteBlob(ArraySegment<byte> value);

        public abstract void WriteUInt8(byte value);

        public abstract void WriteUInt16(UInt16 value);

        public abstract void WriteUInt32(UInt32 value);

        public abstract void WriteUInt64(UInt64 value);

        public abstract void WriteInt8(sbyte value);

        public abstract void WriteInt16(Int16 value);

        public abstract void WriteInt32(Int32 value);

        public abstract void WriteInt64(Int64 value);

        public abstract void Dispose();
    }
}
