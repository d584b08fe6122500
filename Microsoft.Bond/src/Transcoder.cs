namespace Microsoft.Bond
{
    using System;

    /// <summary>
    /// Copies a struct from a tagged reader to a writer by walking its runtime schema, without
    /// building the struct. Fields that the schema does not know are skipped.
    /// </summary>
    internal static class Transcoder
    {
        public static void Transcode(IProtocolWriter writer, IProtocolReader reader, SchemaDef schema)
        {
            TranscodeStruct(writer, reader, schema, schema.root);
        }

        static void TranscodeStruct(IProtocolWriter writer, IProtocolReader reader, SchemaDef schema, TypeDef type)
        {
            var structDef = schema.structs[type.struct_def];
            BondDataType fieldType;
            UInt16 id;

            reader.ReadStructBegin(true);
            writer.WriteStructBegin(structDef.metadata, false, true);

            for (reader.ReadFieldBegin(out fieldType, out id);
                fieldType != BondDataType.BT_STOP && fieldType != BondDataType.BT_STOP_BASE;
                reader.ReadFieldBegin(out fieldType, out id))
            {
                var field = structDef.fields.Find(f => f.id == id);
                if (field == null)
                {
                    reader.Skip(fieldType);
                }
                else
                {
                    writer.WriteFieldBegin(fieldType, id, field.metadata);
                    TranscodeValue(writer, reader, schema, field.type, fieldType);
                    writer.WriteFieldEnd();
                }

                reader.ReadFieldEnd();
            }

            if (fieldType == BondDataType.BT_STOP_BASE)
            {
                ReadHelper.SkipPartialStruct(reader);
            }
            else
            {
                reader.ReadStructEnd();
            }

            writer.WriteStructEnd(false);
        }

        static void TranscodeValue(IProtocolWriter writer, IProtocolReader reader, SchemaDef schema, TypeDef type, BondDataType typeInPayload)
        {
            UInt32 size;
            BondDataType keyType;
            BondDataType valueType;

            switch (typeInPayload)
            {
            case BondDataType.BT_BOOL: writer.WriteBool(reader.ReadBool()); break;
            case BondDataType.BT_UINT8: writer.WriteUInt8(reader.ReadUInt8()); break;
            case BondDataType.BT_UINT16: writer.WriteUInt16(reader.ReadUInt16()); break;
            case BondDataType.BT_UINT32: writer.WriteUInt32(reader.ReadUInt32()); break;
            case BondDataType.BT_UINT64: writer.WriteUInt64(reader.ReadUInt64()); break;
            case BondDataType.BT_INT8: writer.WriteInt8(reader.ReadInt8()); break;
            case BondDataType.BT_INT16: writer.WriteInt16(reader.ReadInt16()); break;
            case BondDataType.BT_INT32: writer.WriteInt32(reader.ReadInt32()); break;
            case BondDataType.BT_INT64: writer.WriteInt64(reader.ReadInt64()); break;
            case BondDataType.BT_FLOAT: writer.WriteFloat(reader.ReadFloat()); break;
            case BondDataType.BT_DOUBLE: writer.WriteDouble(reader.ReadDouble()); break;
            case BondDataType.BT_STRING: writer.WriteString(reader.ReadString()); break;
            case BondDataType.BT_WSTRING: writer.WriteWString(reader.ReadWString()); break;
            case BondDataType.BT_STRUCT: TranscodeStruct(writer, reader, schema, type); break;

            case BondDataType.BT_LIST:
            case BondDataType.BT_SET:
                reader.ReadContainerBegin(out size, out valueType);
                writer.WriteContainerBegin(size, valueType);
                for (UInt32 i = 0; i < size; ++i)
                {
                    TranscodeValue(writer, reader, schema, type.element, valueType);
                }

                reader.ReadContainerEnd();
                writer.WriteContainerEnd();
                break;

            case BondDataType.BT_MAP:
                reader.ReadContainerBegin(out size, out keyType, out valueType);
                writer.WriteContainerBegin(size, keyType, valueType);
                for (UInt32 i = 0; i < size; ++i)
                {
                    TranscodeValue(writer, reader, schema, type.key, keyType);
                    TranscodeValue(writer, reader, schema, type.element, valueType);
                }

                reader.ReadContainerEnd();
                writer.WriteContainerEnd();
                break;

            default:
                throw new BondException("Invalid type to transcode: " + typeInPayload);
            }
        }
    }
}
