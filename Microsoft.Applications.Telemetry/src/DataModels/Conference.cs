namespace Microsoft.Applications.Telemetry.DataModels
{
    using System;
    using System.Text;
    using System.IO;
    using System.CodeDom.Compiler;
    using Microsoft.Bond;
    using System.Diagnostics.CodeAnalysis;
    [GeneratedCode("bondc.exe", null)]
    public class Conference : Microsoft.Bond.IBondSerializable, Microsoft.Bond.IGenericSerializer
    {


        private string m_ConferenceUri;

        public string ConferenceUri
        {
            get { return m_ConferenceUri; }
            set { m_ConferenceUri = value; }
        }

        private string m_DomainName;

        public string DomainName
        {
            get { return m_DomainName; }
            set { m_DomainName = value; }
        }

        private string m_UriScheme;

        public string UriScheme
        {
            get { return m_UriScheme; }
            set { m_UriScheme = value; }
        }


        static volatile SchemaDef __schema;

        public static string GetFullyQualifiedName() { return __internal.sc_structQualifiedName; }
        public Conference()
        {
            Reset();
        }

        public virtual void Reset() { Reset(__internal.sc_structName, __internal.sc_structQualifiedName); }

        protected void Reset(string name, string qualifiedName) { ResetImpl(name, qualifiedName);}

        private void ResetImpl(string name, string qualifiedName)
        {
            m_ConferenceUri = null;
            m_DomainName = null;
            m_UriScheme = null;
        }

        public virtual IBondSerializable Clone()
        {
            Conference clone = new Conference();
            CopyTo(clone);
            return clone;
        }

        public void CopyTo(Conference that)
        {
            if (that == null)
            {
                throw new System.ArgumentNullException("that");
            }
            that.ConferenceUri = ConferenceUri;
            that.DomainName = DomainName;
            that.UriScheme = UriScheme;
        }

        public virtual void Unmarshal(Stream input)
        {
            Microsoft.Bond.Marshaler.Unmarshal(input, this);
        }

        public virtual void Unmarshal(Stream input, Microsoft.Bond.IBondSerializable schema)
        {
            Microsoft.Bond.Marshaler.Unmarshal(input, schema as SchemaDef, this);
        }

        public virtual void Read(IProtocolReader reader)
        {
            if (!reader.HasCapability(Protocol.Tagged))
            {
                ReadUntagged(reader);
                return;
            }
            if (reader.HasCapability(Protocol.Cloneable))
                reader = reader.Clone();
            bool isPartialStruct;
            Read(reader, out isPartialStruct);
            if (isPartialStruct)
                Microsoft.Bond.ReadHelper.SkipPartialStruct(reader);
        }

        public virtual void Read(IProtocolReader reader, Microsoft.Bond.IBondSerializable schema)
        {
            Read(Microsoft.Bond.ProtocolHelper.CreateReader(reader, schema));
        }

        protected void ReadUntagged(IProtocolReader reader)
        {
            bool detectDefaultFields = reader.HasCapability(Protocol.ReadFieldOmitted);

            Reset();

            reader.ReadStructBegin();
            if ((!detectDefaultFields || !reader.ReadFieldOmitted()))
                ConferenceUri = reader.ReadString();
            if ((!detectDefaultFields || !reader.ReadFieldOmitted()))
                DomainName = reader.ReadString();
            if ((!detectDefaultFields || !reader.ReadFieldOmitted()))
                UriScheme = reader.ReadString();
            reader.ReadStructEnd();
        }

        protected void Read(IProtocolReader reader, out bool isPartialStruct)
        {

            Reset();

            reader.ReadStructBegin(true);
            while (true)
            {
                BondDataType type = BondDataType.BT_STOP;
                ushort id = System.UInt16.MaxValue;
                reader.ReadFieldBegin(out type, out id);
                if (type == BondDataType.BT_STOP || type == BondDataType.BT_STOP_BASE)
                {
                    isPartialStruct = (type == BondDataType.BT_STOP_BASE);
                    break;
                }

                switch (id)
                {
                    case 1:
                        {
                            ConferenceUri = Microsoft.Bond.ReadHelper.ReadString(reader, type);
                        }
                        break;

                    case 2:
                        {
                            DomainName = Microsoft.Bond.ReadHelper.ReadString(reader, type);
                        }
                        break;

                    case 3:
                        {
                            UriScheme = Microsoft.Bond.ReadHelper.ReadString(reader, type);
                        }
                        break;

                    default:
                        reader.Skip(type);
                        break;
                }

                reader.ReadFieldEnd();
            }
            reader.ReadStructEnd();
        }

        public virtual void Marshal(IProtocolWriter writer)
        {
            Microsoft.Bond.Marshaler.Marshal(this, writer);
        }

        public virtual void Write(IProtocolWriter writer)
        {
            Write(writer, true);
        }

        public void Write(IProtocolWriter writer, bool isTopLevel)
        {
            if (isTopLevel)
            {
                IProtocolWriter pass0Writer = writer.GetPass0Writer();
                if (pass0Writer != null)
                {
                    WriteInternal(pass0Writer, isTopLevel);
                    WriteInternal(writer, isTopLevel);
                    writer.EndDoublePass();
                    return;
                }
            }
            WriteInternal(writer, isTopLevel);
        }

        public virtual void Write(IProtocolWriter writer, System.Type type)
        {
            if (type == typeof(Conference))
            {
                Write(writer, true);
            }
        }

        protected void WriteInternal(IProtocolWriter writer, bool isTopLevel)
        {
            var writingOptional = !writer.MayOmitFields;
            writer.WriteStructBegin(Schema.meta, !isTopLevel, true);
            if (writingOptional || m_ConferenceUri != null)
            {
                writer.WriteFieldBegin(BondDataType.BT_STRING, 1, Schema.ConferenceUri_meta);
                writer.WriteString(m_ConferenceUri);
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_STRING, 1, Schema.ConferenceUri_meta);
            }
            if (writingOptional || m_DomainName != null)
            {
                writer.WriteFieldBegin(BondDataType.BT_STRING, 2, Schema.DomainName_meta);
                writer.WriteString(m_DomainName);
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_STRING, 2, Schema.DomainName_meta);
            }
            if (writingOptional || m_UriScheme != null)
            {
                writer.WriteFieldBegin(BondDataType.BT_STRING, 3, Schema.UriScheme_meta);
                writer.WriteString(m_UriScheme);
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_STRING, 3, Schema.UriScheme_meta);
            }

            writer.WriteStructEnd(!isTopLevel);
        }

        public virtual IBondSerializable GetSchema()
        {
            return GetRuntimeSchema();
        }

        private static class Schema
        {
            public static readonly Metadata meta;

            public static readonly Metadata ConferenceUri_meta;

            public static readonly Metadata DomainName_meta;

            public static readonly Metadata UriScheme_meta;

            static Schema()
            {
                meta = new Metadata();
                ConferenceUri_meta = new Metadata();
                DomainName_meta = new Metadata();
                UriScheme_meta = new Metadata();

                StringBuilder sb = new StringBuilder();
                sb.Append("Conference");
                meta.name = sb.ToString();
                meta.qualified_name = "Microsoft.Applications.Telemetry.DataModels." + meta.name;
                ConferenceUri_meta.name = "ConferenceUri";
                ConferenceUri_meta.modifier = Modifier.Optional;
                DomainName_meta.name = "DomainName";
                DomainName_meta.modifier = Modifier.Optional;
                UriScheme_meta.name = "UriScheme";
                UriScheme_meta.modifier = Modifier.Optional;
            }
        }
        private static class __internal
        {

            public const string s_ConferenceUri = "ConferenceUri";

            public const string s_DomainName = "DomainName";

            public const string s_UriScheme = "UriScheme";

            public static readonly string sc_structName = Schema.meta.name;
            public static readonly string sc_structQualifiedName = Schema.meta.qualified_name;
        }
        private static class __ordinals
        {
            public const int ConferenceUri = 1;
            public const int DomainName = 2;
            public const int UriScheme = 3;
        }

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


        public static TypeDef GetTypeDef(SchemaDef schema)
        {
            return new TypeDef
            {
                id = BondDataType.BT_STRUCT,
                struct_def = GetStructDef(schema),
            };
        }

        protected static ushort GetStructDef(SchemaDef schema)
        {
            ushort i = 0;
            for (; i < schema.structs.Count; ++i)
            {
                if (schema.structs[i].metadata.qualified_name == __internal.sc_structQualifiedName)
                {
                    return i;
                }
            }
            var s = new StructDef();
            s.metadata.name = __internal.sc_structName;
            s.metadata.qualified_name = __internal.sc_structQualifiedName;
            schema.structs.Add(s);

            var fd = new FieldDef();
            fd.id = 1;
            fd.metadata.name = "ConferenceUri";
            fd.metadata.modifier = Modifier.Optional;
            fd.metadata.default_value.nothing = true;
            fd.type.id = BondDataType.BT_STRING;
            s.fields.Add(fd);

            fd = new FieldDef();
            fd.id = 2;
            fd.metadata.name = "DomainName";
            fd.metadata.modifier = Modifier.Optional;
            fd.metadata.default_value.nothing = true;
            fd.type.id = BondDataType.BT_STRING;
            s.fields.Add(fd);

            fd = new FieldDef();
            fd.id = 3;
            fd.metadata.name = "UriScheme";
            fd.metadata.modifier = Modifier.Optional;
            fd.metadata.default_value.nothing = true;
            fd.type.id = BondDataType.BT_STRING;
            s.fields.Add(fd);

            return i;
        }

        public virtual bool MemberwiseCompare(object obj)
        {
            if (obj == null) return false;
            var that = obj as global::Microsoft.Applications.Telemetry.DataModels.Conference;
            if (that == null)
                return false;
            return MemberwiseCompare(that);
        }

        public bool MemberwiseCompare(global::Microsoft.Applications.Telemetry.DataModels.Conference other)
        {
            if (!MemberwiseCompareQuick(other))
                return false;
            return MemberwiseCompareDeep(other);
        }

        protected bool MemberwiseCompareQuick(global::Microsoft.Applications.Telemetry.DataModels.Conference that)
        {
             return true
               && (this.ConferenceUri == null) == (that.ConferenceUri == null) && (this.ConferenceUri == null || (this.ConferenceUri.Length == that.ConferenceUri.Length))
               && (this.DomainName == null) == (that.DomainName == null) && (this.DomainName == null || (this.DomainName.Length == that.DomainName.Length))
               && (this.UriScheme == null) == (that.UriScheme == null) && (this.UriScheme == null || (this.UriScheme.Length == that.UriScheme.Length))
               ;
        }


        protected bool MemberwiseCompareDeep(global::Microsoft.Applications.Telemetry.DataModels.Conference that)
        {
            return true
               && (this.ConferenceUri == null || ((this.ConferenceUri == that.ConferenceUri)))
               && (this.DomainName == null || ((this.DomainName == that.DomainName)))
               && (this.UriScheme == null || ((this.UriScheme == that.UriScheme)))
               ;
        }


    #region ToString

        public override string ToString()
        {
            return ToString(false, '\n');
        }

        public string ToString(bool valuesOnly, char separator)
        {
            StringBuilder builder = new StringBuilder();
            if (!valuesOnly)
            {
                builder.AppendFormat("{0}{1}{2}{1}", base.ToString(), separator, __internal.sc_structName);
            }

            string format = valuesOnly ? "{1}{2}" : "{0} = {1}{2}";
            builder.AppendFormat(format, "ConferenceUri", ConferenceUri, separator);
            builder.AppendFormat(format, "DomainName", DomainName, separator);
            builder.AppendFormat(format, "UriScheme", UriScheme, separator);
            return builder.ToString();
        }
    #endregion
    }
}
