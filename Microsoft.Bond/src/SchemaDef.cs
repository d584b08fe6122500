#pragma warning disable

namespace Microsoft.Bond
{
    using System;
    using System.Collections.Generic;
    using System.IO;


    [System.CodeDom.Compiler.GeneratedCode("bondc.exe", null)]
    public class StructDef : global::Microsoft.Bond.IBondSerializable, global::Microsoft.Bond.IGenericSerializer
    {
        private global::Microsoft.Bond.Metadata m_metadata;
        private global::Microsoft.Bond.TypeDef m_base_def;
        private List<global::Microsoft.Bond.FieldDef> m_fields;
        private static volatile global::Microsoft.Bond.SchemaDef __schema;

        public global::Microsoft.Bond.Metadata metadata
        {
            get { return m_metadata; }
            set { m_metadata = value; }
        }

        public global::Microsoft.Bond.TypeDef base_def
        {
            get { return m_base_def; }
            set { m_base_def = value; }
        }

        public List<global::Microsoft.Bond.FieldDef> fields
        {
            get { return m_fields; }
            set { m_fields = value; }
        }

        private static class __ordinals
        {
            public const int metadata = 0;
            public const int base_def = 1;
            public const int fields = 2;
        }

        private static class __internal
        {
            public const string s_metadata = "metadata";
            public const string s_base_def = "base_def";
            public const string s_fields = "fields";

            public static readonly string sc_structName = global::Microsoft.Bond.StructDef.Schema.meta.name;
            public static readonly string sc_structQualifiedName = global::Microsoft.Bond.StructDef.Schema.meta.qualified_name;
        }

        public static string GetFullyQualifiedName()
        {
            return __internal.sc_structQualifiedName;
        }

        public StructDef()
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
            m_metadata = new global::Microsoft.Bond.Metadata();
            m_base_def = null;
            if (null == m_fields)
            {
                m_fields = new global::System.Collections.Generic.List<global::Microsoft.Bond.FieldDef>();
            }
            else
            {
                m_fields.Clear();
            }
        }

        public virtual global::Microsoft.Bond.IBondSerializable Clone()
        {
            var that = new global::Microsoft.Bond.StructDef();
            CopyTo(that);
            return that;
        }

        public void CopyTo(global::Microsoft.Bond.StructDef that)
        {
            if (null == that)
            {
                throw new global::System.ArgumentNullException("that");
            }

            that.metadata = (null != this.metadata) ? (global::Microsoft.Bond.Metadata)this.metadata.Clone() : null;
            that.base_def = (null != this.base_def) ? (global::Microsoft.Bond.TypeDef)this.base_def.Clone() : null;
            if (null != this.fields)
            {
                if (null != that.fields)
                {
                    that.fields.Clear();
                }
                else
                {
                    that.fields = new global::System.Collections.Generic.List<global::Microsoft.Bond.FieldDef>();
                }

                foreach (var el in this.fields)
                {
                    var el_copy = (global::Microsoft.Bond.FieldDef)null;
                    el_copy = ((null != el) ? (global::Microsoft.Bond.FieldDef)el.Clone() : null);
                    that.fields.Add(el_copy);
                }
            }
            else
            {
                that.fields = null;
            }
        }

        public virtual void Unmarshal(Stream input)
        {
            global::Microsoft.Bond.Marshaler.Unmarshal(input, this);
        }

        public virtual void Unmarshal(Stream input, global::Microsoft.Bond.IBondSerializable schema)
        {
            global::Microsoft.Bond.Marshaler.Unmarshal(input, schema as global::Microsoft.Bond.SchemaDef, this);
        }

        public virtual void Read(global::Microsoft.Bond.IProtocolReader reader)
        {
            if (!reader.HasCapability(global::Microsoft.Bond.Protocol.Tagged))
            {
                ReadUntagged(reader);
                return;
            }

            if (reader.HasCapability(global::Microsoft.Bond.Protocol.Cloneable))
            {
                reader = reader.Clone();
            }

            var isPartialStruct = false;
            Read(reader, out isPartialStruct);
            if (isPartialStruct)
            {
                global::Microsoft.Bond.ReadHelper.SkipPartialStruct(reader);
            }
        }

