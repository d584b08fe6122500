/*
 * Tests Bond serialization end to end, mostly with a SchemaDef built from a generic wrapper's
 * runtime schema and changed away from its defaults. Each test writes a value with one protocol
 * writer, reads it into a fresh instance, and compares it with MemberwiseCompare. The protocols
 * covered are compact binary, mafia binary, the simple protocol (versions 1 and 2), JSON, Bonded
 * values, the generic wrapper types, and the library's chained memory streams. The last test
 * checks which exceptions a cut or altered payload throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Applications.Telemetry.DataModels;
using Microsoft.Bond;
using Xunit;
using Record = Microsoft.Applications.Telemetry.DataModels.Record;

namespace Tests
{
    public class BondTests
    {
        // A struct with nested structs, lists, a map, strings, a wstring and scalars at and off
        // their defaults: the runtime schema of Variant-bearing Metadata, as the runtime builds it.
        static SchemaDef Sample()
        {
            // The changes go to the clone, not to the object that GetRuntimeSchema returned. An id
            // of 300 does not fit in one byte.
            var schema = Box<List<string>>.GetRuntimeSchema().Clone() as SchemaDef;
            var field = schema.structs[0].fields[0];
            field.metadata.attributes["key"] = "value";
            field.metadata.default_value.int_value = -42;
            field.metadata.default_value.double_value = 2.5;
            field.metadata.default_value.wstring_value = "w\u00e9";
            field.metadata.default_value.nothing = true;
            field.id = 300;
            return schema;
        }

        /// <summary>
        /// Copies the written bytes into a new stream, which starts at position 0, so the caller
        /// reads from the start. The copy is taken inside the using block, before the writer is
        /// disposed.
        /// </summary>
        static MemoryStream Marshal(IBondSerializable value, Func<Stream, IProtocolWriter> create)
        {
            var stream = new MemoryStream();
            using (var writer = create(stream))
            {
                Marshaler.Marshal(value, writer);
                return new MemoryStream(stream.ToArray());
            }
        }

        [Theory]
        [InlineData((ushort)1)]
        [InlineData((ushort)2)]
        public void CompactBinaryMarshalRoundTrips(ushort version)
        {
            var sample = Sample();
            var read = new SchemaDef();
            // Unmarshal reads the version header that Marshal wrote, so the reader is picked from
            // the bytes rather than by the test.
            Marshaler.Unmarshal(Marshal(sample, s => new CompactBinaryProtocolWriter(s, version)), read);

            Assert.True(sample.MemberwiseCompare(read));
            // These two checks show directly that the attribute map and the non-ASCII wstring came
            // back, beyond what MemberwiseCompare checks.
            Assert.Equal("value", read.structs[0].fields[0].metadata.attributes["key"]);
            Assert.Equal("w\u00e9", read.structs[0].fields[0].metadata.default_value.wstring_value);
        }

        [Fact]
        public void CompactBinaryPlainWriteAndReadWithoutHeader()
        {
            var sample = Sample();
            var stream = new MemoryStream();
            // Write, not Marshal, so no header is written; the reader is given the byte array with
            // no version argument.
            sample.Write(new CompactBinaryProtocolWriter(stream));
            var read = new SchemaDef();
            read.Read(new CompactBinaryProtocolReader(stream.ToArray()));
            Assert.True(sample.MemberwiseCompare(read));
        }

        [Fact]
        public void MafiaBinaryMarshalRoundTrips()
        {
            var sample = Sample();
            var read = new SchemaDef();
            Marshaler.Unmarshal(Marshal(sample, s => new MafiaBinaryProtocolWriter(s)), read);
            Assert.True(sample.MemberwiseCompare(read));
        }

        [Theory]
        [InlineData((ushort)1)]
        [InlineData((ushort)2)]
        public void SimpleProtocolRoundTripsAndReadsWithRuntimeSchema(ushort version)
        {
            var sample = Sample();
            var stream = new MemoryStream();
            // Writer and reader are made by ProtocolHelper with the same version. With version 2
            // the flag bytes are in the stream, and both reads must consume them.
            sample.Write(ProtocolHelper.CreateWriter(ProtocolType.SimpleProtocol, stream, version));

            var read = new SchemaDef();
            read.Read(ProtocolHelper.CreateReader(ProtocolType.SimpleProtocol, new MemoryStream(stream.ToArray()), version));
            Assert.True(sample.MemberwiseCompare(read));

            var viaSchema = new SchemaDef();
            var untagged = ProtocolHelper.CreateReader(ProtocolType.SimpleProtocol, new MemoryStream(stream.ToArray()), version);
            // The second read uses a fresh reader over the same bytes together with SchemaDef's
            // own runtime schema, so the fields are walked by the schema rather than by the type's
            // own Read.
            viaSchema.Read(untagged, SchemaDef.GetRuntimeSchema());
            Assert.True(sample.MemberwiseCompare(viaSchema));
        }

        [Fact]
        public void JsonPrettyWriterNamesTheFields()
        {
            var stream = new MemoryStream();
            var writer = new JsonPrettyWriter(stream);
            Sample().Write(writer);
            var json = Encoding.UTF8.GetString(stream.ToArray());

            Assert.Contains("\"structs\"", json);
            Assert.Contains("\"attributes\"", json);
            Assert.Contains("\"value\"", json);
        }

        [Fact]
        public void BondedIsReadLazilyAndWrittenToAnotherProtocol()
        {
            var sample = Sample();
            var stream = new MemoryStream();
            // The Bonded here wraps an object in memory; the Bonded on the next line wraps a
            // reader and decodes only when Value is asked for.
            new Bonded<SchemaDef>(sample).Write(new CompactBinaryProtocolWriter(stream));

            var bonded = new Bonded<SchemaDef>(new CompactBinaryProtocolReader(new MemoryStream(stream.ToArray())));
            Assert.True(sample.MemberwiseCompare(bonded.Value));

            // Mafia binary writes the struct in place; the simple protocol takes it as a marshaled blob.
            var mafia = new MemoryStream();
            bonded.Write(new MafiaBinaryProtocolWriter(mafia));
            var fromMafia = new SchemaDef();
            fromMafia.Read(new MafiaBinaryProtocolReader(new MemoryStream(mafia.ToArray())));
            Assert.True(sample.MemberwiseCompare(fromMafia));

            var simple = new MemoryStream();
            bonded.Write(new SimpleProtocolWriter(simple));
            // The value goes back through a Bonded over a SimpleProtocolReader, and Value decodes
            // what the simple writer took.
            var fromSimple = new Bonded<SchemaDef>(new SimpleProtocolReader(new MemoryStream(simple.ToArray())));
            Assert.True(sample.MemberwiseCompare(fromSimple.Value));
        }

        [Fact]
        public void GenericHelperRoundTripsTheWrapperTypes()
        {
            var box = new Box<Variant> { value = new Variant { wstring_value = "w", int_value = -7 } };
            var list = new List<WString, WString>();
            list.value.AddLast(new WString("a"));
            var vector = new Vector<GUID, GUID> { value = { new GUID(Guid.NewGuid()) } };
            var maybe = new Box<Maybe<int>> { value = new Maybe<int>(5) };
            var nullable = new Box<BondNullable<string>> { value = new BondNullable<string>("n") };

            foreach (IBondSerializable value in new IBondSerializable[] { box, list, vector, maybe, nullable })
            {
                var stream = new MemoryStream();
                // Both sides use compact binary version 2. Activator needs a parameterless
                // constructor on each wrapper type. The type name is the failure message, so a
                // failing assertion shows which wrapper broke.
                value.Write(new CompactBinaryProtocolWriter(stream, (ushort)2));
                var read = (IBondSerializable)Activator.CreateInstance(value.GetType());
                read.Read(new CompactBinaryProtocolReader(stream.ToArray(), (ushort)2));
                Assert.True(value.MemberwiseCompare(read), value.GetType().Name);
                Assert.True(value.MemberwiseCompare(value.Clone()), value.GetType().Name);
            }

            // The struct name in the schema includes the full name of the type argument.
            Assert.Equal("Box<Microsoft.Bond.Variant>", ((SchemaDef)box.GetSchema()).structs[0].metadata.name);
            Assert.Equal(BondDataType.BT_WSTRING, GenericHelper.GetBondDataType(typeof(WString)));
            // A BondNullable maps to a list.
            Assert.Equal(BondDataType.BT_LIST, GenericHelper.GetBondDataType(typeof(BondNullable<int>)));
        }

        // Through the simple protocol, read back with the given runtime schema, or by the type's own Read.
        static T SimpleRoundTrip<T>(IBondSerializable value, SchemaDef schema, ushort version = 1) where T : IBondSerializable, new()
        {
            var stream = new MemoryStream();
            value.Write(new SimpleProtocolWriter(stream, version));
            var read = new T();
            var reader = new SimpleProtocolReader(new MemoryStream(stream.ToArray()), version);
            // A null schema picks the type's own Read; otherwise the reader is read with the given
            // schema.
            if (schema == null) read.Read(reader); else read.Read(reader, schema);
            return read;
        }

        [Fact]
        public void RuntimeSchemasOfStructsWithNestedStructsRootAtTheirOwn()
        {
            var package = new DataPackage { Type = "t", Source = "s", Timestamp = 7, SchemaVersion = 1 };
            package.Records.Add(new Record("custom", "e"));
            var schema = DataPackage.GetRuntimeSchema();
            // The root is looked up through root.struct_def, not taken as structs[0].
            Assert.Equal("DataPackage", schema.structs[schema.root.struct_def].metadata.name);
            var package2 = SimpleRoundTrip<DataPackage>(package, schema);
            Assert.Equal(7, package2.Timestamp);
            Assert.Equal("e", package2.Records.Single().EventType);

            var vector = new Vector<Record, Record> { value = { new Record("a", "1"), new Record("b", "2"), new Record("c", "3") } };
            var vector2 = SimpleRoundTrip<Vector<Record, Record>>(vector, Vector<Record, Record>.GetRuntimeSchema());
            // The three records must come back in the order they were written.
            Assert.Equal(new[] { "1", "2", "3" }, vector2.value.Select(r => r.EventType));
            var list = List<Record, Record>.GetRuntimeSchema();
            // Shows that the root of the wrapper's schema is the wrapper struct itself, not the
            // Record nested in it.
            Assert.StartsWith("List", list.structs[list.root.struct_def].metadata.name);
            var box = Box<Record>.GetRuntimeSchema();
            Assert.StartsWith("Box", box.structs[box.root.struct_def].metadata.name);
        }

        [Fact]
        public void WritersThatOmitNoFieldWriteARecordWithoutPiiOrStrings()
        {
            var record = new Record();
            var stream = new MemoryStream();
            // Version 1 writes every field, so EventType is written and read back as empty even at
            // its default.
            record.Write(new SimpleProtocolWriter(stream, 1));
            var read = new Record();
            read.Read(new SimpleProtocolReader(new MemoryStream(stream.ToArray()), 1));
            Assert.Equal(string.Empty, read.EventType);

            var json = new MemoryStream();
            record.Write(new JsonPrettyWriter(json, false, true));
            // The JSON writer, with these arguments, still names EventType although it is at its
            // default.
            Assert.Contains("\"EventType\"", Encoding.UTF8.GetString(json.ToArray()));
        }

        [Fact]
        public void DefaultOptionalWrapperFieldsAreWrittenAsOmitted()
        {
            // Version 2 may omit fields. An empty Maybe must read back without a value, and an
            // empty WString must compare equal to what was written.
            var nothing = SimpleRoundTrip<Box<Maybe<string>>>(new Box<Maybe<string>>(), null, 2);
            Assert.False(nothing.value.HasValue);
            var empty = new Box<WString> { value = new WString("") };
            Assert.True(empty.MemberwiseCompare(SimpleRoundTrip<Box<WString>>(empty, null, 2)));
        }

        class OffsetAllocator : IBufferAllocator
        {
            /// <summary>
            /// Each segment starts at offset 5 of a larger array, so code that ignored a segment's
            /// offset would read the wrong bytes.
            /// </summary>
            public ArraySegment<byte> Allocate(int size) => new ArraySegment<byte>(new byte[size + 5], 5, size);

            public void Dispose() { }
        }

        [Fact]
        public void MemoryStreamsReadWhatWasWritten()
        {
            var sample = Sample();
            var chained = new ChainedMemStream(DefaultBufferAllocator.Instance, 16);
            sample.Write(new CompactBinaryProtocolWriter(chained, true));
            chained.Position = 0;
            var fromChained = new SchemaDef();
            fromChained.Read(new CompactBinaryProtocolReader(chained));
            Assert.True(sample.MemberwiseCompare(fromChained));

            var mem = new MemStream();
            sample.Write(new CompactBinaryProtocolWriter(mem, true));
            mem.Position = 0;
            var fromMem = new SchemaDef();
            fromMem.Read(new CompactBinaryProtocolReader(mem));
            Assert.True(sample.MemberwiseCompare(fromMem));

            var offset = new ChainedMemStream(new OffsetAllocator(), 16);
            offset.Write(new byte[] { 1, 2, 3, 4 }, 0, 4);
            offset.Position = 2;
            // Bytes 1 to 4 sit at array indices 5 to 8. Position 2 maps to index 7, so the clone
            // must read 3 from the source's position.
            Assert.Equal(3, ProtocolHelper.CloneStream(offset).ReadByte());

            // A seek from the end counts from the end, wherever the position was; a writable clone
            // grows and writes a variable-length integer across two blobs.
            var blobs = new ChainedMemStream(DefaultBufferAllocator.Instance, 4);
            blobs.Write(Enumerable.Range(1, 10).Select(i => (byte)i).ToArray(), 0, 10);
            blobs.Position = 0;
            // Ten bytes were written, so an offset of -3 from the end gives 7 even though the
            // position was 0. The byte at index 7 is the value 8.
            Assert.Equal(7, blobs.Seek(-3, SeekOrigin.End));
            Assert.Equal(8, blobs.ReadByte());
            var copy = ProtocolHelper.CloneStream(blobs);
            // The write starts at 8, where the read left the position. A uint.MaxValue
            // variable-length integer takes five bytes, so it runs past the end of the ten bytes
            // written.
            new CompactBinaryProtocolWriter(copy).WriteUInt32(uint.MaxValue);
            copy.Position = 8;
            Assert.Equal(uint.MaxValue, new CompactBinaryProtocolReader(copy).ReadUInt32());

            var plain = new MemoryStream(new byte[] { 1, 2, 3 });
            plain.Position = 1;
            var clone = ProtocolHelper.CloneStream(plain);
            // A plain MemoryStream clone keeps the position, 1, and reads the byte there, 2.
            Assert.Equal(1, clone.Position);
            Assert.Equal(2, clone.ReadByte());
        }

        [Fact]
        public void MalformedPayloadsEndInTheirException()
        {
            var whole = Marshal(Sample(), s => new CompactBinaryProtocolWriter(s)).ToArray();

            var truncated = new byte[whole.Length / 2];
            Array.Copy(whole, truncated, truncated.Length);
            // Half the payload ends the read early. Assert.Throws needs this exact exception type,
            // so it is checked for both MemoryStream and MemStream.
            Assert.Throws<EndOfStreamException>(() => Marshaler.Unmarshal(new MemoryStream(truncated), new SchemaDef()));
            Assert.Throws<EndOfStreamException>(() => Marshaler.Unmarshal(new MemStream(truncated), new SchemaDef()));

            // Flipping every bit of the first byte changes the header written before the marshaled
            // payload, and Unmarshal must throw BondException.
            whole[0] ^= 0xFF;
            Assert.Throws<BondException>(() => Marshaler.Unmarshal(new MemoryStream(whole), new SchemaDef()));
        }
    }
}
