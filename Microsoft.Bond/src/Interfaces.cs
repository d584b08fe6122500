namespace Microsoft.Bond
{
    using System;
    using System.IO;

    /// <summary>
    /// A struct that can be read, written, cloned, compared and described by a runtime schema.
    /// </summary>
    public interface IBondSerializable
    {
        void Read(IProtocolReader reader);

        void Read(IProtocolReader reader, IBondSerializable schema);

        void Write(IProtocolWriter writer);

        IBondSerializable Clone();

        IBondSerializable GetSchema();

        bool MemberwiseCompare(object obj);
    }

    /// <summary>
    /// Writes a value as the given type.
    /// </summary>
    public interface IGenericSerializer
    {
        void Write(IProtocolWriter writer, Type type);
    }

    /// <summary>
    /// A value type that stands for a wire type of its own (nullable, blob, ...).
    /// </summary>
    public interface IBondWrapper
    {
        bool IsDefault(Metadata metadata);

        void Write(IProtocolWriter writer);

        void Read(IProtocolReader reader, BondDataType typeInPayload);
    }

    /// <summary>
    /// Hands out the buffers of a ChainedMemStream.
    /// </summary>
    public interface IBufferAllocator : IDisposable
    {
        ArraySegment<byte> Allocate(int size);
    }

    /// <summary>
    /// Creates the memory streams used for temporary payloads.
    /// </summary>
    public interface IMemoryStreamFactory
    {
        MemoryStream CreateMemoryStream();

        MemoryStream CreateMemoryStream(int capacity);
    }

    /// <summary>
    /// Writes a bonded value to a writer.
    /// </summary>
    internal delegate void WriteBonded(IProtocolWriter writer);
}