        public virtual void Read(global::Microsoft.Bond.IProtocolReader reader, global::Microsoft.Bond.IBondSerializable schema)
        {
            Read(global::Microsoft.Bond.ProtocolHelper.CreateReader(reader, schema));
        }

        protected void ReadUntagged(global::Microsoft.Bond.IProtocolReader reader)
        {
            var bReadFieldOmittedSupported = reader.HasCapability(global::Microsoft.Bond.Protocol.ReadFieldOmitted);

            Reset();
            reader.ReadStructBegin();

            if (!bReadFieldOmittedSupported || !reader.ReadFieldOmitted())
            {
                // field: metadata
                metadata.Read(reader);
            }

            if (!bReadFieldOmittedSupported || !reader.ReadFieldOmitted())
            {
                // field: base_def
                ReadField_impl_base_def(reader, global::Microsoft.Bond.BondDataType.BT_LIST);
            }

            if (!bReadFieldOmittedSupported || !reader.ReadFieldOmitted())
            {
                // field: fields
                ReadField_impl_fields(reader, global::Microsoft.Bond.BondDataType.BT_LIST);
            }

            reader.ReadStructEnd();
        }

        protected void Read(global::Microsoft.Bond.IProtocolReader reader, out bool isPartialStruct)
        {
            Reset();
            reader.ReadStructBegin(true);

            while (true)
            {
                var dataType = global::Microsoft.Bond.BondDataType.BT_STOP;
                var fieldId = (ushort)0xFFFF;
                reader.ReadFieldBegin(out dataType, out fieldId);

                if (global::Microsoft.Bond.BondDataType.BT_STOP == dataType ||
                    global::Microsoft.Bond.BondDataType.BT_STOP_BASE == dataType)
                {
                    isPartialStruct = global::Microsoft.Bond.BondDataType.BT_STOP_BASE == dataType;
                    break;
                }

                switch (fieldId)
                {
                    case __ordinals.metadata:
                        global::Microsoft.Bond.ReadHelper.ValidateType(dataType, global::Microsoft.Bond.BondDataType.BT_STRUCT);
                        metadata.Read(reader);
                        break;

                    case __ordinals.base_def:
                        ReadField_impl_base_def(reader, dataType);
                        break;

                    case __ordinals.fields:
                        ReadField_impl_fields(reader, dataType);
                        break;

                    default:
                        reader.Skip(dataType);
                        break;
                }

                reader.ReadFieldEnd();
            }

            reader.ReadStructEnd();
        }

        private void ReadField_impl_base_def(global::Microsoft.Bond.IProtocolReader reader, global::Microsoft.Bond.BondDataType typeInPayload)
        {
            global::Microsoft.Bond.ReadHelper.ValidateType(typeInPayload, global::Microsoft.Bond.BondDataType.BT_LIST);

            var elementType = global::Microsoft.Bond.BondDataType.BT_UNAVAILABLE;
            var size = (uint)0;
            reader.ReadContainerBegin(out size, out elementType);
            global::Microsoft.Bond.ReadHelper.ValidateType(elementType, global::Microsoft.Bond.BondDataType.BT_STRUCT);

            if (1 == size)
            {
                if (null == m_base_def)
                {
                    m_base_def = new global::Microsoft.Bond.TypeDef();
                }
                global::Microsoft.Bond.ReadHelper.ReadStruct(reader, m_base_def, elementType);
            }
            else if (0 != size)
            {
                throw new global::Microsoft.Bond.ProtocolException("Unexpected size for Nullable. Expecting size<=1, got size=" + size);
            }

            reader.ReadContainerEnd();
        }

        private void ReadField_impl_fields(global::Microsoft.Bond.IProtocolReader reader, global::Microsoft.Bond.BondDataType typeInPayload)
        {
            global::Microsoft.Bond.ReadHelper.ValidateType(typeInPayload, global::Microsoft.Bond.BondDataType.BT_LIST);

            var elementType = global::Microsoft.Bond.BondDataType.BT_UNAVAILABLE;
            var size = (uint)0;
            reader.ReadContainerBegin(out size, out elementType);
            global::Microsoft.Bond.ReadHelper.ValidateType(elementType, global::Microsoft.Bond.BondDataType.BT_STRUCT);

            for (var i = (uint)0; i < size; i++)
            {
                var field = new global::Microsoft.Bond.FieldDef();
                global::Microsoft.Bond.ReadHelper.ReadStruct(reader, field, elementType);
                m_fields.Add(field);
            }

            reader.ReadContainerEnd();
        }

