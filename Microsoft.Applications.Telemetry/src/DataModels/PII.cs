using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Bond;
using System.CodeDom.Compiler;

namespace Microsoft.Applications.Telemetry.DataModels
{
    #region PII

    [GeneratedCode("bondc.exe", null)]
    public class PII : IBondSerializable, IGenericSerializer
    {
        #region Fields and properties

        // ScrubType
        private PIIScrubber m_ScrubType;

        public PIIScrubber ScrubType
        {
            get { return m_ScrubType; }
            set { m_ScrubType = value; }
        }

        // Kind
        private PIIKind m_Kind;

        public PIIKind Kind
        {
            get { return m_Kind; }
            set { m_Kind = value; }
        }

        // RawContent
        private string m_RawContent;

        public string RawContent
        {
            get { return m_RawContent; }
            set { m_RawContent = value; }
        }

        #endregion
        #region Metadata

        private static class __internal
        {
            // Fully qualified struct name
            public static readonly string sc_structName = Schema.meta.name;
            public static readonly string sc_structQualifiedName = Schema.meta.qualified_name;

            // Field names
            public const string s_ScrubType = "ScrubType";
            public const string s_Kind = "Kind";
            public const string s_RawContent = "RawContent";
        }

        // Metadata type is only used internally
        private static class Schema
        {
            public static readonly Metadata meta = new Metadata();
            public static readonly Metadata ScrubType_meta = new Metadata();
            public static readonly Metadata Kind_meta = new Metadata();
            public static readonly Metadata RawContent_meta = new Metadata();

            static Schema()
            {
                // Struct PII
                meta.name = new StringBuilder("PII").ToString();
                meta.qualified_name = "Microsoft.Applications.Telemetry.DataModels." + meta.name;
                ScrubType_meta.name = "ScrubType";
                ScrubType_meta.modifier = Modifier.Optional;
                ScrubType_meta.default_value.int_value = Convert.ToInt64(PIIScrubber.NotSet);
                Kind_meta.name = "Kind";
                Kind_meta.modifier = Modifier.Optional;
                Kind_meta.default_value.int_value = Convert.ToInt64(PIIKind.NotSet);
                RawContent_meta.name = "RawContent";
                RawContent_meta.modifier = Modifier.Optional;
            }
        }

        // Ordinal values for each field
        private static class __ordinals
        {
            public const int ScrubType = 1;
            public const int Kind = 2;
            public const int RawContent = 3;
        }

        #endregion

        #region GetFullyQualifiedName

        public static string GetFullyQualifiedName()
        {
            return PII.__internal.sc_structQualifiedName;
        }

        #endregion
        #region Construction

        public PII()
        {
            Reset();
        }

        public virtual void Reset()
        {
            Reset(PII.__internal.sc_structName, PII.__internal.sc_structQualifiedName);
        }

        protected void Reset(string name, string qualifiedName)
        {
            ResetImpl(name, qualifiedName);
        }

        private void ResetImpl(string name, string qualifiedName)
        {
            // Default value or zero for value types
            m_ScrubType = PIIScrubber.NotSet;
            m_Kind = PIIKind.NotSet;

            // Null for nullable value types and reference types
            m_RawContent = null;
        }

        #endregion
        #region Clone

        // Deep clones an object
        public virtual IBondSerializable Clone()
        {
            PII clone = new PII();

            this.CopyTo(clone);

            return clone;
        }

        // Copy members to Clone object
        public void CopyTo(PII that)
        {
            if (that == null)
            {
                throw new ArgumentNullException("that");
            }

            that.ScrubType = this.ScrubType;
            that.Kind = this.Kind;
            that.RawContent = this.RawContent;
        }

        #endregion
        #region Serialization

        #region Unmarshal

        // Unmarshals an object directly from a stream containing provided bond data
        public virtual void Unmarshal(System.IO.Stream input)
        {
            Marshaler.Unmarshal(input, this);
        }

        // Unmarshals an object directly from a stream containing provided bond data
        public virtual void Unmarshal(System.IO.Stream input, IBondSerializable schema)
        {
            Marshaler.Unmarshal(input, schema as SchemaDef, this);
        }

        #endregion
        #region Read

        // Reads an object from the provided IProtocolReader
        public virtual void Read(IProtocolReader reader)
        {
            if (!reader.HasCapability(Protocol.Tagged))
            {
                ReadUntagged(reader);
                return;
            }

            if (reader.HasCapability(Protocol.Cloneable))
            {
                reader = reader.Clone();
            }

            bool isPartialStruct;
            Read(reader, out isPartialStruct);

            if (isPartialStruct)
            {
                // If we're reading a tagged struct and reach the end of fields,
                // we have a trailing base. We need to skip trailing fields.
                ReadHelper.SkipPartialStruct(reader);
            }
        }

