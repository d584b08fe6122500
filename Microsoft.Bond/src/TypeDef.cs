namespace Microsoft.Bond
{
	using System;
	using System.CodeDom.Compiler;

    [GeneratedCode("bondc.exe", null)]
    public class TypeDef : IBondSerializable, IGenericSerializer
    {
        private BondDataType m_id;

        public BondDataType id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        private ushort m_struct_def;

        public ushort struct_def
        {
            get { return m_struct_def; }
            set { m_struct_def = value; }
        }

        private TypeDef m_element;

        public TypeDef element
        {
            get { return m_element; }
            set { m_element = value; }
        }

        private TypeDef m_key;

        public TypeDef key
        {
            get { return m_key; }
            set { m_key = value; }
        }

        private bool m_bonded_type;

        public bool bonded_type
        {
            get { return m_bonded_type; }
            set { m_bonded_type = value; }
        }

        public static string GetFullyQualifiedName()
        {
            return __internal.sc_structQualifiedName;
        }

        public TypeDef()
        {
            Reset();
        }

        public virtual void Reset()
        {
            Reset(__internal.sc_structName, __internal.sc_structQualifiedName);
        }

        protected void Reset(System.String name, System.String qualifiedName)
        {
            ResetImpl(name, qualifiedName);
        }

        private void ResetImpl(System.String name, System.String qualifiedName)
        {
            m_id = BondDataType.BT_STRUCT;
            m_struct_def = default(System.UInt16);
            m_element = null;
            m_key = null;
            m_bonded_type = default(System.Boolean);
        }

        public virtual IBondSerializable Clone()
        {
            TypeDef that = new TypeDef();

            CopyTo(that);

            return that;
        }

        public void CopyTo(TypeDef that)
        {
            if (that == null)
            {
                throw new System.ArgumentNullException("that");
            }

            that.id = this.id;
            that.struct_def = this.struct_def;
            that.element = (this.element == null) ? null : (TypeDef)this.element.Clone();
            that.key = (this.key == null) ? null : (TypeDef)this.key.Clone();
            that.bonded_type = this.bonded_type;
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
            }
            else
            {
                // Ensure multiple-pass reads do not cause adverse mutations 
                if (reader.HasCapability(Protocol.Cloneable))
                {
                    reader = reader.Clone();
                }

                bool isPartialStruct;
                Read(reader, out isPartialStruct);

                if (isPartialStruct)
                {
                    ReadHelper.SkipPartialStruct(reader);
                }
            }
        }

        public virtual void Read(IProtocolReader reader, IBondSerializable schema)
        {
            Read(ProtocolHelper.CreateReader(reader, schema));
        }

        protected void ReadUntagged(IProtocolReader reader)
        {
            var omitFields = reader.HasCapability(Protocol.ReadFieldOmitted);

            Reset();
            reader.ReadStructBegin();

            if (!omitFields || !reader.ReadFieldOmitted())
            {
                m_id = (BondDataType)reader.ReadInt32();
            }

            if (!omitFields || !reader.ReadFieldOmitted())
            {
                m_struct_def = reader.ReadUInt16();
            }

            if (!omitFields || !reader.ReadFieldOmitted())
            {
                this.ReadField_impl_element(reader, BondDataType.BT_LIST);
            }

            if (!omitFields || !reader.ReadFieldOmitted())
            {
                this.ReadField_impl_key(reader, BondDataType.BT_LIST);
            }

            if (!omitFields || !reader.ReadFieldOmitted())
            {
                m_bonded_type = reader.ReadBool();
            }

            reader.ReadStructEnd();
        }

        protected void Read(IProtocolReader reader, out bool isPartialStruct)
        {
            Reset();
            reader.ReadStructBegin(isRoot: true);

            while (true)
            {
                var type = default(BondDataType);
                var id = default(UInt16);

                reader.ReadFieldBegin(out type, out id);

                if (type == BondDataType.BT_STOP || type == BondDataType.BT_STOP_BASE)
                {
                    isPartialStruct = type == BondDataType.BT_STOP_BASE;
                    break;
                }

                switch (id)
                {
                case 0:
                    m_id = (BondDataType)ReadHelper.ReadInt32(reader, type);
                    break;
                case 1:
                    m_struct_def = ReadHelper.ReadUInt16(reader, type);
                    break;
                case 2:
                    this.ReadField_impl_element(reader, type);
                    break;
                case 3:
                    this.ReadField_impl_key(reader, type);
                    break;
                case 4:
                    m_bonded_type = ReadHelper.ReadBool(reader, type);
                    break;
                default:
                    reader.Skip(type);
                    break;
                }

                reader.ReadFieldEnd();
            }

            reader.ReadStructEnd();
        }

        private void ReadField_impl_element(IProtocolReader reader, BondDataType typeInPayload)
        {
            ReadHelper.ValidateType(typeInPayload, BondDataType.BT_LIST);

            BondDataType elementType;
            uint size;

            reader.ReadContainerBegin(out size, out elementType);
            ReadHelper.ValidateType(elementType, BondDataType.BT_STRUCT);

            if (size == 1)
            {
                if (m_element == null)
                {
                    m_element = new TypeDef();
                }

                ReadHelper.ReadStruct(reader, m_element, elementType);
            }
            else if (size != 0)
            {
                throw new ProtocolException("Unexpected size for Nullable. Expecting size<=1, got size=" + size);
            }

            reader.ReadContainerEnd();
        }

        private void ReadField_impl_key(IProtocolReader reader, BondDataType typeInPayload)
        {
            ReadHelper.ValidateType(typeInPayload, BondDataType.BT_LIST);

            BondDataType elementType;
            uint size;

            reader.ReadContainerBegin(out size, out elementType);
            ReadHelper.ValidateType(elementType, BondDataType.BT_STRUCT);

            if (size == 1)
            {
                if (m_key == null)
                {
                    m_key = new TypeDef();
                }

                ReadHelper.ReadStruct(reader, m_key, elementType);
            }
            else if (size != 0)
            {
                throw new ProtocolException("Unexpected size for Nullable. Expecting size<=1, got size=" + size);
            }

            reader.ReadContainerEnd();
        }

        public virtual void Marshal(IProtocolWriter writer)
        {
            Marshaler.Marshal(this, writer);
        }

        public virtual void Write(IProtocolWriter writer)
        {
            Write(writer, isTopLevel: true);
        }

        public void Write(IProtocolWriter writer, System.Boolean isTopLevel)
        {
            if (isTopLevel)
            {
                // If a double-pass protocol is in use, initiate and iterate over the alternate passes
                var pass0 = writer.GetPass0Writer();

                if (pass0 != null)
                {
                    WriteInternal(pass0, isTopLevel);
                    WriteInternal(writer, isTopLevel);
                    writer.EndDoublePass();
                    return;
                }
            }

            WriteInternal(writer, isTopLevel);
        }

        public virtual void Write(IProtocolWriter writer, System.Type type)
        {
            if ((object)type == (object)typeof(TypeDef))
            {
                Write(writer, isTopLevel: true);
            }
        }

        protected void WriteInternal(IProtocolWriter writer, System.Boolean isTopLevel)
        {
            var omitFields = !writer.MayOmitFields;

            writer.WriteStructBegin(Schema.meta, isBase: !isTopLevel, isRoot: true);

            if (omitFields || !Schema.id_meta.default_value.Equals(Convert.ToInt32(m_id)))
            {
                writer.WriteFieldBegin(BondDataType.BT_INT32, 0, Schema.id_meta);
                writer.WriteInt32((System.Int32)m_id);
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_INT32, 0, Schema.id_meta);
            }

            if (omitFields || !Schema.struct_def_meta.default_value.Equals(m_struct_def))
            {
                writer.WriteFieldBegin(BondDataType.BT_UINT16, 1, Schema.struct_def_meta);
                writer.WriteUInt16(m_struct_def);
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_UINT16, 1, Schema.struct_def_meta);
            }

            var elementValue = (m_element == null) ? (uint)0 : (uint)1;

            if (omitFields || elementValue != 0)
            {
                writer.WriteFieldBegin(BondDataType.BT_LIST, 2, Schema.element_meta);
                writer.WriteContainerBegin(elementValue, BondDataType.BT_STRUCT);

                if (elementValue != 0)
                {
                    m_element.Write(writer, isTopLevel: true);
                }

                writer.WriteContainerEnd();
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_LIST, 2, Schema.element_meta);
            }

            var keyValue = (m_key == null) ? (uint)0 : (uint)1;

            if (omitFields || keyValue != 0)
            {
                writer.WriteFieldBegin(BondDataType.BT_LIST, 3, Schema.key_meta);
                writer.WriteContainerBegin(keyValue, BondDataType.BT_STRUCT);

                if (keyValue != 0)
                {
                    m_key.Write(writer, isTopLevel: true);
                }

                writer.WriteContainerEnd();
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_LIST, 3, Schema.key_meta);
            }

            if (omitFields || !Schema.bonded_type_meta.default_value.Equals(m_bonded_type))
            {
                writer.WriteFieldBegin(BondDataType.BT_BOOL, 4, Schema.bonded_type_meta);
                writer.WriteBool(m_bonded_type);
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_BOOL, 4, Schema.bonded_type_meta);
            }

            writer.WriteStructEnd(isBase: !isTopLevel);
        }

        public virtual IBondSerializable GetSchema()
        {
            return GetRuntimeSchema();
        }

        private static volatile SchemaDef __schema;
        public static SchemaDef GetRuntimeSchema()
        {
            if (TypeDef.__schema == null)
            {
                var schema = new SchemaDef();
                schema.root = GetTypeDef(schema);
                TypeDef.__schema = schema;
            }

            return TypeDef.__schema;
        }

        public static TypeDef GetTypeDef(SchemaDef schema)
        {
            return new TypeDef
            {
                id = BondDataType.BT_STRUCT,
                struct_def = GetStructDef(schema)
            };
        }

        protected static UInt16 GetStructDef(SchemaDef schema)
        {
            var id = (ushort)0;

            for (; id < schema.structs.Count; ++id)
            {
                if (schema.structs[id].metadata.qualified_name == __internal.sc_structQualifiedName)
                {
                    return id;
                }
            }

            var structDef = new StructDef();
            structDef.metadata.name = __internal.sc_structName;
            structDef.metadata.qualified_name = __internal.sc_structQualifiedName;
            schema.structs.Add(structDef);

            var field_0 = new FieldDef();
            field_0.id = 0;
            field_0.metadata.name = "id";
            field_0.metadata.modifier = Modifier.Optional;
            field_0.metadata.default_value.nothing = false;
            field_0.metadata.default_value.int_value = Convert.ToInt64(BondDataType.BT_STRUCT);
            field_0.type.id = BondDataType.BT_INT32;
            structDef.fields.Add(field_0);

            var field_1 = new FieldDef();
            field_1.id = 1;
            field_1.metadata.name = "struct_def";
            field_1.metadata.modifier = Modifier.Optional;
            field_1.metadata.default_value.nothing = false;
            field_1.metadata.default_value.uint_value = 0;
            field_1.type.id = BondDataType.BT_UINT16;
            structDef.fields.Add(field_1);

            var field_2 = new FieldDef();
            field_2.id = 2;
            field_2.metadata.name = "element";
            field_2.metadata.modifier = Modifier.Optional;
            field_2.metadata.default_value.nothing = false;
            field_2.type.id = BondDataType.BT_LIST;
            field_2.type.element = new TypeDef();
            field_2.type.element = GetTypeDef(schema);
            structDef.fields.Add(field_2);

            var field_3 = new FieldDef();
            field_3.id = 3;
            field_3.metadata.name = "key";
            field_3.metadata.modifier = Modifier.Optional;
            field_3.metadata.default_value.nothing = false;
            field_3.type.id = BondDataType.BT_LIST;
            field_3.type.element = new TypeDef();
            field_3.type.element = GetTypeDef(schema);
            structDef.fields.Add(field_3);

            var field_4 = new FieldDef();
            field_4.id = 4;
            field_4.metadata.name = "bonded_type";
            field_4.metadata.modifier = Modifier.Optional;
            field_4.metadata.default_value.nothing = false;
            field_4.metadata.default_value.uint_value = 0;
            field_4.type.id = BondDataType.BT_BOOL;
            structDef.fields.Add(field_4);

            return id;
        }

        /// <summary>
        /// Determines whether the specified <see cref="object"/> is equal to this instance.
        /// </summary>
        /// <returns>true if the specified <see cref="object"/> is equal to this instance; otherwise, false.</returns>
        public virtual bool MemberwiseCompare(object obj)
        {
            if (obj == null) return false;
            var that = obj as TypeDef;
            if (that == null) return false;

            return this.MemberwiseCompare(that);
        }

        public bool MemberwiseCompare(TypeDef other)
        {
            if (!MemberwiseCompareQuick(other)) return false;
            return MemberwiseCompareDeep(other);
        }

        protected bool MemberwiseCompareQuick(TypeDef that)
        {
            bool isEqual = true;

            isEqual = isEqual && this.id == that.id;
            isEqual = isEqual && this.struct_def == that.struct_def;
            isEqual = isEqual && (this.element == null) == (that.element == null);
            isEqual = isEqual && (this.key == null) == (that.key == null);
            isEqual = isEqual && this.bonded_type == that.bonded_type;

            return isEqual;
        }

        protected bool MemberwiseCompareDeep(TypeDef that)
        {
            bool isEqual = true;

            isEqual = isEqual && (this.element == null) == (that.element == null);
            if (isEqual && this.element != null)
            {
                isEqual = isEqual && (this.element == null || ((TypeDef)this.element).MemberwiseCompare((TypeDef)that.element));
            }
            isEqual = isEqual && (this.key == null) == (that.key == null);
            if (isEqual && this.key != null)
            {
                isEqual = isEqual && (this.key == null || ((TypeDef)this.key).MemberwiseCompare((TypeDef)that.key));
            }

            return isEqual;
        }

        /// <summary>
        /// Returns a <see cref="string"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="string"/> that represents this instance.</returns>
        public override string ToString()
        {
            return ToString(false, separator: '\n');
        }

        /// <summary>
        /// Returns a <see cref="string"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="string"/> that represents this instance.</returns>
        public string ToString(bool valuesOnly, char separator)
        {
            var ss = new System.Text.StringBuilder();

            if (!valuesOnly)
            {
                ss.AppendFormat("{0}{1}{2}{1}", base.ToString(), separator, __internal.sc_structName);
            }

            var format = valuesOnly ? "{1}{2}" : "{0} = {1}{2}";

            ss.AppendFormat(format, "id", this.id, separator);
            ss.AppendFormat(format, "struct_def", this.struct_def, separator);
            ss.AppendFormat(format, "element", this.element, separator);
            ss.AppendFormat(format, "key", this.key, separator);
            ss.AppendFormat(format, "bonded_type", this.bonded_type, separator);

            return ss.ToString();
        }

		private static class Schema
		{
			public static readonly Metadata meta;
			public static readonly Metadata id_meta;
			public static readonly Metadata struct_def_meta;
			public static readonly Metadata element_meta;
			public static readonly Metadata key_meta;
			public static readonly Metadata bonded_type_meta;

			static Schema()
			{
				meta = new Metadata();
				id_meta = new Metadata();
				struct_def_meta = new Metadata();
				element_meta = new Metadata();
				key_meta = new Metadata();
				bonded_type_meta = new Metadata();
				
				var sb = new System.Text.StringBuilder();

				// initial inlined string constant
				sb.Append("TypeDef");
				meta.name = sb.ToString();
				meta.qualified_name = "Microsoft.Bond." + meta.name;


				id_meta.name = "id";
				id_meta.modifier = Modifier.Optional;
				id_meta.default_value.int_value = Convert.ToInt64(BondDataType.BT_STRUCT);

				struct_def_meta.name = "struct_def";
				struct_def_meta.modifier = Modifier.Optional;
				struct_def_meta.default_value.uint_value = 0;

				element_meta.name = "element";
				element_meta.modifier = Modifier.Optional;

				key_meta.name = "key";
				key_meta.modifier = Modifier.Optional;

				bonded_type_meta.name = "bonded_type";
				bonded_type_meta.modifier = Modifier.Optional;
				bonded_type_meta.default_value.uint_value = 0;
			}
		}

		private static class __internal
		{
            public const string s_id = "id";
            public const string s_struct_def = "struct_def";
            public const string s_element = "element";
            public const string s_key = "key";
            public const string s_bonded_type = "bonded_type";

			public static readonly string sc_structName = Schema.meta.name;
		    public static readonly string sc_structQualifiedName = Schema.meta.qualified_name;
        }

		private static class __ordinals
		{
            public const int id = 0;
            public const int struct_def = 1;
            public const int element = 2;
            public const int key = 3;
            public const int bonded_type = 4;
		}
    }
}
