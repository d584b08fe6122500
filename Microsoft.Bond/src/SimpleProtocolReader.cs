namespace Microsoft.Bond
{
    using System;
    using System.IO;

    /// <summary>
    /// Reads what SimpleProtocolWriter writes. The payload is untagged: a struct is read in schema
    /// order by the generated ReadUntagged, or through UntaggedProtocolSchemaReader with a
    /// runtime schema. Version 2 reads the omitted-field flags.
    /// </summary>
    public class SimpleProtocolReader : MafiaBinaryProtocolReader
    {
        readonly UInt16 m_version;

        public SimpleProtocolReader(Stream input)
            : this(input, SimpleProtocolWriter.defaultVersion)
        { }

        public SimpleProtocolReader(Stream input, UInt16 version)
            : base(input)
        {
            if (1 != version && 2 != version)
            {
                throw new BondException("Unsupported version of SimpleProtocolReader: " + version);
            }

            m_version = version;
        }

        public override bool HasCapability(Protocol capability)
        {
            return capability == Protocol.ReadFieldOmitted && 2 == m_version;
        }

        public override void ReadFieldBegin(out BondDataType type, out UInt16 id)
        {
            throw new NotSupportedException("An untagged payload has no field headers; read it with its schema.");
        }

        public override bool ReadFieldOmitted()
        {
            return 0 != ReadUInt8();
        }

        public override IProtocolReader Clone()
        {
            var stream = ProtocolHelper.CloneStream(m_reader.Stream, true);
            return (null != stream) ? new SimpleProtocolReader(stream, m_version) : null;
        }
    }
}