        // Reads an object from the provided IProtocolReader
        public virtual void Read(IProtocolReader reader, IBondSerializable schema)
        {
            var r = ProtocolHelper.CreateReader(reader, schema);
            this.Read(r);
        }

        protected void ReadUntagged(IProtocolReader reader)
        {

            // When field cannot be omitted we assume all fields are there.
            // This is an optimization to avoid omitted field checks.
            bool omittable = reader.HasCapability(Protocol.ReadFieldOmitted);
            Reset();

            reader.ReadStructBegin();
            if (!(omittable && reader.ReadFieldOmitted()))
            {
                ScrubType = (PIIScrubber)reader.ReadInt32();
            }
            if (!(omittable && reader.ReadFieldOmitted()))
            {
                Kind = (PIIKind)reader.ReadInt32();
            }
            if (!(omittable && reader.ReadFieldOmitted()))
            {
                RawContent = reader.ReadString();
            }
            reader.ReadStructEnd();
        }

        // Reads an object from the provided IProtocolReader
        protected void Read(IProtocolReader reader, out bool isPartialStruct)
        {
            Reset();

            reader.ReadStructBegin(true);

            for (; ; )
            {
                BondDataType type = BondDataType.BT_STOP;
                ushort id = UInt16.MaxValue;

                reader.ReadFieldBegin(out type, out id);

                if (type == BondDataType.BT_STOP || type == BondDataType.BT_STOP_BASE)
                {
                    isPartialStruct = (type == BondDataType.BT_STOP_BASE);
                    break;
                }

                switch (id)
                {
                    case 1:
                        this.ScrubType = (PIIScrubber)(ReadHelper.ReadInt32(reader, type));
                        break;
                    case 2:
                        this.Kind = (PIIKind)(ReadHelper.ReadInt32(reader, type));
                        break;
                    case 3:
                        this.RawContent = ReadHelper.ReadString(reader, type);
                        break;

                    default:
                        reader.Skip(type);
                        break;
                }
                reader.ReadFieldEnd();
            }

            reader.ReadStructEnd();
        }

        #endregion
        #region Write

        // Marshals an object to the provided IProtocolWriter
        public virtual void Marshal(IProtocolWriter writer)
        {
            Marshaler.Marshal(this, writer);
        }

        // Writes an object to the provided IProtocolWriter
        public virtual void Write(IProtocolWriter writer)
        {
            Write(writer, true);
        }

        // Writes an object to the provided IProtocolWriter
        public void Write(IProtocolWriter writer, bool isTopLevel)
        {
            if (isTopLevel)
            {
                IProtocolWriter pass0Writer;
                if ((pass0Writer = writer.GetPass0Writer()) != null)
                {
                    WriteInternal(pass0Writer, isTopLevel);
                    WriteInternal(writer, isTopLevel);
                    writer.EndDoublePass();
                    return;
                }
            }
            WriteInternal(writer, isTopLevel);
        }

        // Writes an object to the provided IProtocolWriter
        public virtual void Write(IProtocolWriter writer, Type type)
        {
            if (type == typeof(Microsoft.Applications.Telemetry.DataModels.PII))
            {
                Write(writer, true);
                return;
            }
        }

        protected void WriteInternal(IProtocolWriter writer, bool isTopLevel)
        {
            bool omitFields = !(writer.MayOmitFields);

            writer.WriteStructBegin(Schema.meta, !isTopLevel, true);

            if (omitFields ||
                !(Schema.ScrubType_meta.default_value.Equals(Convert.ToInt32(m_ScrubType))))
            {
                writer.WriteFieldBegin(BondDataType.BT_INT32, 1, Schema.ScrubType_meta);
                writer.WriteInt32((Int32)m_ScrubType);
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_INT32, 1, Schema.ScrubType_meta);
            }
            if (omitFields ||
                !(Schema.Kind_meta.default_value.Equals(Convert.ToInt32(m_Kind))))
            {
                writer.WriteFieldBegin(BondDataType.BT_INT32, 2, Schema.Kind_meta);
                writer.WriteInt32((Int32)m_Kind);
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_INT32, 2, Schema.Kind_meta);
            }