        public virtual void Marshal(global::Microsoft.Bond.IProtocolWriter writer)
        {
            global::Microsoft.Bond.Marshaler.Marshal(this, writer);
        }

        public virtual void Write(global::Microsoft.Bond.IProtocolWriter writer)
        {
            Write(writer, true);
        }

        public void Write(global::Microsoft.Bond.IProtocolWriter writer, bool isTopLevel)
        {
            if (isTopLevel)
            {
                var pass0Writer = writer.GetPass0Writer();
                if (null != pass0Writer)
                {
                    WriteInternal(pass0Writer, isTopLevel);
                    WriteInternal(writer, isTopLevel);
                    writer.EndDoublePass();
                    return;
                }
            }

            WriteInternal(writer, isTopLevel);
        }

        public virtual void Write(global::Microsoft.Bond.IProtocolWriter writer, global::System.Type type)
        {
            if (type == typeof(global::Microsoft.Bond.StructDef))
            {
                Write(writer, true);
            }
        }

        protected void WriteInternal(global::Microsoft.Bond.IProtocolWriter writer, bool isTopLevel)
        {
            var bMayOmitFields = !writer.MayOmitFields;
            writer.WriteStructBegin(global::Microsoft.Bond.StructDef.Schema.meta, !isTopLevel, true);

            // field: metadata
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_STRUCT, 0, global::Microsoft.Bond.StructDef.Schema.metadata_meta);
            m_metadata.Write(writer, true);
            writer.WriteFieldEnd();

