namespace Microsoft.Bond.Internal
{
    using System;
    using System.IO;

    /// <summary>
    /// Reads the fixed-width header (protocol, then version) in front of a marshaled payload,
    /// leaving the stream right after it.
    /// </summary>
    internal sealed class BondBinaryReader
    {
        readonly BondReaderAdapter m_reader;

        public BondBinaryReader(Stream input)
        {
            m_reader = new BondReaderAdapter(input, true);
        }

        public UInt16 ReadUInt16()
        {
            return m_reader.ReadUInt16();
        }
    }
}
