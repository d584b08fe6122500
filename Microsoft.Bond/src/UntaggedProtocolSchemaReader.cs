/*
 * Presents an untagged payload as a tagged one, so code that reads fields by id and type can use a
 * runtime schema to read a payload that has no field headers. A stack of frames follows the
 * nesting: struct and container begins push a frame, and their ends pop it. The top frame says
 * which schema type the next value has. ReadFieldBegin moves through the struct's schema fields in
 * order and reads each omitted-flag just before the field it belongs to. Scalar reads go straight
 * to the wrapped reader.
 */
namespace Microsoft.Bond
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A tagged view of an untagged payload: walks the runtime schema to give each field its id
    /// and type, skipping the fields that the payload flags as omitted, and ends each struct with
    /// BT_STOP. Values are read from the untagged reader.
    /// </summary>
    internal sealed class UntaggedProtocolSchemaReader : IProtocolReader
    {
        /// <summary>
        /// A struct being read (Fields set) or a container (Fields null). Current is the type of
        /// the value read next: the last field's type, or the container's element type.
        /// </summary>
        sealed class Frame
        {
            /// <summary>
            /// Null in a container frame; a struct frame takes it from the schema's struct_def
            /// list.
            /// </summary>
            public List<FieldDef> Fields;
            /// <summary>
            /// Index of the next schema field that ReadFieldBegin looks at. It moves past omitted
            /// fields too, so each field's flag is read once, in schema order.
            /// </summary>
            public int Next;
            public TypeDef Current;
        }

        readonly IProtocolReader m_reader;
        readonly bool m_omitFields;
        readonly SchemaDef m_schema;
        readonly Stack<Frame> m_frames = new Stack<Frame>();

        public UntaggedProtocolSchemaReader(IProtocolReader reader, SchemaDef schema)
        {
            if (schema == null)
            {
                throw new ArgumentNullException("schema");
            }

            m_reader = reader;
            // Fixed at construction. SimpleProtocolReader reports this capability only for version
            // 2, whose payload puts a flag byte before every field.
            m_omitFields = reader.HasCapability(Protocol.ReadFieldOmitted);
            m_schema = schema;
        }

        public override bool HasCapability(Protocol capability)
        {
            // Only Tagged is reported, so callers send their field walk through ReadFieldBegin
            // here and never ask for omitted flags themselves.
            return capability == Protocol.Tagged;
        }

        TypeDef CurrentType
        {
            // With no frame open, the next value is the payload's root struct.
            get { return (m_frames.Count == 0) ? m_schema.root : m_frames.Peek().Current; }
        }

        public override void ReadStructBegin(bool isRoot)
        {
            var type = CurrentType;
            // The id is checked against BT_STRUCT before the wrapped reader consumes anything for
            // the struct.
            ReadHelper.ValidateType(type.id, BondDataType.BT_STRUCT);

            m_reader.ReadStructBegin(isRoot);
            m_frames.Push(new Frame { Fields = m_schema.structs[type.struct_def].fields });
        }

        public override void ReadStructEnd()
        {
            // The frame is popped before the wrapped reader ends the struct, so CurrentType again
            // gives the enclosing frame's type.
            m_frames.Pop();
            m_reader.ReadStructEnd();
        }

        public override void ReadFieldBegin(out BondDataType type, out UInt16 id)
        {
            var frame = m_frames.Peek();

            // Example: fields 0, 1 and 2 with flags 0, 1, 0. The first call returns field 0. The
            // next call reads flag 1, skips field 1, reads flag 0 and returns field 2. The call
            // after that runs out of fields and returns BT_STOP.
            while (frame.Next < frame.Fields.Count)
            {
                var field = frame.Fields[frame.Next++];
                if (!m_omitFields || !m_reader.ReadFieldOmitted())
                {
                    // Recorded so that a struct or container in this field finds its schema type
                    // through CurrentType.
                    frame.Current = field.type;
                    type = field.type.id;
                    id = field.id;
                    return;
                }
            }

            // Only BT_STOP ends a struct here, never BT_STOP_BASE.
            type = BondDataType.BT_STOP;
            id = 0;
        }

        public override void ReadFieldEnd()
        {
        }

        public override void ReadContainerBegin(out UInt32 size, out BondDataType elementType)
        {
            var type = CurrentType;
            m_reader.ReadContainerBegin(out size, out elementType);
            // The container's type is read before the push, because after it CurrentType gives the
            // element type that each element is read with.
            m_frames.Push(new Frame { Current = type.element });
        }

        public override void ReadContainerBegin(out UInt32 size, out BondDataType keyType, out BondDataType valueType)
        {
            var type = CurrentType;
            m_reader.ReadContainerBegin(out size, out keyType, out valueType);
            // The frame takes type.element for the map as well.
            m_frames.Push(new Frame { Current = type.element });
        }

        public override void ReadContainerEnd()
        {
            m_frames.Pop();
            m_reader.ReadContainerEnd();
        }

        public override bool ReadBool() { return m_reader.ReadBool(); }

        public override string ReadString() { return m_reader.ReadString(); }

        public override string ReadWString() { return m_reader.ReadWString(); }

        public override float ReadFloat() { return m_reader.ReadFloat(); }

        public override double ReadDouble() { return m_reader.ReadDouble(); }

        public override ArraySegment<byte> ReadBlob(UInt32 size) { return m_reader.ReadBlob(size); }

        public override byte ReadUInt8() { return m_reader.ReadUInt8(); }

        public override UInt16 ReadUInt16() { return m_reader.ReadUInt16(); }

        public override UInt32 ReadUInt32() { return m_reader.ReadUInt32(); }

        public override UInt64 ReadUInt64() { return m_reader.ReadUInt64(); }

        public override sbyte ReadInt8() { return m_reader.ReadInt8(); }

        public override Int16 ReadInt16() { return m_reader.ReadInt16(); }

        public override Int32 ReadInt32() { return m_reader.ReadInt32(); }

        public override Int64 ReadInt64() { return m_reader.ReadInt64(); }

        /// <summary>
        /// Only at the start of the payload, where the walk state is empty.
        /// </summary>
        public override IProtocolReader Clone()
        {
            // The new reader starts with an empty frame stack and the same schema, so it begins
            // again at the root.
            var reader = m_reader.Clone();
            return (null != reader) ? new UntaggedProtocolSchemaReader(reader, m_schema) : null;
        }

        public override void Dispose()
        {
            m_reader.Dispose();
        }
    }
}