            // field: base_def
            var count_of_base_def = (null != m_base_def) ? 1 : 0;
            var size_of_base_def = (uint)count_of_base_def;
            if (bMayOmitFields || 0 != size_of_base_def)
            {
                writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_LIST, 1, global::Microsoft.Bond.StructDef.Schema.base_def_meta);
                writer.WriteContainerBegin(size_of_base_def, global::Microsoft.Bond.BondDataType.BT_STRUCT);
                if (0 != size_of_base_def)
                {
                    m_base_def.Write(writer, true);
                }
                writer.WriteContainerEnd();
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_LIST, 1, global::Microsoft.Bond.StructDef.Schema.base_def_meta);
            }

            // field: fields
            var count_of_fields = m_fields.Count;
            var size_of_fields = (uint)count_of_fields;
            if (bMayOmitFields || 0 != size_of_fields)
            {
                writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_LIST, 2, global::Microsoft.Bond.StructDef.Schema.fields_meta);
                writer.WriteContainerBegin(size_of_fields, global::Microsoft.Bond.BondDataType.BT_STRUCT);
                for (var i = 0; i < (int)size_of_fields; i++)
                {
                    m_fields[i].Write(writer, true);
                }
                writer.WriteContainerEnd();
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_LIST, 2, global::Microsoft.Bond.StructDef.Schema.fields_meta);
            }

            writer.WriteStructEnd(!isTopLevel);
        }

        public virtual global::Microsoft.Bond.IBondSerializable GetSchema()
        {
            return GetRuntimeSchema();
        }

        public static global::Microsoft.Bond.SchemaDef GetRuntimeSchema()
        {
            if (__schema == null)
            {
                var schema = new global::Microsoft.Bond.SchemaDef();
                schema.root = GetTypeDef(schema);
                __schema = schema;
            }
            return __schema;
        }

        public static global::Microsoft.Bond.TypeDef GetTypeDef(global::Microsoft.Bond.SchemaDef schema)
        {
            return new global::Microsoft.Bond.TypeDef
            {
                id = global::Microsoft.Bond.BondDataType.BT_STRUCT,
                struct_def = GetStructDef(schema)
            };
        }

        protected static ushort GetStructDef(global::Microsoft.Bond.SchemaDef schema)
        {
            const string scc_structName = "StructDef";
            const string scc_structQualifiedName = "Microsoft.Bond.StructDef";

            ushort index = 0;
            for (; index < schema.structs.Count; ++index)
            {
                if (schema.structs[index].metadata.qualified_name == scc_structQualifiedName)
                {
                    return index;
                }
            }

            var structDef = new global::Microsoft.Bond.StructDef();
            structDef.metadata.name = scc_structName;
            structDef.metadata.qualified_name = scc_structQualifiedName;

            schema.structs.Add(structDef);

            var fieldDef = new global::Microsoft.Bond.FieldDef();
            fieldDef.id = 0;
            fieldDef.metadata.name = "metadata";
            fieldDef.metadata.modifier = global::Microsoft.Bond.Modifier.Optional;
            fieldDef.metadata.default_value.nothing = false;
            fieldDef.type = global::Microsoft.Bond.Metadata.GetTypeDef(schema);
            structDef.fields.Add(fieldDef);
            fieldDef = new global::Microsoft.Bond.FieldDef();
            fieldDef.id = 1;
            fieldDef.metadata.name = "base_def";
            fieldDef.metadata.modifier = global::Microsoft.Bond.Modifier.Optional;
            fieldDef.metadata.default_value.nothing = false;
            fieldDef.type.id = global::Microsoft.Bond.BondDataType.BT_LIST;
            fieldDef.type.element = new global::Microsoft.Bond.TypeDef();
            fieldDef.type.element = global::Microsoft.Bond.TypeDef.GetTypeDef(schema);
            structDef.fields.Add(fieldDef);
            fieldDef = new global::Microsoft.Bond.FieldDef();
            fieldDef.id = 2;
            fieldDef.metadata.name = "fields";
            fieldDef.metadata.modifier = global::Microsoft.Bond.Modifier.Optional;
            fieldDef.metadata.default_value.nothing = false;
            fieldDef.type.id = global::Microsoft.Bond.BondDataType.BT_LIST;
            fieldDef.type.element = new global::Microsoft.Bond.TypeDef();
            fieldDef.type.element = global::Microsoft.Bond.FieldDef.GetTypeDef(schema);
            structDef.fields.Add(fieldDef);

            return index;
        }

        public virtual bool MemberwiseCompare(object obj)
        {
            if (null == obj)
            {
                return false;
            }

            var that = obj as global::Microsoft.Bond.StructDef;
            if (null == that)
            {
                return false;
            }

            return (MemberwiseCompare(that));
        }

        public bool MemberwiseCompare(global::Microsoft.Bond.StructDef other)
        {
            if (!MemberwiseCompareQuick(other))
            {
                return false;
            }

            return MemberwiseCompareDeep(other);
        }

        protected bool MemberwiseCompareQuick(global::Microsoft.Bond.StructDef that)
        {
            var bEquals = true;

            bEquals = bEquals && ((null != this.base_def) == (null != that.base_def));
            bEquals = bEquals && ((null != this.fields) == (null != that.fields));
            bEquals = bEquals && ((null == this.fields) || (this.fields.Count == that.fields.Count));

            return bEquals;
        }

        protected bool MemberwiseCompareDeep(global::Microsoft.Bond.StructDef that)
        {
            var bEquals = true;

            bEquals = bEquals && ((null == this.metadata) || (this.metadata.MemberwiseCompare(that.metadata)));
            bEquals = bEquals && ((null != this.base_def) == (null != that.base_def));
            if (bEquals && (null != this.base_def))
            {
                bEquals = bEquals && ((null == this.base_def) || (this.base_def.MemberwiseCompare(that.base_def)));
            }
            if (bEquals && (null != this.fields))
            {
                if (0 != this.fields.Count)
                {
                    var thisIterator = this.fields.GetEnumerator();
                    var thatIterator = that.fields.GetEnumerator();
                    while (thisIterator.MoveNext() && thatIterator.MoveNext())
                    {
                        bEquals = bEquals && ((null != thisIterator.Current) == (null != thatIterator.Current));
                        bEquals = bEquals && ((null == thisIterator.Current) || (thisIterator.Current.MemberwiseCompare(thatIterator.Current)));
                        if (!bEquals)
                        {
                            break;
                        }
                    }
                }
            }

            return bEquals;
        }

        public override string ToString()
        {
            return ToString(false, '\n');
        }

        public string ToString(bool valuesOnly, char separator)
        {
            var buffer = new global::System.Text.StringBuilder();

            if (!valuesOnly)
            {
                buffer.AppendFormat("{0}{1}{2}{1}", base.ToString(), separator, __internal.sc_structName);
            }

            var format = valuesOnly ? "{1}{2}" : "{0} = {1}{2}";

            buffer.AppendFormat(format, "metadata", this.metadata, separator);
            buffer.AppendFormat(format, "base_def", this.base_def, separator);
            buffer.AppendFormat(format, "fields", DumpList(this.fields), separator);

            return buffer.ToString();
        }

        private string DumpList<T_DumpList_Type>(System.Collections.Generic.IEnumerable<T_DumpList_Type> list)
        {
            if (list == null)
            {
                return "-";
            }

            var buffer = new System.Text.StringBuilder();
            var first = true;
            foreach (var val in list)
            {
                if (!first)
                {
                    buffer.Append(';');
                }
                buffer.Append(val.ToString());
                first = false;
            }
            return buffer.ToString();
        }

        private static class Schema
        {
            public static readonly global::Microsoft.Bond.Metadata meta;
            public static readonly global::Microsoft.Bond.Metadata metadata_meta;
            public static readonly global::Microsoft.Bond.Metadata base_def_meta;
            public static readonly global::Microsoft.Bond.Metadata fields_meta;

            static Schema()
            {
                meta = new global::Microsoft.Bond.Metadata();
                metadata_meta = new global::Microsoft.Bond.Metadata();
                base_def_meta = new global::Microsoft.Bond.Metadata();
                fields_meta = new global::Microsoft.Bond.Metadata();
                var sb_structName = new global::System.Text.StringBuilder();
                sb_structName.Append("StructDef");
                meta.name = sb_structName.ToString();
                meta.qualified_name = "Microsoft.Bond." + meta.name;
                metadata_meta.name = "metadata";
                metadata_meta.modifier = global::Microsoft.Bond.Modifier.Optional;
                base_def_meta.name = "base_def";
                base_def_meta.modifier = global::Microsoft.Bond.Modifier.Optional;
                fields_meta.name = "fields";
                fields_meta.modifier = global::Microsoft.Bond.Modifier.Optional;
            }
        }
    }


    [System.CodeDom.Compiler.GeneratedCode("bondc.exe", null)]
    public class SchemaDef : global::Microsoft.Bond.IBondSerializable, global::Microsoft.Bond.IGenericSerializer
    {
        private List<global::Microsoft.Bond.StructDef> m_structs;
        private global::Microsoft.Bond.TypeDef m_root;
        private static volatile global::Microsoft.Bond.SchemaDef __schema;

        public List<global::Microsoft.Bond.StructDef> structs
        {
            get { return m_structs; }
            set { m_structs = value; }
        }

        public global::Microsoft.Bond.TypeDef root
        {
            get { return m_root; }
            set { m_root = value; }
        }

        private static class __ordinals
        {
            public const int structs = 0;
            public const int root = 1;
        }

        private static class __internal
        {
            public const string s_structs = "structs";
            public const string s_root = "root";

            public static readonly string sc_structName = global::Microsoft.Bond.SchemaDef.Schema.meta.name;
            public static readonly string sc_structQualifiedName = global::Microsoft.Bond.SchemaDef.Schema.meta.qualified_name;
        }

        public static string GetFullyQualifiedName()
        {
            return __internal.sc_structQualifiedName;
        }

        public SchemaDef()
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
            if (null == m_structs)
            {
                m_structs = new global::System.Collections.Generic.List<global::Microsoft.Bond.StructDef>();
            }
            else
            {
                m_structs.Clear();
            }
            m_root = new global::Microsoft.Bond.TypeDef();
        }

        public virtual global::Microsoft.Bond.IBondSerializable Clone()
        {
            var that = new global::Microsoft.Bond.SchemaDef();
            CopyTo(that);
            return that;
        }

        public void CopyTo(global::Microsoft.Bond.SchemaDef that)
        {
            if (null == that)
            {
                throw new global::System.ArgumentNullException("that");
            }

            if (null != this.structs)
            {
                if (null != that.structs)
                {
                    that.structs.Clear();
                }
                else
                {
                    that.structs = new global::System.Collections.Generic.List<global::Microsoft.Bond.StructDef>();
                }

                foreach (var el in this.structs)
                {
                    var el_copy = (global::Microsoft.Bond.StructDef)null;
                    el_copy = ((null != el) ? (global::Microsoft.Bond.StructDef)el.Clone() : null);
                    that.structs.Add(el_copy);
                }
            }
            else
            {
                that.structs = null;
            }
            that.root = (null != this.root) ? (global::Microsoft.Bond.TypeDef)this.root.Clone() : null;
        }

        public virtual void Unmarshal(Stream input)
        {
            global::Microsoft.Bond.Marshaler.Unmarshal(input, this);
        }

        public virtual void Unmarshal(Stream input, global::Microsoft.Bond.IBondSerializable schema)
        {
            global::Microsoft.Bond.Marshaler.Unmarshal(input, schema as global::Microsoft.Bond.SchemaDef, this);
        }

        public virtual void Read(global::Microsoft.Bond.IProtocolReader reader)
        {
            if (!reader.HasCapability(global::Microsoft.Bond.Protocol.Tagged))
            {
                ReadUntagged(reader);
                return;
            }

            if (reader.HasCapability(global::Microsoft.Bond.Protocol.Cloneable))
            {
                reader = reader.Clone();
            }

            var isPartialStruct = false;
            Read(reader, out isPartialStruct);
            if (isPartialStruct)
            {
                global::Microsoft.Bond.ReadHelper.SkipPartialStruct(reader);
            }
        }

        public virtual void Read(global::Microsoft.Bond.IProtocolReader reader, global::Microsoft.Bond.IBondSerializable schema)
        {
            Read(global::Microsoft.Bond.ProtocolHelper.CreateReader(reader, schema));
        }

        protected void ReadUntagged(global::Microsoft.Bond.IProtocolReader reader)
        {
            var bReadFieldOmittedSupported = reader.HasCapability(global::Microsoft.Bond.Protocol.ReadFieldOmitted);

            Reset();
            reader.ReadStructBegin();

            if (!bReadFieldOmittedSupported || !reader.ReadFieldOmitted())
            {
                // field: structs
                ReadField_impl_structs(reader, global::Microsoft.Bond.BondDataType.BT_LIST);
            }

            if (!bReadFieldOmittedSupported || !reader.ReadFieldOmitted())
            {
                // field: root
                root.Read(reader);
            }

            reader.ReadStructEnd();
        }

        protected void Read(global::Microsoft.Bond.IProtocolReader reader, out bool isPartialStruct)
        {
            Reset();
            reader.ReadStructBegin(true);

            while (true)
            {
                var dataType = global::Microsoft.Bond.BondDataType.BT_STOP;
                var fieldId = (ushort)0xFFFF;
                reader.ReadFieldBegin(out dataType, out fieldId);

                if (global::Microsoft.Bond.BondDataType.BT_STOP == dataType ||
                    global::Microsoft.Bond.BondDataType.BT_STOP_BASE == dataType)
                {
                    isPartialStruct = global::Microsoft.Bond.BondDataType.BT_STOP_BASE == dataType;
                    break;
                }

                switch (fieldId)
                {
                    case __ordinals.structs:
                        ReadField_impl_structs(reader, dataType);
                        break;

                    case __ordinals.root:
                        global::Microsoft.Bond.ReadHelper.ValidateType(dataType, global::Microsoft.Bond.BondDataType.BT_STRUCT);
                        root.Read(reader);
                        break;

                    default:
                        reader.Skip(dataType);
                        break;
                }

                reader.ReadFieldEnd();
            }

            reader.ReadStructEnd();
        }

        private void ReadField_impl_structs(global::Microsoft.Bond.IProtocolReader reader, global::Microsoft.Bond.BondDataType typeInPayload)
        {
            global::Microsoft.Bond.ReadHelper.ValidateType(typeInPayload, global::Microsoft.Bond.BondDataType.BT_LIST);

            var elementType = global::Microsoft.Bond.BondDataType.BT_UNAVAILABLE;
            var size = (uint)0;
            reader.ReadContainerBegin(out size, out elementType);
            global::Microsoft.Bond.ReadHelper.ValidateType(elementType, global::Microsoft.Bond.BondDataType.BT_STRUCT);

            for (var i = (uint)0; i < size; i++)
            {
                var element = new global::Microsoft.Bond.StructDef();
                global::Microsoft.Bond.ReadHelper.ReadStruct(reader, element, elementType);
                m_structs.Add(element);
            }

            reader.ReadContainerEnd();
        }

        public virtual void Marshal(global::Microsoft.Bond.IProtocolWriter writer)
        {
            global::Microsoft.Bond.Marshaler.Marshal(this, writer);
        }

        public virtual void Write(global::Microsoft.Bond.IProtocolWriter writer)
        {
            Write(writer, true);
        }

        public void Write(global::Microsoft.Bond.IProtocolWriter writer, bool isTopLevel)
        {
            if (isTopLevel)
            {
                var pass0Writer = writer.GetPass0Writer();
                if (null != pass0Writer)
                {
                    WriteInternal(pass0Writer, isTopLevel);
                    WriteInternal(writer, isTopLevel);
                    writer.EndDoublePass();
                    return;
                }
            }

            WriteInternal(writer, isTopLevel);
        }

        public virtual void Write(global::Microsoft.Bond.IProtocolWriter writer, global::System.Type type)
        {
            if (type == typeof(global::Microsoft.Bond.SchemaDef))
            {
                Write(writer, true);
            }
        }

        protected void WriteInternal(global::Microsoft.Bond.IProtocolWriter writer, bool isTopLevel)
        {
            var bMayOmitFields = !writer.MayOmitFields;
            writer.WriteStructBegin(global::Microsoft.Bond.SchemaDef.Schema.meta, !isTopLevel, true);

            // field: structs
            var size_of_structs = (uint)m_structs.Count;
            if (bMayOmitFields || 0 != size_of_structs)
            {
                writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_LIST, 0, global::Microsoft.Bond.SchemaDef.Schema.structs_meta);
                writer.WriteContainerBegin(size_of_structs, global::Microsoft.Bond.BondDataType.BT_STRUCT);
                for (var i = 0; i < (int)size_of_structs; i++)
                {
                    m_structs[i].Write(writer, true);
                }
                writer.WriteContainerEnd();
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_LIST, 0, global::Microsoft.Bond.SchemaDef.Schema.structs_meta);
            }

            // field: root
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_STRUCT, 1, global::Microsoft.Bond.SchemaDef.Schema.root_meta);
            m_root.Write(writer, true);
            writer.WriteFieldEnd();

            writer.WriteStructEnd(!isTopLevel);
        }

        public virtual global::Microsoft.Bond.IBondSerializable GetSchema()
        {
            return GetRuntimeSchema();
        }

        public static global::Microsoft.Bond.SchemaDef GetRuntimeSchema()
        {
            if (__schema == null)
            {
                var schema = new global::Microsoft.Bond.SchemaDef();
                schema.root = GetTypeDef(schema);
                __schema = schema;
            }
            return __schema;
        }

        public static global::Microsoft.Bond.TypeDef GetTypeDef(global::Microsoft.Bond.SchemaDef schema)
        {
            return new global::Microsoft.Bond.TypeDef
            {
                id = global::Microsoft.Bond.BondDataType.BT_STRUCT,
                struct_def = GetStructDef(schema)
            };
        }

        protected static ushort GetStructDef(global::Microsoft.Bond.SchemaDef schema)
        {
            const string scc_structName = "SchemaDef";
            const string scc_structQualifiedName = "Microsoft.Bond.SchemaDef";

            ushort index = 0;
            for (; index < schema.structs.Count; ++index)
            {
                if (schema.structs[index].metadata.qualified_name == scc_structQualifiedName)
                {
                    return index;
                }
            }

            var structDef = new global::Microsoft.Bond.StructDef();
            structDef.metadata.name = scc_structName;
            structDef.metadata.qualified_name = scc_structQualifiedName;

            schema.structs.Add(structDef);

            var fieldDef = new global::Microsoft.Bond.FieldDef();
            fieldDef.id = 0;
            fieldDef.metadata.name = "structs";
            fieldDef.metadata.modifier = global::Microsoft.Bond.Modifier.Optional;
            fieldDef.metadata.default_value.nothing = false;
            fieldDef.type.id = global::Microsoft.Bond.BondDataType.BT_LIST;
            fieldDef.type.element = new global::Microsoft.Bond.TypeDef();
            fieldDef.type.element = global::Microsoft.Bond.StructDef.GetTypeDef(schema);
            structDef.fields.Add(fieldDef);
            fieldDef = new global::Microsoft.Bond.FieldDef();
            fieldDef.id = 1;
            fieldDef.metadata.name = "root";
            fieldDef.metadata.modifier = global::Microsoft.Bond.Modifier.Optional;
            fieldDef.metadata.default_value.nothing = false;
            fieldDef.type = global::Microsoft.Bond.TypeDef.GetTypeDef(schema);
            structDef.fields.Add(fieldDef);

            return index;
        }

        public virtual bool MemberwiseCompare(object obj)
        {
            if (null == obj)
            {
                return false;
            }

            var that = obj as global::Microsoft.Bond.SchemaDef;
            if (null == that)
            {
                return false;
            }

            return (MemberwiseCompare(that));
        }

        public bool MemberwiseCompare(global::Microsoft.Bond.SchemaDef other)
        {
            if (!MemberwiseCompareQuick(other))
            {
                return false;
            }

            return MemberwiseCompareDeep(other);
        }

        protected bool MemberwiseCompareQuick(global::Microsoft.Bond.SchemaDef that)
        {
            var bEquals = true;

            bEquals = bEquals && ((null != this.structs) == (null != that.structs));
            bEquals = bEquals && ((null == this.structs) || (this.structs.Count == that.structs.Count));

            return bEquals;
        }

        protected bool MemberwiseCompareDeep(global::Microsoft.Bond.SchemaDef that)
        {
            var bEquals = true;

            if (bEquals && (null != this.structs))
            {
                if (0 != this.structs.Count)
                {
                    var thisIterator = this.structs.GetEnumerator();
                    var thatIterator = that.structs.GetEnumerator();
                    while (thisIterator.MoveNext() && thatIterator.MoveNext())
                    {
                        bEquals = bEquals && ((null != thisIterator.Current) == (null != thatIterator.Current));
                        bEquals = bEquals && ((null == thisIterator.Current) || (thisIterator.Current.MemberwiseCompare(thatIterator.Current)));
                        if (!bEquals)
                        {
                            break;
                        }
                    }
                }
            }
            bEquals = bEquals && ((null == this.root) || (this.root.MemberwiseCompare(that.root)));

            return bEquals;
        }

        public override string ToString()
        {
            return ToString(false, '\n');
        }

        public string ToString(bool valuesOnly, char separator)
        {
            var buffer = new global::System.Text.StringBuilder();

            if (!valuesOnly)
            {
                buffer.AppendFormat("{0}{1}{2}{1}", base.ToString(), separator, __internal.sc_structName);
            }

            var format = valuesOnly ? "{1}{2}" : "{0} = {1}{2}";

            buffer.AppendFormat(format, "structs", DumpList(this.structs), separator);
            buffer.AppendFormat(format, "root", this.root, separator);

            return buffer.ToString();
        }

        private string DumpList<T_DumpList_Type>(System.Collections.Generic.IEnumerable<T_DumpList_Type> list)
        {
            if (list == null)
            {
                return "-";
            }

            var buffer = new System.Text.StringBuilder();
            var first = true;
            foreach (var val in list)
            {
                if (!first)
                {
                    buffer.Append(';');
                }
                buffer.Append(val.ToString());
                first = false;
            }
            return buffer.ToString();
        }

        private static class Schema
        {
            public static readonly global::Microsoft.Bond.Metadata meta;
            public static readonly global::Microsoft.Bond.Metadata structs_meta;
            public static readonly global::Microsoft.Bond.Metadata root_meta;

            static Schema()
            {
                meta = new global::Microsoft.Bond.Metadata();
                structs_meta = new global::Microsoft.Bond.Metadata();
                root_meta = new global::Microsoft.Bond.Metadata();
                var sb_structName = new global::System.Text.StringBuilder();
                sb_structName.Append("SchemaDef");
                meta.name = sb_structName.ToString();
                meta.qualified_name = "Microsoft.Bond." + meta.name;
                structs_meta.name = "structs";
                structs_meta.modifier = global::Microsoft.Bond.Modifier.Optional;
                root_meta.name = "root";
                root_meta.modifier = global::Microsoft.Bond.Modifier.Optional;
            }
        }
    }
}
#pragma warning restore
