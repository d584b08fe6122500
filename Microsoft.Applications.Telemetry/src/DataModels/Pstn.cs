#pragma warning disable 415
#pragma warning disable 612

namespace Microsoft.Applications.Telemetry.DataModels
{
    using System;
    using System.IO;
    using System.CodeDom.Compiler;
    using Core = global::Microsoft.Bond;

    [GeneratedCode("bondc.exe", null)]
    
    public class Pstn : Core.IBondSerializable, Core.IGenericSerializer
    {
        string m_PstnNumber;
        string m_HashedPstn;
        private static volatile Core.SchemaDef __schema;

        public Pstn(string pstnNumber)
        {
            if (string.IsNullOrWhiteSpace(pstnNumber)) { throw new System.ArgumentException("String value cannot be null or whitespace", "pstnNumber"); }
            this.PstnNumber = pstnNumber;
        }

        #region Properties
        public string PstnNumber
        {
            get
            {
                return m_PstnNumber;
            }
            set
            {
                m_PstnNumber = value;
            }
        }

        public string HashedPstn
        {
            get
            {
                return m_HashedPstn;
            }
            set
            {
                m_HashedPstn = value;
            }
        }
        #endregion

        static class Schema
        {
            public static readonly Core.Metadata meta = new Core.Metadata();
            public static readonly Core.Metadata PstnNumber_meta = new Core.Metadata();
            public static readonly Core.Metadata HashedPstn_meta = new Core.Metadata();

          
            
            static Schema()
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                sb.Append("Pstn");
                meta.name = sb.ToString();
                
                meta.qualified_name = "Microsoft.Applications.Telemetry.DataModels" + "." + meta.name;

                PstnNumber_meta.name = "PstnNumber";
                PstnNumber_meta.modifier = Core.Modifier.Optional;
                
                HashedPstn_meta.name = "HashedPstn";
                HashedPstn_meta.modifier = Core.Modifier.Optional;
                
            }
        }

        static class __internal
        { // constants to avoid retyping strings
            
            public const string s_PstnNumber = "PstnNumber";
            public const string s_HashedPstn = "HashedPstn";
            public static readonly string sc_structName = Schema.meta.name;
            public static readonly string sc_structQualifiedName = Schema.meta.qualified_name;
        }

        static class __ordinals
        { // constants for field ordinal values
            
            public const int PstnNumber = 1;
            public const int HashedPstn = 2;
        }

        public static string GetFullyQualifiedName()
        {
            return __internal.sc_structQualifiedName;
        }
        
        #region Constructors
        public Pstn()
        {
            Reset();
        }
        #endregion

        #region Methods
        public virtual void Reset()
        {
            this.Reset(__internal.sc_structName, __internal.sc_structQualifiedName);
        }

        // generic version to be used by generic serializer
        protected void Reset(string name, string qualifiedName)
        {
            ResetImpl(name, qualifiedName);
        }

        private void ResetImpl(string name, string qualifiedName)
        {
            
            this.m_PstnNumber = null;
            
            this.m_HashedPstn = null;

        }

        public virtual Core.IBondSerializable Clone()
        {
            var clone = new Pstn();
            CopyTo(clone);
            return clone;
        }

        public void CopyTo(Pstn that)
        {
            if (that == null)
            {
                throw new ArgumentNullException("that");
            }

            
            that.PstnNumber = PstnNumber;
            
            
            that.HashedPstn = HashedPstn;
            
        }
        
        
        public virtual void Unmarshal(System.IO.Stream input)
        {
            Core.Marshaler.Unmarshal(input, this);
        }

        public virtual void Unmarshal(System.IO.Stream input, Core.IBondSerializable schema)
        {
            Core.Marshaler.Unmarshal(input, schema as Core.SchemaDef, this);
        }
        

