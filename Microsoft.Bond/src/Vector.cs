using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace Microsoft.Bond
{
    [GeneratedCode("bondc.exe", null)]
    public class Vector<T, U> : IBondSerializable, IGenericSerializer
    {
        public List<T> value
        {
            get { return m_value; }
            set { m_value = value; }
        }
        private List<T> m_value;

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

        public Vector()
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
            if (m_value == null)
            {
                m_value = new List<T>();
            }
            else
            {
                m_value.Clear();
            }
        }

        /// <summary>
        /// Recursive explode
        /// </summary>
        /// <returns>new instance of this object with all values cloned</returns>
        public virtual IBondSerializable Clone()
        {
            var that = new Vector<T, U>();
            this.CopyTo(that);
            return that;
        }

        public void CopyTo(Vector<T, U> that)
        {
            if (that == null)
            {
                throw new ArgumentNullException("that");
            }

            if (this.value != null)
            {
                if (that.value == null)
                {
                    that.value = new List<T>();
                }
                else
                {
                    that.value.Clear();
                }

                foreach (var v in this.value)
                {
                    T elementValue = default(T);
                    elementValue = (T)GenericHelper.Clone(v);
                    that.value.Add(elementValue);


                }
            }
            else
            {
                that.value = null;
            }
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
                ReadField_impl_value(reader, BondDataType.BT_LIST);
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

            ReadHelper.ValidateType(typeInPayload, BondDataType.BT_LIST);
            BondDataType elementType_value;
            uint _value_size;

            reader.ReadContainerBegin(out _value_size, out elementType_value);
            {
                for (uint i = 0; i < _value_size; i++)
                {
                    T _value_element = default(T);
                    GenericHelper.Read<T>(ref _value_element, reader, elementType_value);

                    value.Add(_value_element);
                }
            }
            reader.ReadContainerEnd();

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
            if (type == typeof(Vector<T, U>))
            {
                this.Write(writer, true);
            }
        }

        protected void WriteInternal(IProtocolWriter writer, bool isTopLevel)
        {
            var omitFields = !writer.MayOmitFields;
            writer.WriteStructBegin(Schema.meta, !isTopLevel, isRoot: true);

            var _value_size = (uint)m_value.Count;
            if (omitFields || _value_size > 0)
            {

            writer.WriteFieldBegin(BondDataType.BT_LIST, __ordinals.value, Schema.value_meta);
            writer.WriteContainerBegin((uint)_value_size, GenericHelper.GetBondDataType(typeof(T)));
            for (int _value_element_index = 0; _value_element_index < _value_size; _value_element_index++)
            {

                GenericHelper.Write(writer, m_value[_value_element_index], typeof(T));

        }
            writer.WriteContainerEnd();

            writer.WriteFieldEnd();
            }
            else
            {
             writer.WriteFieldOmitted(BondDataType.BT_LIST, __ordinals.value, Schema.value_meta);
         
        }
            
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
            fieldDef.type.id = BondDataType.BT_LIST; fieldDef.type.element = new TypeDef(); fieldDef.type.element = GenericHelper.CreateTypeDef(schema, typeof(T)); structDef.fields.Add(fieldDef);

            return structIndex;
        }

        private static class Schema
        {
            public static readonly Metadata meta = new Metadata();

            public static readonly Metadata value_meta = new Metadata();

            static Schema()
            {
                var name = new StringBuilder();

                name.Append("Vector");
                name.Append("<");
                name.Append(GenericHelper.GetIdlTypeName(typeof(T)));
                name.Append("," + GenericHelper.GetIdlTypeName(typeof(U)));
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

            var other = obj as Vector<T, U>;
            if (other == null)
                return false;

            return MemberwiseCompare(other);
        }

        public bool MemberwiseCompare(Vector<T, U> other)
        {
            if (!MemberwiseCompareQuick(other))
                return false;

            return MemberwiseCompareDeep(other);
        }

        protected bool MemberwiseCompareQuick(Vector<T, U> that)
        {
            var ret = true;

            ret = ret && (this.value == null) == (that.value == null);
            ret = ret && (this.value == null || this.value.Count == that.value.Count);
    
            return ret;
        }


        protected bool MemberwiseCompareDeep(Vector<T, U> that)
        {
            var ret = true;

            if (ret && this.value != null && this.value.Count != 0)
            {

                var _this = this.value.GetEnumerator();
                var _that = that.value.GetEnumerator();

                while (_this.MoveNext() && _that.MoveNext())
                {
                    ret = ret && GenericHelper.Compare(_this.Current, _that.Current);
                    if (!ret) break;
                }

            }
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
            sb.AppendFormat(format, "value", DumpList<T>(value), separator);

            return sb.ToString();
        }

        private string DumpList<TItem>(IEnumerable<TItem> list)
        {
            if (list == null)
            {
                return "-";
            }
            StringBuilder sb = new StringBuilder();
            bool first = true;
            foreach (TItem v in list)
            {
                if (!first)
                {
                    sb.Append(';');
                }
                sb.Append(v.ToString());
                first = false;
            }
            return sb.ToString();
        }
    }
}
