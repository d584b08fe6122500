/*
 * Holds the metadata of a schema element (a name, a qualified name, a string-to-string attribute
 * map, a modifier and a default value held as a Variant) and moves it to and from Bond protocol
 * readers and writers. Reading takes one of two paths: a tagged loop that dispatches on field ids,
 * or an untagged positional pass in field-id order. Writing drops default-valued fields when the
 * writer allows it. The nested Schema, __internal and __ordinals classes supply the per-field
 * metadata, names and wire ids that reading, writing and GetStructDef must agree on, and a lazily
 * built SchemaDef is cached in a static field.
 */
namespace Microsoft.Bond
{
    using System.Collections.Generic;
    using System.IO;
    using System;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute( "bondc.exe", null )]
    public class Metadata : IBondSerializable, IGenericSerializer
    {
        public string name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string qualified_name
        {
            get { return m_qualified_name; }
            set { m_qualified_name = value; }
        }

        public System.Collections.Generic.Dictionary<string, string> attributes
        {
            get { return m_attributes; }
            set { m_attributes = value; }
        }

        public Modifier modifier
        {
            get { return m_modifier; }
            set { m_modifier = value; }
        }

        public Variant default_value
        {
            get { return m_default_value; }
            set { m_default_value = value; }
        }

        /// <summary>
        /// Per-field Metadata instances passed to the writer with each field; their default_value
        /// is what WriteInternal compares current values against to decide whether a field may be
        /// omitted.
        /// </summary>
        static class Schema
        {
            public static readonly Metadata meta;
            public static readonly Metadata name_meta;
            public static readonly Metadata qualified_name_meta;
            public static readonly Metadata attributes_meta;
            public static readonly Metadata modifier_meta;
            public static readonly Metadata default_value_meta;

            static Schema()
            {
                meta = new Metadata();
                name_meta = new Metadata();
                qualified_name_meta = new Metadata();
                attributes_meta = new Metadata();
                modifier_meta = new Metadata();
                default_value_meta = new Metadata();

                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append( @"Metadata" );
                meta.name = sb.ToString();
                // Yields "Microsoft.Bond.Metadata", the key GetStructDef uses to find this struct
                // in a SchemaDef.
                meta.qualified_name = "Microsoft.Bond." + meta.name;

                name_meta.name = "name";
                name_meta.modifier = Bond.Modifier.Optional;

                qualified_name_meta.name = "qualified_name";
                qualified_name_meta.modifier = Bond.Modifier.Optional;

                attributes_meta.name = "attributes";
                attributes_meta.modifier = Bond.Modifier.Optional;

                modifier_meta.name = "modifier";
                modifier_meta.modifier = Bond.Modifier.Optional;
                // Gives the modifier field a default of Optional's numeric value, which
                // WriteInternal compares against when deciding whether to omit that field.
                modifier_meta.default_value.int_value = Convert.ToInt64( Bond.Modifier.Optional );

                default_value_meta.name = "default_value";
                default_value_meta.modifier = Bond.Modifier.Optional;
            }
        }

        static class __internal
        {
            public const string s_name = @"name";
            public const string s_qualified_name = @"qualified_name";
            public const string s_attributes = @"attributes";
            public const string s_modifier = @"modifier";
            public const string s_default_value = @"default_value";

            public static readonly string sc_structName = Schema.meta.name;
            public static readonly string sc_structQualifiedName = Schema.meta.qualified_name;
        }

        /// <summary>
        /// Wire ids of the fields; Read, ReadUntagged's order, WriteInternal and the ids hardcoded
        /// in GetStructDef all rely on these values, so changing one breaks reading of payloads
        /// written with the old id.
        /// </summary>
        static class __ordinals
        {
            public const int name = 0;
            public const int qualified_name = 1;
            public const int attributes = 2;
            public const int modifier = 3;
            public const int default_value = 4;
        }


        string m_name;
        string m_qualified_name;
        System.Collections.Generic.Dictionary<string, string> m_attributes;
        Modifier m_modifier;
        Variant m_default_value;
        /// <summary>
        /// Cached runtime schema built by GetRuntimeSchema; volatile so a fully built schema
        /// assigned on one thread is seen by readers on others.
        /// </summary>
        static volatile SchemaDef __schema;

        public static string GetFullyQualifiedName( )
        {
            return __internal.sc_structQualifiedName;
        }

        public Metadata()
        {
            Reset();
        }

        /// <summary>
        /// Virtual and called from the constructor, so every new instance starts from the defaults
        /// set in ResetImpl.
        /// </summary>
        public virtual void Reset()
        {
            Reset(__internal.sc_structName, __internal.sc_structQualifiedName);
        }

        protected void Reset( string name, string qualifiedName )
        {
            ResetImpl( name, qualifiedName );
        }


        void ResetImpl( string name, string qualifiedName )
        {
            m_name = System.String.Empty;
            m_qualified_name = System.String.Empty;

            // The existing map is cleared rather than replaced, so a dictionary assigned through
            // the attributes property is emptied in place by Reset and by every Read.
            if (m_attributes == null) 
            {
                m_attributes = new System.Collections.Generic.Dictionary<string, string>();
            }
            else 
            {
                m_attributes.Clear();
            }

            m_modifier = Modifier.Optional;

            // Each reset gets a fresh Variant, and both read paths then fill this instance through
            // default_value.Read.
            m_default_value = new Variant();

        }

        public virtual IBondSerializable Clone()
        {
            Metadata clone = new Metadata();
            CopyTo( clone );
            return clone;
        }

        /// <summary>
        /// Deep copy: strings are shared (they are immutable), the map is rebuilt entry by entry,
        /// and the Variant is cloned. The target's existing dictionary is reused after clearing; a
        /// null source map makes the target's map null.
        /// </summary>
        public void CopyTo( Metadata that )
        {
            if (that == null)
            {
                throw new System.ArgumentNullException( "that" );
            }

            that.name = name;
            that.qualified_name = qualified_name;

            if (attributes != null)
            {
                if (that.attributes == null)
                {
                    that.attributes = new System.Collections.Generic.Dictionary<string, string>();
                }
                else
                {
                    that.attributes.Clear();
                }

                foreach (System.Collections.Generic.KeyValuePair<string, string> item in attributes)
                {
                    string keyCopy = null;
                    string valueCopy = null;

                    keyCopy = item.Key;

                    valueCopy = item.Value;

                    that.attributes[keyCopy] = valueCopy;
                }
            }
            else
            {
                that.attributes = null;
            }

            that.modifier = modifier;

            // Cloning keeps later changes to the copy's default value from reaching this instance.
            that.default_value = (default_value == null) ? null : (Variant)default_value.Clone();
        }

        public virtual void Unmarshal( System.IO.Stream input )
        {
            Marshaler.Unmarshal( input, this );
        }

        /// <summary>
        /// A schema that is not a SchemaDef reaches the marshaler as null because of the as cast.
        /// </summary>
        public virtual void Unmarshal( System.IO.Stream input, IBondSerializable schema )
        {
            Marshaler.Unmarshal( input, schema as SchemaDef, this );
        }

        /// <summary>
        /// Untagged protocols carry no field ids, so they take the positional path; tagged
        /// protocols go through the id-dispatch loop below.
        /// </summary>
        public virtual void Read(IProtocolReader reader)
        {
            if (!reader.HasCapability( Protocol.Tagged ))
            {
                ReadUntagged( reader );
                return;
            }

            if (reader.HasCapability( Protocol.Cloneable )) 
            {
                // The loop reads through the clone when the protocol offers one, so later reads of
                // this struct's fields do not advance the caller's reader instance.
                reader = reader.Clone();
            }

            bool isPartialStruct;

            Read( reader, out isPartialStruct );

            // Reading stopped at a BT_STOP_BASE marker rather than the struct's end, so whatever
            // follows in this struct is skipped before returning.
            if (isPartialStruct)
            {
                ReadHelper.SkipPartialStruct( reader );
            }
        }

        /// <summary>
        /// Wraps the reader with the given schema first, then reads exactly as the single-argument
        /// overload does.
        /// </summary>
        public virtual void Read( IProtocolReader reader, IBondSerializable schema )
        {
            Read( ProtocolHelper.CreateReader( reader, schema ) );
        }


        /// <summary>
        /// Fields are read by position in id order 0 to 4, matching WriteInternal. When the
        /// protocol can mark omitted fields, each field is first checked, and an omitted one keeps
        /// the value Reset gave it.
        /// </summary>
        protected void ReadUntagged(IProtocolReader reader)
        {
            bool hasOmittableFields = reader.HasCapability( Protocol.ReadFieldOmitted );

            Reset();

            reader.ReadStructBegin();

            if (!hasOmittableFields || !reader.ReadFieldOmitted())
                name = reader.ReadString();
            if (!hasOmittableFields || !reader.ReadFieldOmitted())
                qualified_name = reader.ReadString();
            if (!hasOmittableFields || !reader.ReadFieldOmitted())
                ReadField_impl_attributes(reader, BondDataType.BT_MAP);
            if (!hasOmittableFields || !reader.ReadFieldOmitted())
                modifier = (Modifier)reader.ReadInt32();
            if (!hasOmittableFields || !reader.ReadFieldOmitted())
                default_value.Read(reader);

            reader.ReadStructEnd();
        }

        /// <summary>
        /// Reads fields until a stop marker, in any order. Unknown ids are skipped, so payloads
        /// with extra fields still load, and missing fields keep their Reset defaults.
        /// isPartialStruct reports whether the stop was BT_STOP_BASE.
        /// </summary>
        protected void Read(IProtocolReader reader, out bool isPartialStruct)
        {
            Reset();

            reader.ReadStructBegin( true );

            while (true)
            {
                BondDataType type = BondDataType.BT_STOP;
                ushort id = 0xFFFF;
                reader.ReadFieldBegin( out type, out id );
                if (type == BondDataType.BT_STOP)
                {
                    isPartialStruct = false;
                    break;
                }

                if (type == BondDataType.BT_STOP_BASE)
                {
                    isPartialStruct = true;
                    break;
                }

                switch (id)
                {
                case __ordinals.name:
                    name = ReadHelper.ReadString( reader, type );
                    break;
                case __ordinals.qualified_name:
                    qualified_name = ReadHelper.ReadString( reader, type );
                    break;
                case __ordinals.attributes:
                    ReadField_impl_attributes( reader, type );
                    break;
                case __ordinals.modifier:
                    modifier = (Modifier)ReadHelper.ReadInt32( reader, type );
                    break;
                case __ordinals.default_value:
                    // The Variant is read as a nested struct, so any other wire type for this id
                    // is rejected before reading.
                    ReadHelper.ValidateType( type, BondDataType.BT_STRUCT );
                    default_value.Read( reader );
                    break;

                default:
                    // Unrecognized field ids are consumed by type so the next ReadFieldBegin
                    // starts at a field boundary.
                    reader.Skip( type );
                    break;
                }

                reader.ReadFieldEnd();
            }

            reader.ReadStructEnd();
        }

        /// <summary>
        /// Adds count key/value pairs to the map that Reset has already created and cleared; a
        /// repeated key keeps the last value read, and a count of zero adds nothing.
        /// </summary>
        void ReadField_impl_attributes(IProtocolReader reader, BondDataType typeInPayload)
        {
            // The payload must declare a map for this field before the container is opened.
            ReadHelper.ValidateType( typeInPayload, BondDataType.BT_MAP );

            BondDataType keyType, valueType;
            uint count;
            reader.ReadContainerBegin(out count, out keyType, out valueType);
            for (uint i = 0; i < count; ++i)
            {
                string key = null;
                string value = null;
                key = ReadHelper.ReadString( reader, keyType );
                value = ReadHelper.ReadString( reader, valueType );
                m_attributes[key] = value;
            }
            reader.ReadContainerEnd();
        }

        public virtual void Marshal( IProtocolWriter writer )
        {
            Marshaler.Marshal( this, writer );
        }

        public virtual void Write( IProtocolWriter writer )
        {
            Write( writer, true );
        }

        /// <summary>
        /// For a top-level write on a writer that offers a pass-0 writer, the struct is written
        /// twice, first to the pass-0 writer and then to the real one, followed by EndDoublePass;
        /// nested and single-pass writes go straight to WriteInternal.
        /// </summary>
        public void Write( IProtocolWriter writer, bool isTopLevel )
        {
            if (isTopLevel)
            {
                IProtocolWriter writerPass0;
                if (null != (writerPass0 = writer.GetPass0Writer()))
                {
                    WriteInternal(writerPass0, isTopLevel);
                    WriteInternal(writer, isTopLevel);
                    writer.EndDoublePass();
                    return;
                }
            }

            WriteInternal(writer, isTopLevel);
        }

        /// <summary>
        /// Writes only when the requested type is exactly Metadata; for any other type nothing is
        /// written.
        /// </summary>
        public virtual void Write( IProtocolWriter writer, System.Type type )
        {
            if (type == typeof( Metadata ))
            {
                Write( writer, true );
            }
        }

        /// <summary>
        /// Writes fields in id order 0 to 4, the order ReadUntagged expects. When the writer may
        /// omit fields, a field equal to its schema default is written as an omitted marker instead
        /// of its value, so untagged readers keep their positions.
        /// </summary>
        protected void WriteInternal(IProtocolWriter writer, bool isTopLevel)
        {
            bool writeOmittableFields = !writer.MayOmitFields;

            writer.WriteStructBegin( Schema.meta, !isTopLevel, true );
            if (writeOmittableFields || !Schema.name_meta.default_value.Equals(m_name))
            {
                writer.WriteFieldBegin(BondDataType.BT_STRING, __ordinals.name, Schema.name_meta);
                writer.WriteString(m_name);
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_STRING, __ordinals.name, Schema.name_meta);
            }

            if (writeOmittableFields || !Schema.qualified_name_meta.default_value.Equals(m_qualified_name))
            {
                writer.WriteFieldBegin(BondDataType.BT_STRING, __ordinals.qualified_name, Schema.qualified_name_meta);
                writer.WriteString(m_qualified_name);
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_STRING, __ordinals.qualified_name, Schema.qualified_name_meta);
            }

            // m_attributes must be non-null here; an empty map counts as the default and is
            // omitted when the writer allows it.
            uint attributesCount = (uint)m_attributes.Count;
            if (writeOmittableFields || attributesCount != 0)
            {
                writer.WriteFieldBegin(BondDataType.BT_MAP, __ordinals.attributes, Schema.attributes_meta);
                writer.WriteContainerBegin(attributesCount, BondDataType.BT_STRING, BondDataType.BT_STRING);
                foreach (KeyValuePair<string, string> pair in m_attributes)
                {
                    writer.WriteString(pair.Key);
                    writer.WriteString(pair.Value);
                }
                writer.WriteContainerEnd();
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_MAP, __ordinals.attributes, Schema.attributes_meta);
            }

            // The enum is converted to int before comparing with the schema default set from
            // Optional in the Schema constructor.
            if (writeOmittableFields || !Schema.modifier_meta.default_value.Equals(Convert.ToInt32(m_modifier)))
            {
                writer.WriteFieldBegin(BondDataType.BT_INT32, __ordinals.modifier, Schema.modifier_meta);
                writer.WriteInt32( (int)m_modifier );
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_INT32, __ordinals.modifier, Schema.modifier_meta);
            }

            // default_value has no omission check and is written on every call.
            writer.WriteFieldBegin(BondDataType.BT_STRUCT, __ordinals.default_value, Schema.default_value_meta);
            m_default_value.Write( writer, true );
            writer.WriteFieldEnd();

            writer.WriteStructEnd( !isTopLevel );
        }

        public virtual IBondSerializable GetSchema()
        {
            return GetRuntimeSchema();
        }

        /// <summary>
        /// Builds the schema on first use and publishes it only after the root is set. Two threads
        /// racing here may each build one; the later assignment wins, and both results describe the
        /// same struct.
        /// </summary>
        public static SchemaDef GetRuntimeSchema()
        {
            if (__schema == null)
            {
                SchemaDef schema = new SchemaDef();

                schema.root = GetTypeDef( schema );

                __schema = schema;
            }

            return __schema;
        }

        public static TypeDef GetTypeDef( SchemaDef schema )
        {
            TypeDef type = new TypeDef();

            type.id = Bond.BondDataType.BT_STRUCT;
            type.struct_def = GetStructDef( schema );

            return type;
        }

        /// <summary>
        /// Returns the index of this struct in schema.structs, adding it if absent. For example,
        /// with two unrelated structs already present the loop ends with i = 2, the new StructDef
        /// is appended at index 2, and 2 is returned.
        /// </summary>
        protected static ushort GetStructDef( SchemaDef schema )
        {
            ushort i = 0;

            for (; i < schema.structs.Count; i++)
            {
                if (schema.structs[i].metadata.qualified_name == __internal.sc_structQualifiedName)
                {
                    return i;
                }
            }

            StructDef structDef = new StructDef();

            structDef.metadata.name = __internal.sc_structName;
            structDef.metadata.qualified_name = __internal.sc_structQualifiedName;

            // The struct is added before its fields are built, so a lookup by qualified name
            // during Variant.GetTypeDef below finds this entry instead of appending a second one.
            schema.structs.Add( structDef );

            FieldDef fieldDef = new FieldDef();

            fieldDef.id = 0;
            fieldDef.metadata.name = "name";
            fieldDef.metadata.modifier = Bond.Modifier.Optional;
            fieldDef.metadata.default_value.nothing = false;

            fieldDef.type.id = Bond.BondDataType.BT_STRING;

            structDef.fields.Add( fieldDef );

            fieldDef = new FieldDef();

            fieldDef.id = 1;
            fieldDef.metadata.name = "qualified_name";
            fieldDef.metadata.modifier = Bond.Modifier.Optional;
            fieldDef.metadata.default_value.nothing = false;

            fieldDef.type.id = Bond.BondDataType.BT_STRING;

            structDef.fields.Add( fieldDef );

            fieldDef = new FieldDef();

            fieldDef.id = 2;
            fieldDef.metadata.name = "attributes";
            fieldDef.metadata.modifier = Bond.Modifier.Optional;
            fieldDef.metadata.default_value.nothing = false;

            fieldDef.type.id = Bond.BondDataType.BT_MAP;
            fieldDef.type.key = new TypeDef();
            fieldDef.type.element = new TypeDef();
            fieldDef.type.key.id = Bond.BondDataType.BT_STRING;
            fieldDef.type.element.id = Bond.BondDataType.BT_STRING;

            structDef.fields.Add( fieldDef );

            fieldDef = new FieldDef();

            fieldDef.id = 3;
            fieldDef.metadata.name = "modifier";
            fieldDef.metadata.modifier = Bond.Modifier.Optional;
            fieldDef.metadata.default_value.nothing = false;
            // Matches the default given to modifier_meta in the Schema constructor.
            fieldDef.metadata.default_value.int_value = Convert.ToInt64( Bond.Modifier.Optional );

            fieldDef.type.id = Bond.BondDataType.BT_INT32;

            structDef.fields.Add( fieldDef );

            fieldDef = new FieldDef();

            fieldDef.id = 4;
            fieldDef.metadata.name = "default_value";
            fieldDef.metadata.modifier = Bond.Modifier.Optional;
            fieldDef.metadata.default_value.nothing = false;

            // The field's type comes from Variant, which registers its own struct in the same
            // schema.
            fieldDef.type = Bond.Variant.GetTypeDef( schema );

            structDef.fields.Add( fieldDef );

            return i;
        }

        public virtual bool MemberwiseCompare( object obj )
        {
            if (obj == null)
            {
                return false;
            }

            Metadata that = obj as Metadata;
            if (that == null)
            {
                return false;
            }

            return MemberwiseCompare( that );
        }

        /// <summary>
        /// Cheap checks on null-ness, lengths, counts and modifier run first, so most unequal pairs
        /// are rejected before any string or map contents are compared.
        /// </summary>
        public bool MemberwiseCompare( Metadata other )
        {
            if (!MemberwiseCompareQuick( other ))
            {
                return false;
            }

            return MemberwiseCompareDeep( other );
        }

        protected bool MemberwiseCompareQuick( Metadata that )
        {
            bool success = true;

            success = success && ((name == null) == (that.name == null));
            // Once null-ness matches, a null name here implies a null name there, so the length is
            // read only when both are non-null.
            success = success && (name == null || name.Length == that.name.Length);
            success = success && ((qualified_name == null) == (that.qualified_name == null));
            success = success && (qualified_name == null || qualified_name.Length == that.qualified_name.Length);
            success = success && ((attributes == null) == (that.attributes == null));
            success = success && (attributes == null || attributes.Count == that.attributes.Count);
            success = success && (modifier == that.modifier);

            return success;
        }

        /// <summary>
        /// Assumes MemberwiseCompareQuick already passed. Because the map counts are then equal,
        /// finding every key of this map in the other with an equal value proves the maps hold the
        /// same pairs.
        /// </summary>
        protected bool MemberwiseCompareDeep( Metadata that )
        {
            bool success = true;

            success = success && (name == null || name == that.name);
            success = success && (qualified_name == null || qualified_name == that.qualified_name);
            // For example, {a:1, b:2} against {a:1, b:3} finds a, then fails on b's value and
            // stops the loop.
            if (success && attributes != null && attributes.Count != 0)
            {
                foreach (KeyValuePair<string, string> pair in attributes)
                {
                    string fieldThat = null;
                    success = success && that.attributes.TryGetValue( pair.Key, out fieldThat );
                    if (success)
                    {
                        success = success && ((fieldThat == null) == (pair.Value == null));
                        success = success && (fieldThat == null || fieldThat.Length == pair.Value.Length);
                        success = success && (fieldThat == null || fieldThat == pair.Value);
                    }
                    if (!success)
                    {
                        break;
                    }
                }
            }
            // The Variant comparison runs only when this side's default value is non-null.
            success = success && (default_value == null || default_value.MemberwiseCompare( that.default_value ));

            return success;
        }

        public override string ToString()
        {
            return ToString( false, '\n' );
        }

        /// <summary>
        /// Each field is written as "name = value" followed by the separator, or just the value and
        /// separator when valuesOnly is set; for example, name "x" with '\n' gives "name = x\n".
        /// Without valuesOnly, object's ToString and "Metadata" lead, each followed by the
        /// separator.
        /// </summary>
        public string ToString( bool valuesOnly, char separator )
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            if (!valuesOnly)
            {
                sb.AppendFormat( "{0}{1}{2}{1}", base.ToString(), separator, __internal.sc_structName );
            }

            System.String format = valuesOnly ? "{1}{2}" : "{0} = {1}{2}";

            sb.AppendFormat( format, "name", name, separator );
            sb.AppendFormat( format, "qualified_name", qualified_name, separator );
            // The map is formatted by its own ToString, which does not list its entries.
            sb.AppendFormat( format, "attributes", attributes, separator );
            sb.AppendFormat( format, "modifier", modifier, separator );
            sb.AppendFormat( format, "default_value", default_value, separator );

            return sb.ToString();
        }
    }
}