        public virtual void Read(Core.IProtocolReader reader)
        {
            if (!reader.HasCapability(Core.Protocol.Tagged))
            {
                ReadUntagged(reader);
            }
            else
            {
                if (reader.HasCapability(Core.Protocol.Cloneable))
                {
                    reader = reader.Clone();
                }

                bool isPartialStruct;
                Read(reader, out isPartialStruct);

                if (isPartialStruct)
                {
                    Core.ReadHelper.SkipPartialStruct(reader);
                }
            }
            
        }

        public virtual void Read(Core.IProtocolReader reader, Core.IBondSerializable schema)
        {
            Read(Core.ProtocolHelper.CreateReader(reader, schema));
        }

        protected void ReadUntagged(Core.IProtocolReader reader)
        {
            bool hasnoomittedfields = !reader.HasCapability(Core.Protocol.ReadFieldOmitted);
            Reset();
            reader.ReadStructBegin();

            if (hasnoomittedfields || !reader.ReadFieldOmitted()) { PstnNumber = reader.ReadString(); }
            if (hasnoomittedfields || !reader.ReadFieldOmitted()) { HashedPstn = reader.ReadString(); }


            reader.ReadStructEnd();
        }

        protected void Read(Core.IProtocolReader reader, out bool isPartialStruct)
        {
            Reset();
            reader.ReadStructBegin(true);

            while (true)
            {
                Core.BondDataType readType = Core.BondDataType.BT_STOP;
                ushort id = ushort.MaxValue;
                reader.ReadFieldBegin(out readType, out id);
                if (readType == Core.BondDataType.BT_STOP || readType == Core.BondDataType.BT_STOP_BASE)
                {
                    isPartialStruct = readType == Core.BondDataType.BT_STOP_BASE;
                    break;
                }
                switch (id)
                {
                    
                    case __ordinals.PstnNumber:
                        { PstnNumber = Core.ReadHelper.ReadString(reader, readType); }
                        break;
                        
                    
                    case __ordinals.HashedPstn:
                        { HashedPstn = Core.ReadHelper.ReadString(reader, readType); }
                        break;
                        
                    default:
                        reader.Skip(readType);
                        break;
                }
                reader.ReadFieldEnd();
            }

            reader.ReadStructEnd();
        }

        public virtual void Marshal(Core.IProtocolWriter writer)
        {
            Core.Marshaler.Marshal(this, writer);
        }
        

        public virtual void Write(Core.IProtocolWriter writer)
        {
            Write(writer, true);
        }

        public void Write(Core.IProtocolWriter writer, bool isTopLevel)
        {
            Core.IProtocolWriter pass0writer;
            if (isTopLevel && null != (pass0writer = writer.GetPass0Writer()))
            {
                // fixup buffering pass if this was our responsibility
                WriteInternal(pass0writer, isTopLevel);
                WriteInternal(writer, isTopLevel);
                writer.EndDoublePass();
            }
            else
            {
                WriteInternal(writer, isTopLevel);
            }
        }

        public virtual void Write(Core.IProtocolWriter writer, Type type)
        {
            if (type == typeof(Pstn))
            {
                Write(writer, true); 
            }
        }

        protected void WriteInternal(Core.IProtocolWriter writer, bool isTopLevel)
        {
            bool hasomittablefields = writer.MayOmitFields;

            writer.WriteStructBegin(Schema.meta, !isTopLevel, true);

            if (!hasomittablefields || m_PstnNumber != null) { writer.WriteFieldBegin(Core.BondDataType.BT_STRING, 1, Schema.PstnNumber_meta); writer.WriteString(m_PstnNumber); writer.WriteFieldEnd(); }
            else { writer.WriteFieldOmitted(Core.BondDataType.BT_STRING, 1, Schema.PstnNumber_meta); }
            if (!hasomittablefields || m_HashedPstn != null) { writer.WriteFieldBegin(Core.BondDataType.BT_STRING, 2, Schema.HashedPstn_meta); writer.WriteString(m_HashedPstn); writer.WriteFieldEnd(); }
            else { writer.WriteFieldOmitted(Core.BondDataType.BT_STRING, 2, Schema.HashedPstn_meta); }

            writer.WriteStructEnd(!isTopLevel);
        }
        
