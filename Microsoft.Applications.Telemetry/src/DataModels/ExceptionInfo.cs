namespace Microsoft.Applications.Telemetry.DataModels
{
    using System;
    using System.Text;
    using System.IO;
    using System.CodeDom.Compiler;
    using Microsoft.Bond;
    using System.Diagnostics.CodeAnalysis;
    [GeneratedCode("bondc.exe", null)]
    public class ExceptionInfo : Microsoft.Bond.IBondSerializable, Microsoft.Bond.IGenericSerializer
    {


        private string m_Type;

        public string Type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        private string m_Message;

        public string Message
        {
            get { return m_Message; }
            set { m_Message = value; }
        }

        private string m_FullInfo;

        public string FullInfo
        {
            get { return m_FullInfo; }
            set { m_FullInfo = value; }
        }


        static volatile SchemaDef __schema;

        public static string GetFullyQualifiedName() { return __internal.sc_structQualifiedName; }
        public ExceptionInfo()
        {
            Reset();
        }

        public virtual void Reset() { Reset(__internal.sc_structName, __internal.sc_structQualifiedName); }

        protected void Reset(string name, string qualifiedName) { ResetImpl(name, qualifiedName);}

        private void ResetImpl(string name, string qualifiedName)
        {
            m_Type = null;
            m_Message = null;
            m_FullInfo = null;
        }

        public virtual IBondSerializable Clone()
        {
            ExceptionInfo clone = new ExceptionInfo();
            CopyTo(clone);
            return clone;
        }

        public void CopyTo(ExceptionInfo that)
        {
            if (that == null)
            {
                throw new System.ArgumentNullException("that");
            }
            that.Type = Type;
            that.Message = Message;
            that.FullInfo = FullInfo;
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
                Type = reader.ReadString();
            if ((!detectDefaultFields || !reader.ReadFieldOmitted()))
                Message = reader.ReadString();
            if ((!detectDefaultFields || !reader.ReadFieldOmitted()))
                FullInfo = reader.ReadString();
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
                            Type = Microsoft.Bond.ReadHelper.ReadString(reader, type);
                        }
                        break;

                    case 2:
                        {
                            Message = Microsoft.Bond.ReadHelper.ReadString(reader, type);
                        }
                        break;

                    case 3:
                        {
                            FullInfo = Microsoft.Bond.ReadHelper.ReadString(reader, type);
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
            if (type == typeof(ExceptionInfo))
            {
                Write(writer, true);
            }
        }

        protected void WriteInternal(IProtocolWriter writer, bool isTopLevel)
        {
            var writingOptional = !writer.MayOmitFields;
            writer.WriteStructBegin(Schema.meta, !isTopLevel, true);
            if (writingOptional || m_Type != null)
            {
                writer.WriteFieldBegin(BondDataType.BT_STRING, 1, Schema.Type_meta);
                writer.WriteString(m_Type);
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_STRING, 1, Schema.Type_meta);
            }
            if (writingOptional || m_Message != null)
            {
                writer.WriteFieldBegin(BondDataType.BT_STRING, 2, Schema.Message_meta);
                writer.WriteString(m_Message);
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_STRING, 2, Schema.Message_meta);
            }
            if (writingOptional || m_FullInfo != null)
            {
                writer.WriteFieldBegin(BondDataType.BT_STRING, 3, Schema.FullInfo_meta);
                writer.WriteString(m_FullInfo);
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_STRING, 3, Schema.FullInfo_meta);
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

            public static readonly Metadata Type_meta;

            public static readonly Metadata Message_meta;

            public static readonly Metadata FullInfo_meta;

            static Schema()
            {
                meta = new Metadata();
                Type_meta = new Metadata();
                Message_meta = new Metadata();
                FullInfo_meta = new Metadata();

                StringBuilder sb = new StringBuilder();
                sb.Append("ExceptionInfo");
                meta.name = sb.ToString();
                meta.qualified_name = "Microsoft.Applications.Telemetry.DataModels." + meta.name;
                Type_meta.name = "Type";
                Type_meta.modifier = Modifier.Optional;
                Message_meta.name = "Message";
                Message_meta.modifier = Modifier.Optional;
                FullInfo_meta.name = "FullInfo";
                FullInfo_meta.modifier = Modifier.Optional;
            }
        }
        private static class __internal
        {

            public const string s_Type = "Type";

            public const string s_Message = "Message";

            public const string s_FullInfo = "FullInfo";

            public static readonly string sc_structName = Schema.meta.name;
            public static readonly string sc_structQualifiedName = Schema.meta.qualified_name;
        }
        private static class __ordinals
        {
            public const int Type = 1;
            public const int Message = 2;
            public const int FullInfo = 3;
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
            fd.metadata.name = "Type";
            fd.metadata.modifier = Modifier.Optional;
            fd.metadata.default_value.nothing = true;
            fd.type.id = BondDataType.BT_STRING;
            s.fields.Add(fd);

            fd = new FieldDef();
            fd.id = 2;
            fd.metadata.name = "Message";
            fd.metadata.modifier = Modifier.Optional;
            fd.metadata.default_value.nothing = true;
            fd.type.id = BondDataType.BT_STRING;
            s.fields.Add(fd);

            fd = new FieldDef();
            fd.id = 3;
            fd.metadata.name = "FullInfo";
            fd.metadata.modifier = Modifier.Optional;
            fd.metadata.default_value.nothing = true;
            fd.type.id = BondDataType.BT_STRING;
            s.fields.Add(fd);

            return i;
        }

        public virtual bool MemberwiseCompare(object obj)
        {
            if (obj == null) return false;
            var that = obj as global::Microsoft.Applications.Telemetry.DataModels.ExceptionInfo;
            if (that == null)
                return false;
            return MemberwiseCompare(that);
        }

        public bool MemberwiseCompare(global::Microsoft.Applications.Telemetry.DataModels.ExceptionInfo other)
        {
            if (!MemberwiseCompareQuick(other))
                return false;
            return MemberwiseCompareDeep(other);
        }

        protected bool MemberwiseCompareQuick(global::Microsoft.Applications.Telemetry.DataModels.ExceptionInfo that)
        {
             return true
               && (this.Type == null) == (that.Type == null) && (this.Type == null || (this.Type.Length == that.Type.Length))
               && (this.Message == null) == (that.Message == null) && (this.Message == null || (this.Message.Length == that.Message.Length))
               && (this.FullInfo == null) == (that.FullInfo == null) && (this.FullInfo == null || (this.FullInfo.Length == that.FullInfo.Length))
               ;
        }


        protected bool MemberwiseCompareDeep(global::Microsoft.Applications.Telemetry.DataModels.ExceptionInfo that)
        {
            return true
               && (this.Type == null || ((this.Type == that.Type)))
               && (this.Message == null || ((this.Message == that.Message)))
               && (this.FullInfo == null || ((this.FullInfo == that.FullInfo)))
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
            builder.AppendFormat(format, "Type", Type, separator);
            builder.AppendFormat(format, "Message", Message, separator);
            builder.AppendFormat(format, "FullInfo", FullInfo, separator);
            return builder.ToString();
        }
    #endregion
    }
}
