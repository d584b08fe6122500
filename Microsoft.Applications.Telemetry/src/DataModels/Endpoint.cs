#pragma warning disable 415
#pragma warning disable 612

namespace Microsoft.Applications.Telemetry.DataModels
{
    using System;
    using System.IO;
    using System.CodeDom.Compiler;
    using Core = global::Microsoft.Bond;

    [GeneratedCode("bondc.exe", null)]
    
    public class Endpoint : Core.IBondSerializable, Core.IGenericSerializer
    {
        string m_EndpointValue;
        string m_EndpointType;
        string m_HashedEndpoint;
        private static volatile Core.SchemaDef __schema;

        public Endpoint(string endpointType, string endpointValue)
            : this()
        {
            if (string.IsNullOrWhiteSpace(endpointType)) { throw new System.ArgumentException("String value cannot be null or whitespace", "endpointType"); }
            if (string.IsNullOrWhiteSpace(endpointValue)) { throw new System.ArgumentException("String value cannot be null or whitespace", "endpointValue"); }
            this.EndpointType = endpointType;
            this.EndpointValue = endpointValue;
        }

        #region Properties
        public string EndpointValue
        {
            get
            {
                return m_EndpointValue;
            }
            set
            {
                m_EndpointValue = value;
            }
        }

        public string EndpointType
        {
            get
            {
                return m_EndpointType;
            }
            set
            {
                m_EndpointType = value;
            }
        }

        public string HashedEndpoint
        {
            get
            {
                return m_HashedEndpoint;
            }
            set
            {
                m_HashedEndpoint = value;
            }
        }
        #endregion

        static class Schema
        {
            public static readonly Core.Metadata meta = new Core.Metadata();
            public static readonly Core.Metadata EndpointValue_meta = new Core.Metadata();
            public static readonly Core.Metadata EndpointType_meta = new Core.Metadata();
            public static readonly Core.Metadata HashedEndpoint_meta = new Core.Metadata();

          
            
            static Schema()
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                sb.Append("Endpoint");
                meta.name = sb.ToString();
                
                meta.qualified_name = "Microsoft.Applications.Telemetry.DataModels" + "." + meta.name;

                EndpointValue_meta.name = "EndpointValue";
                EndpointValue_meta.modifier = Core.Modifier.Optional;
                
                EndpointType_meta.name = "EndpointType";
                EndpointType_meta.modifier = Core.Modifier.Optional;
                
                HashedEndpoint_meta.name = "HashedEndpoint";
                HashedEndpoint_meta.modifier = Core.Modifier.Optional;
                
            }
        }

        static class __internal
        { // constants to avoid retyping strings
            
            public const string s_EndpointValue = "EndpointValue";
            public const string s_EndpointType = "EndpointType";
            public const string s_HashedEndpoint = "HashedEndpoint";
            public static readonly string sc_structName = Schema.meta.name;
            public static readonly string sc_structQualifiedName = Schema.meta.qualified_name;
        }

        static class __ordinals
        { // constants for field ordinal values
            
            public const int EndpointValue = 1;
            public const int EndpointType = 2;
            public const int HashedEndpoint = 3;
        }

        public static string GetFullyQualifiedName()
        {
            return __internal.sc_structQualifiedName;
        }
        
        #region Constructors
        public Endpoint()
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
            
            this.m_EndpointValue = null;
            
            this.m_EndpointType = null;
            
