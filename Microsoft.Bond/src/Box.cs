using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace Microsoft.Bond
{
    [GeneratedCode("bondc.exe", null)]
    public class Box<T> : IBondSerializable, IGenericSerializer
    {
        public T value
        {
            get { return m_value; }
            set { m_value = value; }
        }
        T m_value;

        private static volatile SchemaDef __schema;

        private static class __ordinals
        {
            public const int value = 0;
        }

        private static class __internal
        {
            public const string s_value = "value";
            public static readonly string sc_structName = Schema.meta.name;
            public static readonly string sc_structQualifiedName = Schema.meta.qualified_name;
        }

        /// <summary>
        /// Gets the fully qualified name in the namespace
        /// </summary>
        /// <returns>the fully qualified name</returns>
        public static string GetFullyQualifiedName()
        {
            return __internal.sc_structQualifiedName;
        }

        public Box()
        {
            Reset();
        }

        public virtual void Reset()
        {
            Reset(__internal.sc_structName, __internal.sc_structQualifiedName);
        }

        protected void Reset(string name, string qualifiedName)
        {
            ResetImpl(name, qualifiedName);
        }

        private void ResetImpl(string name, string qualifiedName)
        {
            m_value = GenericHelper.Create<T>();
        }

        /// <summary>
        /// Recursive explode
        /// </summary>
        /// <returns>new instance of this object with all values cloned</returns>
        public virtual IBondSerializable Clone()
        {
            var that = new Box<T>();
            this.CopyTo(that);
            return that;
        }

        public void CopyTo(Box<T> that)
        {
            if (that == null)
            {
                throw new ArgumentNullException("that");
            }

            that.value = (T)GenericHelper.Clone(value);
        }

        public virtual void Unmarshal(System.IO.Stream input)
        {
            Marshaler.Unmarshal(input, this);
        }

        public virtual void Unmarshal(System.IO.Stream input, IBondSerializable schema)
        {
            Marshaler.Unmarshal(input, schema as SchemaDef, this);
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
                ReadHelper.SkipPartialStruct(reader);
        }

        public virtual void Read(IProtocolReader reader, IBondSerializable schema)
        {
            this.Read(ProtocolHelper.CreateReader(reader, schema)); 
        }

        protected void ReadUntagged(IProtocolReader reader)
        {
            var readFieldOmittedAllowed = reader.HasCapability(Protocol.ReadFieldOmitted);
            Reset();

            reader.ReadStructBegin();

            if (!readFieldOmittedAllowed || !reader.ReadFieldOmitted())
            {
                ReadField_impl_value(reader, GenericHelper.GetBondDataType(typeof(T)));
            }            

            reader.ReadStructEnd();
        }

        protected void Read(IProtocolReader reader, out bool isPartialStruct)
        {
            Reset();
            var type = BondDataType.BT_UNAVAILABLE;
            reader.ReadStructBegin(true);
            for (; ; )
            {
                // read field header
                ushort id;
                reader.ReadFieldBegin(out type, out id);


                var typeInPayload = type;

                if (type == BondDataType.BT_STOP || type == BondDataType.BT_STOP_BASE)
                {
                    isPartialStruct = type == BondDataType.BT_STOP_BASE;
                    break;
                }
                switch (id)
                {
                    case __ordinals.value:
                        ReadField_impl_value(reader, typeInPayload);
                        break;


                    default: reader.Skip(typeInPayload); break;
                }
                reader.ReadFieldEnd();
            }
            reader.ReadStructEnd();
        }

        private void ReadField_impl_value(IProtocolReader reader, BondDataType typeInPayload)
        {
            GenericHelper.Read<T>(ref m_value, reader, typeInPayload);
        }

        public virtual void Marshal(IProtocolWriter writer)
        {
            Marshaler.Marshal(this, writer);
        }

        public virtual void Write(IProtocolWriter writer)
        {
            this.Write(writer, true);
        }

        public void Write(IProtocolWriter writer, bool isTopLevel)
        {
            if (isTopLevel)
            {
                var pass0Writer = writer.GetPass0Writer();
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

        public virtual void Write(IProtocolWriter writer, Type type)
        {
            if (type == typeof(Box<T>))
            {
                this.Write(writer, true);
            }
        }

        protected void WriteInternal(IProtocolWriter writer, bool isTopLevel)
        {
            var omitFields = writer.MayOmitFields;
            writer.WriteStructBegin(Schema.meta, !isTopLevel, isRoot: true);

            
            GenericHelper.WriteField(writer, __ordinals.value, Schema.value_meta, m_value, typeof(T));
            
            writer.WriteStructEnd(!isTopLevel);
        }


        public virtual IBondSerializable GetSchema()
        {
            return GetRuntimeSchema();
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
            return new TypeDef { id = BondDataType.BT_STRUCT, struct_def = GetStructDef(schema) };
        }

        protected static UInt16 GetStructDef(SchemaDef schema)
        {
            for (UInt16 i = 0; i < schema.structs.Count; i++)
            {
                if (schema.structs[i].metadata.qualified_name == __internal.sc_structQualifiedName)
                    return i;
            }

            var structDef = new StructDef();
            structDef.metadata.name = __internal.sc_structName;
            structDef.metadata.qualified_name = __internal.sc_structQualifiedName;
            var structIndex = (UInt16)schema.structs.Count;
            schema.structs.Add(structDef);

            var fieldDef = new FieldDef();
            fieldDef.id = 0;
            fieldDef.metadata.name = "value";
            fieldDef.metadata.modifier = Modifier.Optional;
            fieldDef.metadata.default_value.nothing = false;
            fieldDef.type = GenericHelper.CreateTypeDef(schema, typeof(T)); structDef.fields.Add(fieldDef);

            return structIndex;
        }

        private static class Schema
        {
            public static readonly Metadata meta = new Metadata();

            public static readonly Metadata value_meta = new Metadata();

            static Schema()
            {
                var name = new StringBuilder();

                name.Append("Box");
                name.Append("<");
                name.Append(GenericHelper.GetIdlTypeName(typeof(T)));
                name.Append(">");  

                meta.name = name.ToString();
                meta.qualified_name = "Microsoft.Bond." + meta.name;

                value_meta.name = "value"; value_meta.modifier = Modifier.Optional;
            }

        }

        public virtual bool MemberwiseCompare(object obj)
        {
            if (obj == null)
                return false;

            var other = obj as Box<T>;
            if (other == null)
                return false;

            return MemberwiseCompare(other);
        }

        public bool MemberwiseCompare(Box<T> other)
        {
            if (!MemberwiseCompareQuick(other))
                return false;

            return MemberwiseCompareDeep(other);
        }

        protected bool MemberwiseCompareQuick(Box<T> that)
        {
            var ret = true;

            ret = ret && GenericHelper.Compare(this.value, that.value);
    
            return ret;
        }


        protected bool MemberwiseCompareDeep(Box<T> that)
        {
            var ret = true;

            return ret;
        }

        public override string ToString()
        {
            return ToString(false, '\n');
        }

        public string ToString(bool valuesOnly, char separator)
        {
            var sb = new StringBuilder();
            if (!valuesOnly)
            {
                sb.AppendFormat("{0}{1}{2}{1}", base.ToString(), separator, __internal.sc_structName);
            }

            string format = valuesOnly ? "{1}{2}" : "{0} = {1}{2}";
            sb.AppendFormat(format, "value", value, separator);

            return sb.ToString();
        }
    }
}
