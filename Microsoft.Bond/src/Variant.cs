#pragma warning disable 162    // unreachable code warnings on constants

namespace Microsoft.Bond {
    #region
    using System;
    using System.Text;
    using System.CodeDom.Compiler;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    #endregion

    [GeneratedCode("bondc.exe", null)]
    [SuppressMessage("Microsoft.Naming", "CA1704", Justification = "Names correspond to Bond schema")]
    [SuppressMessage("Microsoft.Naming", "CA1707", Justification = "Names correspond to Bond schema")]
    public class Variant
        : IBondSerializable
        , IGenericSerializer
    {
        private ulong m_uint_value;
        private long m_int_value;
        private double m_double_value;
        private string m_string_value;
        private string m_wstring_value;
        private bool m_nothing;
        private static volatile SchemaDef __schema;

        public bool Equals(bool value) { return uint_value == (value ? 1UL : 0UL); }
        public bool Equals(sbyte value) { return int_value == value; }
        public bool Equals(short value) { return int_value == value; }
        public bool Equals(int value) { return int_value == value; }
        public bool Equals(long value) { return int_value == value; }
        public bool Equals(byte value) { return uint_value == value; }
        public bool Equals(ushort value) { return uint_value == value; }
        public bool Equals(uint value) { return uint_value == value; }
        public bool Equals(ulong value) { return uint_value == value; }
        public bool Equals(float value)
        {
            var double_cast_value = (float)double_value;
            // To handle NaN, need to use Equals or == depending on entity type
            return float.IsNaN(double_cast_value) ? float.IsNaN(value) : double_cast_value == value;
        }
        public bool Equals(double value)
        {
            var double_cast_value = (double)double_value;
            // To handle NaN, need to use Equals or == depending on entity type
            return double.IsNaN(double_cast_value) ? double.IsNaN(value) : double_cast_value == value;
        }
        public bool Equals(string value) { return string_value == value; }
        public ulong uint_value
        {
            get { return m_uint_value; }
            set { m_uint_value = value; }
        }
        public long int_value
        {
            get { return m_int_value; }
            set { m_int_value = value; }
        }
        public double double_value
        {
            get { return m_double_value; }
            set { m_double_value = value; }
        }
        public string string_value
        {
            get { return m_string_value; }
            set { m_string_value = value; }
        }
        public string wstring_value
        {
            get { return m_wstring_value; }
            set { m_wstring_value = value; }
        }
        public bool nothing
        {
            get { return m_nothing; }
            set { m_nothing = value; }
        }
        #region IBonded
        
        #region Schema Metadata
        private static class Schema
        {
            public static readonly global::Microsoft.Bond.Metadata meta;
            public static readonly global::Microsoft.Bond.Metadata uint_value_meta;
            public static readonly global::Microsoft.Bond.Metadata int_value_meta;
            public static readonly global::Microsoft.Bond.Metadata double_value_meta;
            public static readonly global::Microsoft.Bond.Metadata string_value_meta;
            public static readonly global::Microsoft.Bond.Metadata wstring_value_meta;
            public static readonly global::Microsoft.Bond.Metadata nothing_meta;

            [SuppressMessage("Microsoft.Usage", "CA2222", Justification = "No finalizer so object can be fully initialized in constructor")]
            static Schema()
            {
                StringBuilder strBuilder;
                
                #region meta
                meta = new global::Microsoft.Bond.Metadata();
                uint_value_meta = new global::Microsoft.Bond.Metadata();
                int_value_meta = new global::Microsoft.Bond.Metadata();
                double_value_meta = new global::Microsoft.Bond.Metadata();
                string_value_meta = new global::Microsoft.Bond.Metadata();
                wstring_value_meta = new global::Microsoft.Bond.Metadata();
                nothing_meta = new global::Microsoft.Bond.Metadata();

                strBuilder = new StringBuilder();
                strBuilder.Append("Variant");
                
                meta.name = strBuilder.ToString();
                meta.qualified_name = "Microsoft.Bond." + meta.name;
                uint_value_meta.name = "uint_value";
                uint_value_meta.modifier = global::Microsoft.Bond.Modifier.Optional;
                uint_value_meta.default_value.uint_value = 0;
                int_value_meta.name = "int_value";
                int_value_meta.modifier = global::Microsoft.Bond.Modifier.Optional;
                int_value_meta.default_value.int_value = 0;
                double_value_meta.name = "double_value";
                double_value_meta.modifier = global::Microsoft.Bond.Modifier.Optional;
                double_value_meta.default_value.double_value = 0;
                string_value_meta.name = "string_value";
                string_value_meta.modifier = global::Microsoft.Bond.Modifier.Optional;
                wstring_value_meta.name = "wstring_value";
                wstring_value_meta.modifier = global::Microsoft.Bond.Modifier.Optional;
                nothing_meta.name = "nothing";
                nothing_meta.modifier = global::Microsoft.Bond.Modifier.Optional;
                nothing_meta.default_value.uint_value = 0;
                #endregion

            }
        }
        #endregion
        
        private static class __internal
        {
            // constants to avoid retyping the name of members as strings
            public const string s_uint_value = "uint_value";
            public const string s_int_value = "int_value";
            public const string s_double_value = "double_value";
            public const string s_string_value = "string_value";
            public const string s_wstring_value = "wstring_value";
            public const string s_nothing = "nothing";

            // retrieve struct name from metadata to avoid retyping                
            public static readonly string sc_structName          = Variant.Schema.meta.name;
            public static readonly string sc_structQualifiedName = Variant.Schema.meta.qualified_name;
        }

        private static class __ordinals
        {
            public const int uint_value = 0;
            public const int int_value = 1;
            public const int double_value = 2;
            public const int string_value = 3;
            public const int wstring_value = 4;
            public const int nothing = 5;
        }
        #endregion // IBonded

        #region IBondSerializable
        /// <summary>
        /// Gets fully qualified Bond schema name.
        /// </summary>
        public static string GetFullyQualifiedName() { return __internal.sc_structQualifiedName; }

        /// <summary>
        /// Initializes the new instance of the <see cref="Variant"/> class.
        /// </summary>
        public Variant() 
        {
            Reset();
        }

        /// <summary>
        /// Resets all fields to default values.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1801", Justification = "Generated code always has parameters in partial methods")]        
        public virtual void Reset() 
        {
            Reset(__internal.sc_structName, __internal.sc_structQualifiedName);
        }

        /// <summary>
        /// Resets all fields to default values.
        /// </summary>
        protected void Reset(string name, string qualifiedName) 
        {
            ResetImpl(name, qualifiedName);
        }

        [SuppressMessage("Microsoft.Usage", "CA1801", Justification = "Generated code always has parameters in partial methods")]
        private void ResetImpl(string name, string qualifiedName) 
        {
            m_uint_value = 0;
            m_int_value = 0;
            m_double_value = 0;
            m_string_value = string.Empty;
            m_wstring_value = string.Empty;
            m_nothing = false;
        }
        #endregion // IBondSerializable

        #region ICloneable
        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        public virtual IBondSerializable Clone()
        {
            var that = new Variant();
            CopyTo(that);
            return that;
        }

        /// <summary>
        /// Make a copy of this instance into <see cref="that"/>.
        /// </summary>
        /// <param name="that">The instance to copy into.</param>
        public void CopyTo(Variant that)
        {
            if (that == null)
                throw new ArgumentNullException("that");

            that.uint_value = uint_value;
            that.int_value = int_value;
            that.double_value = double_value;
            that.string_value = string_value;
            that.wstring_value = wstring_value;
            that.nothing = nothing;
        }
        #endregion // ICloneable

        #region IUnmarshaler
        /// <summary>
        /// De-serializes bytes from the specified input stream.
        /// </summary>
        /// <param name="input">The input stream of bytes to read from.</param>
        public virtual void Unmarshal(Stream input)
        {
            Marshaler.Unmarshal(input, this);
        }

        /// <summary>
        /// De-serializes bytes from the specified input stream using the specificed schema.
        /// </summary>
        /// <param name="input">The binary input stream.</param>
        /// <param name="schema">The schema to use when reading.</param>
        public virtual void Unmarshal(Stream input, IBondSerializable schema)
        {
            Marshaler.Unmarshal(input, schema as SchemaDef, this);
        }
        #endregion IUnmarshaler

        #region IReader
        /// <summary>
        /// De-serializes using the specified reader.
        /// </summary>
        /// <param name="reader">A protocol reader.</param>
        public virtual void Read(IProtocolReader reader)
        {
            // If protocol doesn't support tags, use schema as tags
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

        /// <summary>
        /// De-serializes using the specified Bond protocol reader.
        /// </summary>
        /// <param name="reader">A Bond reader.</param>
        /// <param name="schema">The schema to use when reading.</param>
        public virtual void Read(IProtocolReader reader, IBondSerializable schema)
        {
            Read(ProtocolHelper.CreateReader(reader, schema));
        }

        /// <summary>
        /// De-serializes non-tagged data using the specified <see cref="reader"/> for binary protocols.
        /// </summary>
        /// <param name="reader">The reader.</param>
        [SuppressMessage("Microsoft.Naming", "CA1716", Justification = "Using reserved word in parameter only")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated code is excepted from analysis")]
        [SuppressMessage("Microsoft.Maintainability", "CA1500", Justification = "Generated code is excepted from analysis")]
        protected void ReadUntagged(IProtocolReader reader)
        {
            var delayStructs = reader.HasCapability(Protocol.ReadFieldOmitted);

            Reset();

            reader.ReadStructBegin();            
            
            if (!delayStructs || !reader.ReadFieldOmitted())
                uint_value = reader.ReadUInt64();                           
            if (!delayStructs || !reader.ReadFieldOmitted())
                int_value = reader.ReadInt64();                           
            if (!delayStructs || !reader.ReadFieldOmitted())
                double_value = reader.ReadDouble();                           
            if (!delayStructs || !reader.ReadFieldOmitted())
                string_value = reader.ReadString();                           
            if (!delayStructs || !reader.ReadFieldOmitted())
                wstring_value = reader.ReadWString();                           
            if (!delayStructs || !reader.ReadFieldOmitted())
                nothing = reader.ReadBool();                           
            reader.ReadStructEnd();
        }

        /// <summary>
        /// De-serializes using the specified reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        [SuppressMessage("Microsoft.Naming", "CA1716", Justification = "Using reserved word in parameter only")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated code is excepted from analysis")]
        [SuppressMessage("Microsoft.Maintainability", "CA1500", Justification = "Generated code is excepted from analysis")]
        protected void Read(IProtocolReader reader, out bool isPartialStruct)
        {
            Reset();

            reader.ReadStructBegin(true);
            
            while (true)
            {
                BondDataType __fieldType = BondDataType.BT_STOP;
                UInt16 __id = UInt16.MaxValue;
                reader.ReadFieldBegin(out __fieldType, out __id);
                
                if (__fieldType == BondDataType.BT_STOP || __fieldType == BondDataType.BT_STOP_BASE)
                {
                    isPartialStruct = (__fieldType == BondDataType.BT_STOP_BASE);
                    break;
                }
                switch (__id)
                {
                    case 0:
                        uint_value = ReadHelper.ReadUInt64(reader, __fieldType);
                        break;
                    case 1:
                        int_value = ReadHelper.ReadInt64(reader, __fieldType);
                        break;
                    case 2:
                        double_value = ReadHelper.ReadDouble(reader, __fieldType);
                        break;
                    case 3:
                        string_value = ReadHelper.ReadString(reader, __fieldType);
                        break;
                    case 4:
                        wstring_value = ReadHelper.ReadWString(reader, __fieldType);
                        break;
                    case 5:
                        nothing = ReadHelper.ReadBool(reader, __fieldType);
                        break;
                    default:
                        reader.Skip(__fieldType);
                        break;
                }
                reader.ReadFieldEnd();
            }
            
            reader.ReadStructEnd();
        }
        #endregion // IReader

        #region IPayload
        /// <summary>
        /// Serializes this instance into <see cref="writer"/>.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public virtual void Marshal(IProtocolWriter writer)
        {
            Marshaler.Marshal(this, writer);
        }
        #endregion // IPayload

        #region IWriter
        /// <summary>
        /// Serializes this instance into <see cref="writer"/>.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public virtual void Write(IProtocolWriter writer)
        {
            Write(writer, true);
        }

        /// <summary>
        /// Serializes the current instance using the specified writer.
        /// </summary>
        /// <param name="writer">The writer to write into.</param>
        /// <param name="isTopLevel">Serialization begins at the top-level struct.</param>
        [SuppressMessage("Microsoft.Naming", "CA1716", Justification = "Using reserved word in parameter only")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated code is excepted from analysis")]
        [SuppressMessage("Microsoft.Maintainability", "CA1500", Justification = "Generated code is excepted from analysis")]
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

        /// <summary>
        /// Serializes the provided type using the specified <paramref name="writer"/>.
        /// </summary>
        /// <param name="writer">The writer to write into.</param>
        /// <param name="type">The type to use for serialization.</param>
        public virtual void Write(IProtocolWriter writer, System.Type type)
        {
            if (type == typeof(Variant))
            {
                Write(writer, true);
            }
        }

        /// <summary>
        /// Serializes the current instance using the specified writer.
        /// </summary>
        /// <param name="writer">The writer to write into.</param>
        /// <param name="isTopLevel">Serialization begins at the top-level struct.</param>
        [SuppressMessage("Microsoft.Naming", "CA1716", Justification = "Using reserved word in parameter only")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated code is excepted from analysis")]
        [SuppressMessage("Microsoft.Maintainability", "CA1500", Justification = "Generated code is excepted from analysis")]
        protected void WriteInternal(IProtocolWriter writer, bool isTopLevel)
        {
            bool omitFields = !writer.MayOmitFields;

            writer.WriteStructBegin(Schema.meta, !isTopLevel, true);

            if (omitFields || !Schema.uint_value_meta.default_value.Equals(m_uint_value))
            {                    
#pragma warning disable 162
                writer.WriteFieldBegin(BondDataType.BT_UINT64, 0, Schema.uint_value_meta);
                writer.WriteUInt64(m_uint_value);
#pragma warning restore 162
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_UINT64, 0, Schema.uint_value_meta);
            }
            if (omitFields || !Schema.int_value_meta.default_value.Equals(m_int_value))
            {                    
#pragma warning disable 162
                writer.WriteFieldBegin(BondDataType.BT_INT64, 1, Schema.int_value_meta);
                writer.WriteInt64(m_int_value);
#pragma warning restore 162
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_INT64, 1, Schema.int_value_meta);
            }
            if (omitFields || !Schema.double_value_meta.default_value.Equals(m_double_value))
            {                    
#pragma warning disable 162
                writer.WriteFieldBegin(BondDataType.BT_DOUBLE, 2, Schema.double_value_meta);
                writer.WriteDouble(m_double_value);
#pragma warning restore 162
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_DOUBLE, 2, Schema.double_value_meta);
            }
            if (omitFields || !Schema.string_value_meta.default_value.Equals(m_string_value))
            {                    
#pragma warning disable 162
                writer.WriteFieldBegin(BondDataType.BT_STRING, 3, Schema.string_value_meta);
                writer.WriteString(m_string_value);
#pragma warning restore 162
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_STRING, 3, Schema.string_value_meta);
            }
            if (omitFields || !Schema.wstring_value_meta.default_value.Equals(m_wstring_value))
            {                    
#pragma warning disable 162
                writer.WriteFieldBegin(BondDataType.BT_WSTRING, 4, Schema.wstring_value_meta);
                writer.WriteWString(m_wstring_value);
#pragma warning restore 162
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_WSTRING, 4, Schema.wstring_value_meta);
            }
            if (omitFields || !Schema.nothing_meta.default_value.Equals(m_nothing))
            {                    
#pragma warning disable 162
                writer.WriteFieldBegin(BondDataType.BT_BOOL, 5, Schema.nothing_meta);
                writer.WriteBool(m_nothing);
#pragma warning restore 162
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_BOOL, 5, Schema.nothing_meta);
            }
            