        public virtual Core.IBondSerializable GetSchema()
        {
            return GetRuntimeSchema();
        }
        
        public static Core.SchemaDef GetRuntimeSchema()
        {
            if (__schema == null)
            {
                var s = new Core.SchemaDef();
                s.root = GetTypeDef(s);
                
                __schema = s;
            }
            return __schema;
        }

        public static Core.TypeDef GetTypeDef(Core.SchemaDef schema)
        {
            return new Core.TypeDef
            {
                id = Core.BondDataType.BT_STRUCT,
                struct_def = GetStructDef(schema)
            };
        }

        protected static ushort GetStructDef(Core.SchemaDef schema)
        {
            for (ushort i = 0; i < schema.structs.Count; i++)
            {
                if (schema.structs[i].metadata.qualified_name == __internal.sc_structQualifiedName)
                {
                    return i;
                }
            }
            
            var structDef = new Core.StructDef();
            structDef.metadata.name = __internal.sc_structName;
            structDef.metadata.qualified_name = __internal.sc_structQualifiedName;
            
            schema.structs.Add(structDef);

            var fieldDef = new Core.FieldDef();
            
            fieldDef.id = 1;
            fieldDef.metadata.name = "PstnNumber";
            fieldDef.metadata.modifier = Core.Modifier.Optional;   
            fieldDef.metadata.default_value.nothing = true;
            fieldDef.type.id = Core.BondDataType.BT_STRING;
            structDef.fields.Add(fieldDef);
            

            fieldDef = new Core.FieldDef();
            fieldDef.id = 2;
            fieldDef.metadata.name = "HashedPstn";
            fieldDef.metadata.modifier = Core.Modifier.Optional;   
            fieldDef.metadata.default_value.nothing = true;
            fieldDef.type.id = Core.BondDataType.BT_STRING;
            structDef.fields.Add(fieldDef);
            

            return (ushort)(schema.structs.Count - 1);
        }

        

        public virtual bool MemberwiseCompare(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            
            Pstn that = obj as Pstn;
            if (that == null)
            {
                return false;
            }
            return MemberwiseCompare(that);
        }

        public bool MemberwiseCompare(Pstn other)
        {
            return MemberwiseCompareQuick(other) && MemberwiseCompareDeep(other);
        }

        protected bool MemberwiseCompareQuick(Pstn that)
        {
            return true
                && PstnNumber == null == (that.PstnNumber == null) && (PstnNumber == null || PstnNumber.Length == that.PstnNumber.Length)
                && HashedPstn == null == (that.HashedPstn == null) && (HashedPstn == null || HashedPstn.Length == that.HashedPstn.Length)
                ;
        }

        protected bool MemberwiseCompareDeep(Pstn that)
        {
            return true
                && (PstnNumber == null || PstnNumber == that.PstnNumber)
                && (HashedPstn == null || HashedPstn == that.HashedPstn)
                ;
        }
        
#pragma warning disable 659
        public override string ToString()
        {
            return ToString(false, '\n');
        }

        public string ToString(bool valuesOnly, char separator)
        {
            var sb = new System.Text.StringBuilder();

            if (!valuesOnly)
            {
                sb.AppendFormat("{0}{1}{2}{1}", base.ToString(), separator, __internal.sc_structName);
            }
            string format = valuesOnly ? "{1}{2}" : "{0} = {1}{2}";
            
            sb.AppendFormat(format, __internal.s_PstnNumber, PstnNumber, separator);
            sb.AppendFormat(format, __internal.s_HashedPstn, HashedPstn, separator);

            return sb.ToString();
        }
#pragma warning restore 659
        
        #endregion

    }

} // Microsoft.Applications.Telemetry.DataModels
#pragma warning restore 612
#pragma warning restore 415
