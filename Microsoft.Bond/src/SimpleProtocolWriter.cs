namespace Microsoft.Bond
{
    using System;
    using System.IO;

    /// <summary>
    /// Writes the untagged simple protocol: the encodings of the fast binary writer, but fields
    /// follow in schema order with no id, type or end marker. Version 2 leaves out fields at their
    /// default and puts a flag byte in front of each field (1: omitted, 0: present); version 1
    /// writes every field and no flags.
    /// </summary>
    public class SimpleProtocolWriter : MafiaBinaryProtocolWriter
    {
        public const UInt16 defaultVersion = 1;

        readonly UInt16 m_version;

        public SimpleProtocolWriter(Stream output)
            : this(output, defaultVersion)
        { }

        public SimpleProtocolWriter(Stream output, UInt16 version)
            : base(output)
        {
            if (1 != version && 2 != version)
            {
                throw new ArgumentException("Unsupported version of SimpleProtocolWriter");
            }

            m_version = version;
        }

        public override bool HasCapability(Protocol capability)
        {
            switch (capability)
            {
            case Protocol.MagicNumber:
                return true;
            case Protocol.CanOmitFields:
                return 2 == m_version;
            }

            return false;
        }

        public override void WriteVersion()
        {
            WriteUInt16((UInt16)ProtocolType.SimpleProtocol);
            WriteUInt16(m_version);
        }

        public override void WriteStructEnd(bool isBase)
        {
        }

        public override void WriteFieldBegin(BondDataType type, UInt16 id, IBondSerializable metadata)
        {
            if (2 == m_version)
            {
                WriteUInt8(0);
            }
        }

        public override void WriteFieldOmitted(BondDataType type, UInt16 id, IBondSerializable metadata)
        {
            if (2 == m_version)
            {
                WriteUInt8(1);
            }
        }
    }
}