            if (omitFields ||
                (m_RawContent != null))
            {
                writer.WriteFieldBegin(BondDataType.BT_STRING, 3, Schema.RawContent_meta);
                writer.WriteString(m_RawContent);
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_STRING, 3, Schema.RawContent_meta);
            }

            writer.WriteStructEnd(!isTopLevel);
        }

        #endregion
        #region Schema retrieval

        // Returns Microsoft.Bond schema for this type
        public virtual IBondSerializable GetSchema()
        {
 	    return GetRuntimeSchema();
        }

        private static volatile SchemaDef __schema;

        // Returns schema for this type
        public static SchemaDef GetRuntimeSchema()
        {
            if (__schema == null)
            {
                var schema = new SchemaDef();
                schema.root = GetTypeDef(schema);
                __schema = schema;
            }
            return __schema;
        }

        // Assembles type schema as a TypeDef populating any nested structures
        // needed in the schema.structs field
        static public TypeDef GetTypeDef(SchemaDef schema)
        {
            TypeDef typeDef = new TypeDef();
            typeDef.id = BondDataType.BT_STRUCT;
            typeDef.struct_def = GetStructDef(schema);
            return typeDef;
        }

        // Assembles struct schema as a StructDef populating any nested structures
        // needed and returns ordinal within the schema.structs field
        protected static UInt16 GetStructDef(SchemaDef schema)
        {
            UInt16 ordinal = 0;

            for (ordinal = 0; ordinal < schema.structs.Count; ordinal++)
            {
                if (schema.structs[ordinal].metadata.qualified_name == PII.__internal.sc_structQualifiedName)
                {
                    return ordinal;
                }
            }

            StructDef structDef = new StructDef();
            structDef.metadata.name = PII.__internal.sc_structName;
            structDef.metadata.qualified_name = PII.__internal.sc_structQualifiedName;
            schema.structs.Add(structDef);

            FieldDef field = new FieldDef();
            field.id = 1;
            field.metadata.name = "ScrubType";
            field.metadata.modifier = Modifier.Optional;
            field.metadata.default_value.nothing = false;
            field.metadata.default_value.int_value = Convert.ToInt64(PIIScrubber.NotSet);
            field.type.id = BondDataType.BT_INT32;
            structDef.fields.Add(field);

            field = new FieldDef();
            field.id = 2;
            field.metadata.name = "Kind";
            field.metadata.modifier = Modifier.Optional;
            field.metadata.default_value.nothing = false;
            field.metadata.default_value.int_value = Convert.ToInt64(PIIKind.NotSet);
            field.type.id = BondDataType.BT_INT32;
            structDef.fields.Add(field);

            field = new FieldDef();
            field.id = 3;
            field.metadata.name = "RawContent";
            field.metadata.modifier = Modifier.Optional;
            field.metadata.default_value.nothing = true;
            field.type.id = BondDataType.BT_STRING;
            structDef.fields.Add(field);

            return ordinal;
        }

        #endregion
        #region Compare

        public virtual bool MemberwiseCompare(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            PII that = obj as PII;

            if (that == null)
            {
                return false;
            }

            return this.MemberwiseCompare(that);
        }

        public bool MemberwiseCompare(PII other)
        {
            // Compute only quick comparison here.
            // Virtual functions have a cost and there is no need to make
            // an extra call if there are no extra fields or base class quick
            // comparison already failed.
            if (!MemberwiseCompareQuick(other))
            {
                return false;
            }

            return MemberwiseCompareDeep(other);
        }

        protected bool MemberwiseCompareQuick(PII that)
        {
            return true
                && this.ScrubType == that.ScrubType
                && this.Kind == that.Kind
                && (this.RawContent == null) == (that.RawContent == null) && (this.RawContent == null || this.RawContent.Length == that.RawContent.Length)
                ;
        }

        protected bool MemberwiseCompareDeep(PII that)
        {
            return this.RawContent == null || this.RawContent == that.RawContent;
        }

        #endregion

        #endregion

        #region ToString

        public override string ToString()
        {
            return ToString(false, '\n');
        }

        public string ToString(bool valuesOnly, char separator)
        {
            StringBuilder stringBuilder = new StringBuilder();

            if (!valuesOnly)
            {
                stringBuilder.AppendFormat("{0}{1}{2}{1}", base.ToString(), separator, PII.__internal.sc_structName);
            }

            string format = valuesOnly ? "{1}{2}" : "{0} = {1}{2}";

            stringBuilder.AppendFormat(format, PII.__internal.s_ScrubType, this.ScrubType, separator);
            stringBuilder.AppendFormat(format, PII.__internal.s_Kind, this.Kind, separator);
            stringBuilder.AppendFormat(format, PII.__internal.s_RawContent, this.RawContent, separator);

            return stringBuilder.ToString();
        }
        #endregion
    }
    #endregion
}
