namespace Microsoft.Bond
{
	using System;
	using System.CodeDom.Compiler;

    [GeneratedCode("bondc.exe", null)]
    public class FieldDef : IBondSerializable, IGenericSerializer
    {
        private Metadata m_metadata;

        public Metadata metadata
        {
            get { return m_metadata; }
            set { m_metadata = value; }
        }

        private ushort m_id;

        public ushort id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        private TypeDef m_type;

        public TypeDef type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        public static string GetFullyQualifiedName()
        {
            return __internal.sc_structQualifiedName;
        }

        public FieldDef()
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
            m_metadata = new Metadata();
            m_id = default(System.UInt16);
            m_type = new TypeDef();
        }

        public virtual IBondSerializable Clone()
        {
            FieldDef that = new FieldDef();

            CopyTo(that);

            return that;
        }

        public void CopyTo(FieldDef that)
        {
            if (that == null)
            {
                throw new System.ArgumentNullException("that");
            }

            that.metadata = (this.metadata == null) ? null : (Metadata)this.metadata.Clone();
            that.id = this.id;
            that.type = (this.type == null) ? null : (TypeDef)this.type.Clone();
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
                m_metadata.Read(reader);
            }

            if (!omitFields || !reader.ReadFieldOmitted())
            {
                m_id = reader.ReadUInt16();
            }

            if (!omitFields || !reader.ReadFieldOmitted())
            {
                m_type.Read(reader);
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
                    ReadHelper.ValidateType(type, BondDataType.BT_STRUCT);
                    m_metadata.Read(reader);
                    break;
                case 1:
                    m_id = ReadHelper.ReadUInt16(reader, type);
                    break;
                case 2:
                    ReadHelper.ValidateType(type, BondDataType.BT_STRUCT);
                    m_type.Read(reader);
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
            if ((object)type == (object)typeof(FieldDef))
            {
                Write(writer, isTopLevel: true);
            }
        }

        protected void WriteInternal(IProtocolWriter writer, System.Boolean isTopLevel)
        {
            var omitFields = !writer.MayOmitFields;

            writer.WriteStructBegin(Schema.meta, isBase: !isTopLevel, isRoot: true);

            writer.WriteFieldBegin(BondDataType.BT_STRUCT, 0, Schema.metadata_meta);
            ((Metadata)m_metadata).Write(writer, isTopLevel: true);
            writer.WriteFieldEnd();

            if (omitFields || !Schema.id_meta.default_value.Equals(m_id))
            {
                writer.WriteFieldBegin(BondDataType.BT_UINT16, 1, Schema.id_meta);
                writer.WriteUInt16(m_id);
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_UINT16, 1, Schema.id_meta);
            }

            writer.WriteFieldBegin(BondDataType.BT_STRUCT, 2, Schema.type_meta);
            ((TypeDef)m_type).Write(writer, isTopLevel: true);
            writer.WriteFieldEnd();

            writer.WriteStructEnd(isBase: !isTopLevel);
        }

        public virtual IBondSerializable GetSchema()
        {
            return GetRuntimeSchema();
        }

        private static volatile SchemaDef __schema;
        public static SchemaDef GetRuntimeSchema()
        {
            if (FieldDef.__schema == null)
            {
                var schema = new SchemaDef();
                schema.root = GetTypeDef(schema);
                FieldDef.__schema = schema;
            }

            return FieldDef.__schema;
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
            field_0.metadata.name = "metadata";
            field_0.metadata.modifier = Modifier.Optional;
            field_0.metadata.default_value.nothing = false;
            field_0.type = Metadata.GetTypeDef(schema);
            structDef.fields.Add(field_0);

            var field_1 = new FieldDef();
            field_1.id = 1;
            field_1.metadata.name = "id";
            field_1.metadata.modifier = Modifier.Optional;
            field_1.metadata.default_value.nothing = false;
            field_1.metadata.default_value.uint_value = 0;
            field_1.type.id = BondDataType.BT_UINT16;
            structDef.fields.Add(field_1);

            var field_2 = new FieldDef();
            field_2.id = 2;
            field_2.metadata.name = "type";
            field_2.metadata.modifier = Modifier.Optional;
            field_2.metadata.default_value.nothing = false;
            field_2.type = TypeDef.GetTypeDef(schema);
            structDef.fields.Add(field_2);

            return id;
        }

        /// <summary>
        /// Determines whether the specified <see cref="object"/> is equal to this instance.
        /// </summary>
        /// <returns>true if the specified <see cref="object"/> is equal to this instance; otherwise, false.</returns>
        public virtual bool MemberwiseCompare(object obj)
        {
            if (obj == null) return false;
            var that = obj as FieldDef;
            if (that == null) return false;

            return this.MemberwiseCompare(that);
        }

        public bool MemberwiseCompare(FieldDef other)
        {
            if (!MemberwiseCompareQuick(other)) return false;
            return MemberwiseCompareDeep(other);
        }

        protected bool MemberwiseCompareQuick(FieldDef that)
        {
            bool isEqual = true;

            isEqual = isEqual && this.id == that.id;

            return isEqual;
        }

        protected bool MemberwiseCompareDeep(FieldDef that)
        {
            bool isEqual = true;

            isEqual = isEqual && (this.metadata == null || ((Metadata)this.metadata).MemberwiseCompare((Metadata)that.metadata));
            isEqual = isEqual && (this.type == null || ((TypeDef)this.type).MemberwiseCompare((TypeDef)that.type));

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

            ss.AppendFormat(format, "metadata", this.metadata, separator);
            ss.AppendFormat(format, "id", this.id, separator);
            ss.AppendFormat(format, "type", this.type, separator);

            return ss.ToString();
        }

		private static class Schema
		{
			public static readonly Metadata meta;
			public static readonly Metadata metadata_meta;
			public static readonly Metadata id_meta;
			public static readonly Metadata type_meta;

			static Schema()
			{
				meta = new Metadata();
				metadata_meta = new Metadata();
				id_meta = new Metadata();
				type_meta = new Metadata();
				
				var sb = new System.Text.StringBuilder();

				// initial inlined string constant
				sb.Append("FieldDef");
				meta.name = sb.ToString();
				meta.qualified_name = "Microsoft.Bond." + meta.name;


				metadata_meta.name = "metadata";
				metadata_meta.modifier = Modifier.Optional;

				id_meta.name = "id";
				id_meta.modifier = Modifier.Optional;
				id_meta.default_value.uint_value = 0;

				type_meta.name = "type";
				type_meta.modifier = Modifier.Optional;
			}
		}

		private static class __internal
		{
            public const string s_metadata = "metadata";
            public const string s_id = "id";
            public const string s_type = "type";

			public static readonly string sc_structName = Schema.meta.name;
		    public static readonly string sc_structQualifiedName = Schema.meta.qualified_name;
        }

		private static class __ordinals
		{
            public const int metadata = 0;
            public const int id = 1;
            public const int type = 2;
		}
    }
}