            writer.WriteStructEnd(!isTopLevel);
        }
        #endregion // IWriter

        #region ISchema
        /// <summary>
        /// Gets schema of this instance.
        /// </summary>
        /// <returns>Schema of this instance.</returns>
        public virtual IBondSerializable GetSchema()
        {
            return GetRuntimeSchema();
        }

        /// <summary>
        /// Gets schema of this instance.
        /// </summary>
        /// <returns>Schema of this instance.</returns>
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

        /// <summary>
        /// Describes the current type for the runtime schema.
        /// </summary>
        /// <param name="schema">The schema definition being constructed.</param>
        /// <returns>The type description.</returns>
        public static TypeDef GetTypeDef(SchemaDef schema)
        {
            return new TypeDef
                {
                    id = BondDataType.BT_STRUCT,
                    struct_def = GetStructDef(schema)
                };
        }

        /// <summary>
        /// Register the current struct in the specified schema.
        /// </summary>
        /// <param name="schema">The schema definition being constructed.</param>
        /// <returns>The index of the current struct definition in the schema.</returns>
        protected static UInt16 GetStructDef(SchemaDef schema)
        {
            for (UInt16 i = 0; i < schema.structs.Count; ++i)
                if (schema.structs[i].metadata.qualified_name == Variant.__internal.sc_structQualifiedName)
                    return i;

            var structDef = new StructDef();
            structDef.metadata.name = Variant.__internal.sc_structName;
            structDef.metadata.qualified_name = Variant.__internal.sc_structQualifiedName;
            schema.structs.Add(structDef);

            var fieldDef = new FieldDef();
                                
            fieldDef.id = 0;
            fieldDef.metadata.name = "uint_value";
            fieldDef.metadata.modifier = global::Microsoft.Bond.Modifier.Optional;
            fieldDef.metadata.default_value.nothing = false;
            fieldDef.metadata.default_value.uint_value = 0;
            fieldDef.type.id = BondDataType.BT_UINT64;
            structDef.fields.Add(fieldDef);

            fieldDef = new FieldDef();
                                
            fieldDef.id = 1;
            fieldDef.metadata.name = "int_value";
            fieldDef.metadata.modifier = global::Microsoft.Bond.Modifier.Optional;
            fieldDef.metadata.default_value.nothing = false;
            fieldDef.metadata.default_value.int_value = 0;
            fieldDef.type.id = BondDataType.BT_INT64;
            structDef.fields.Add(fieldDef);

            fieldDef = new FieldDef();
                                
            fieldDef.id = 2;
            fieldDef.metadata.name = "double_value";
            fieldDef.metadata.modifier = global::Microsoft.Bond.Modifier.Optional;
            fieldDef.metadata.default_value.nothing = false;
            fieldDef.metadata.default_value.double_value = 0;
            fieldDef.type.id = BondDataType.BT_DOUBLE;
            structDef.fields.Add(fieldDef);

            fieldDef = new FieldDef();
                                
            fieldDef.id = 3;
            fieldDef.metadata.name = "string_value";
            fieldDef.metadata.modifier = global::Microsoft.Bond.Modifier.Optional;
            fieldDef.metadata.default_value.nothing = false;
            fieldDef.type.id = BondDataType.BT_STRING;
            structDef.fields.Add(fieldDef);

            fieldDef = new FieldDef();
                                
            fieldDef.id = 4;
            fieldDef.metadata.name = "wstring_value";
            fieldDef.metadata.modifier = global::Microsoft.Bond.Modifier.Optional;
            fieldDef.metadata.default_value.nothing = false;
            fieldDef.type.id = BondDataType.BT_WSTRING;
            structDef.fields.Add(fieldDef);

            fieldDef = new FieldDef();
                                
            fieldDef.id = 5;
            fieldDef.metadata.name = "nothing";
            fieldDef.metadata.modifier = global::Microsoft.Bond.Modifier.Optional;
            fieldDef.metadata.default_value.nothing = false;
            fieldDef.metadata.default_value.uint_value = 0;
            fieldDef.type.id = BondDataType.BT_BOOL;
            structDef.fields.Add(fieldDef);

            return unchecked(((UInt16)(schema.structs.Count - 1)));
        }
        #endregion

        #region IMemberwiseComparable
        /// <summary>
        /// Check whether the specified instance matches this instance.
        /// </summary>
        /// <param name="obj">The object to compare to this.</param>
        /// <returns><see langword="true"/> if <see cref="that"/> matches this instance, otherwise <see langword="false"/>.</returns>
        public virtual bool MemberwiseCompare(object obj)
        {
            if (obj == null)
                return false;
            var other = obj as Variant;
            if (other == null)
                return false;
            return MemberwiseCompare(other);
        }

        /// <summary>
        /// Check whether the specified instance matches this instance.
        /// </summary>
        /// <param name="other">The instance to compare to this.</param>
        /// <returns><see langword="true"/> if <see cref="that"/> matches this instance, otherwise <see langword="false"/>.</returns>
        public bool MemberwiseCompare(Variant other)
        {
            if (!MemberwiseCompareQuick(other))
                return false;
            return MemberwiseCompareDeep(other);
        }

        /// <summary>
        /// Quickly check whether the specified instance matches this instance.
        /// </summary>
        /// <param name="that">The instance to compare to this.</param>
        /// <returns><see langword="true"/> if <see cref="that"/> matches this instance, otherwise <see langword="false"/>.</returns>
        protected bool MemberwiseCompareQuick(Variant that)
        {
            bool an = true;
            
            //FIELDS
            an = an && (uint_value == that.uint_value);
            an = an && (int_value == that.int_value);
            an = an && ( Double.IsNaN(double_value) ? Double.IsNaN(that.double_value) : double_value == that.double_value );
            an = an && ((string_value == null) == (that.string_value == null) &&
                        (string_value == null || string_value.Length == that.string_value.Length));
            an = an && ((wstring_value == null) == (that.wstring_value == null) &&
                        (wstring_value == null || wstring_value.Length == that.wstring_value.Length));
            an = an && (nothing == that.nothing);

            return an;
        }

        /// <summary>
        /// Slowly check whether the specified instance matches this instance.
        /// </summary>
        /// <param name="that">The instance to compare to this.</param>
        /// <returns><see langword="true"/> if <see cref="that"/> matches this instance, otherwise <see langword="false"/>.</returns>
        [SuppressMessage("Microsoft.Usage", "CA1801", Justification = "Generated code always has parameters in partial methods")]
        protected bool MemberwiseCompareDeep(Variant that)
        {
            bool an = true;
        
            //FIELDS
            an = an && (string_value == null || this.string_value == that.string_value);
            an = an && (wstring_value == null || this.wstring_value == that.wstring_value);

            return an;
        }
        #endregion

        #region ToString override
        /// <summary>
        /// Convert the instance to a textual format.
        /// </summary>
        /// <returns>A string instance representing this instance.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062", Justification = "Method internally checks for non-null.")]
        public override string ToString()
        {
            return this.ToString(false, '\n');
        }
        
        /// <summary>
        /// Convert the instance to a textual format.
        /// </summary>
        /// <param name="valuesOnly">Include only the values (and exclude the fields names).</param>
        /// <param name="separator">The separator to use, normally '\n' to separate lines, or ',' to separate fields on the same line.</param>
        /// <returns>A string instance representing this instance.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062", Justification = "Method internally checks for non-null.")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated code is excepted from analysis")]
        [SuppressMessage("Microsoft.Maintainability", "CA1500", Justification = "Generated code is excepted from analysis")]
        public string ToString(bool valuesOnly, char separator)
        {
            StringBuilder sb = new StringBuilder();
            
            if (!valuesOnly)
            {
                sb.AppendFormat("{0}{1}{2}{1}", base.ToString(), separator, __internal.sc_structName);
            }

            string format = valuesOnly ? "{1}{2}" : "{0} = {1}{2}";
            sb.AppendFormat(format, "uint_value", uint_value, separator);
            sb.AppendFormat(format, "int_value", int_value, separator);
            sb.AppendFormat(format, "double_value", double_value, separator);
            sb.AppendFormat(format, "string_value", string_value, separator);
            sb.AppendFormat(format, "wstring_value", wstring_value, separator);
            sb.AppendFormat(format, "nothing", nothing, separator);

            return sb.ToString();
        }
        #endregion
    }
}
