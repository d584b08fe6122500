namespace Microsoft.Bond
{
    /// <summary>
    /// Capabilities that a protocol reader or writer reports through HasCapability.
    /// </summary>
    public enum Protocol
    {
        /// <summary>Fields carry their id and type (false: fields follow in schema order).</summary>
        Tagged,

        /// <summary>The reader asks to be cloned before a tagged read.</summary>
        Cloneable,

        /// <summary>An untagged payload flags each field as present or omitted.</summary>
        ReadFieldOmitted,

        /// <summary>Bonded values are read and written in place, not as a length-prefixed blob.</summary>
        Marshaling,

        /// <summary>The reader takes bonded values as length-prefixed blobs even so.</summary>
        Unmarshaled,

        /// <summary>The writer takes a bonded payload by transcoding, without decoding the struct.</summary>
        StandardLayout,

        /// <summary>WriteVersion writes a magic number and a version.</summary>
        MagicNumber,

        /// <summary>Fields at their default value may be left out.</summary>
        CanOmitFields,

        /// <summary>The reader can keep a copy of its stream for deferred reads.</summary>
        CanReadDeferred,

        /// <summary>The reader's stream can seek.</summary>
        CanSeek,
    }

    /// <summary>
    /// Protocol ids written by WriteVersion in front of a marshaled payload.
    /// </summary>
    public enum ProtocolType : ushort
    {
        CompactBinaryProtocol = CompactBinaryProtocolReader.magic,
        MarshaledProtocol = 0x464D,
        SimpleProtocol = 0x5053,
    }
}