            this.m_HashedEndpoint = null;

        }

        public virtual Core.IBondSerializable Clone()
        {
            var clone = new Endpoint();
            CopyTo(clone);
            return clone;
        }

        public void CopyTo(Endpoint that)
        {
            if (that == null)
            {
                throw new ArgumentNullException("that");
            }

            
            that.EndpointValue = EndpointValue;
            
            
            that.EndpointType = EndpointType;
            
            
            that.HashedEndpoint = HashedEndpoint;
            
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

            if (hasnoomittedfields || !reader.ReadFieldOmitted()) { EndpointValue = reader.ReadString(); }
            if (hasnoomittedfields || !reader.ReadFieldOmitted()) { EndpointType = reader.ReadString(); }
            if (hasnoomittedfields || !reader.ReadFieldOmitted()) { HashedEndpoint = reader.ReadString(); }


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
                    
                    case __ordinals.EndpointValue:
                        { EndpointValue = Core.ReadHelper.ReadString(reader, readType); }
                        break;
                        
                    
                    case __ordinals.EndpointType:
                        { EndpointType = Core.ReadHelper.ReadString(reader, readType); }
                        break;
                        
                    
                    case __ordinals.HashedEndpoint:
                        { HashedEndpoint = Core.ReadHelper.ReadString(reader, readType); }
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
            if (type == typeof(Endpoint))
            {
                Write(writer, true); 
            }
        }

        protected void WriteInternal(Core.IProtocolWriter writer, bool isTopLevel)
        {
            bool hasomittablefields = writer.MayOmitFields;

            writer.WriteStructBegin(Schema.meta, !isTopLevel, true);

            if (!hasomittablefields || m_EndpointValue != null) { writer.WriteFieldBegin(Core.BondDataType.BT_STRING, 1, Schema.EndpointValue_meta); writer.WriteString(m_EndpointValue); writer.WriteFieldEnd(); }
            else { writer.WriteFieldOmitted(Core.BondDataType.BT_STRING, 1, Schema.EndpointValue_meta); }
            if (!hasomittablefields || m_EndpointType != null) { writer.WriteFieldBegin(Core.BondDataType.BT_STRING, 2, Schema.EndpointType_meta); writer.WriteString(m_EndpointType); writer.WriteFieldEnd(); }
            else { writer.WriteFieldOmitted(Core.BondDataType.BT_STRING, 2, Schema.EndpointType_meta); }
            if (!hasomittablefields || m_HashedEndpoint != null) { writer.WriteFieldBegin(Core.BondDataType.BT_STRING, 3, Schema.HashedEndpoint_meta); writer.WriteString(m_HashedEndpoint); writer.WriteFieldEnd(); }
            else { writer.WriteFieldOmitted(Core.BondDataType.BT_STRING, 3, Schema.HashedEndpoint_meta); }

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
            fieldDef.metadata.name = "EndpointValue";
            fieldDef.metadata.modifier = Core.Modifier.Optional;   
            fieldDef.metadata.default_value.nothing = true;
            fieldDef.type.id = Core.BondDataType.BT_STRING;
            structDef.fields.Add(fieldDef);
            

            fieldDef = new Core.FieldDef();
            fieldDef.id = 2;
            fieldDef.metadata.name = "EndpointType";
            fieldDef.metadata.modifier = Core.Modifier.Optional;   
            fieldDef.metadata.default_value.nothing = true;
            fieldDef.type.id = Core.BondDataType.BT_STRING;
            structDef.fields.Add(fieldDef);
            

            fieldDef = new Core.FieldDef();
            fieldDef.id = 3;
            fieldDef.metadata.name = "HashedEndpoint";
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
            
            Endpoint that = obj as Endpoint;
            if (that == null)
            {
                return false;
            }
            return MemberwiseCompare(that);
        }

        public bool MemberwiseCompare(Endpoint other)
        {
            return MemberwiseCompareQuick(other) && MemberwiseCompareDeep(other);
        }

        protected bool MemberwiseCompareQuick(Endpoint that)
        {
            return true
                && EndpointValue == null == (that.EndpointValue == null) && (EndpointValue == null || EndpointValue.Length == that.EndpointValue.Length)
                && EndpointType == null == (that.EndpointType == null) && (EndpointType == null || EndpointType.Length == that.EndpointType.Length)
                && HashedEndpoint == null == (that.HashedEndpoint == null) && (HashedEndpoint == null || HashedEndpoint.Length == that.HashedEndpoint.Length)
                ;
        }

        protected bool MemberwiseCompareDeep(Endpoint that)
        {
            return true
                && (EndpointValue == null || EndpointValue == that.EndpointValue)
                && (EndpointType == null || EndpointType == that.EndpointType)
                && (HashedEndpoint == null || HashedEndpoint == that.HashedEndpoint)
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
            
            sb.AppendFormat(format, __internal.s_EndpointValue, EndpointValue, separator);
            sb.AppendFormat(format, __internal.s_EndpointType, EndpointType, separator);
            sb.AppendFormat(format, __internal.s_HashedEndpoint, HashedEndpoint, separator);

            return sb.ToString();
        }
#pragma warning restore 659
        
        #endregion

    }

} // Microsoft.Applications.Telemetry.DataModels
#pragma warning restore 612
#pragma warning restore 415
