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
    public class SerializableExceptionBase
        : IBondSerializable
        , IGenericSerializer
    {
        private string m_m_message;
        private static volatile SchemaDef __schema;

        public string m_message
        {
            get { return m_m_message; }
            set { m_m_message = value; }
        }
        #region IBonded
        
        #region Schema Metadata
        private static class Schema
        {
            public static readonly global::Microsoft.Bond.Metadata meta;
            public static readonly global::Microsoft.Bond.Metadata m_message_meta;

            [SuppressMessage("Microsoft.Usage", "CA2222", Justification = "No finalizer so object can be fully initialized in constructor")]
            static Schema()
            {
                StringBuilder strBuilder;
                
                #region meta
                meta = new global::Microsoft.Bond.Metadata();
                m_message_meta = new global::Microsoft.Bond.Metadata();

                strBuilder = new StringBuilder();
                strBuilder.Append("SerializableExceptionBase");
                
                meta.name = strBuilder.ToString();
                meta.qualified_name = "Microsoft.Bond." + meta.name;
                m_message_meta.name = "m_message";
                m_message_meta.modifier = global::Microsoft.Bond.Modifier.Optional;
                #endregion

            }
        }
        #endregion
        
        private static class __internal
        {
            // constants to avoid retyping the name of members as strings
            public const string s_m_message = "m_message";

            // retrieve struct name from metadata to avoid retyping                
            public static readonly string sc_structName          = SerializableExceptionBase.Schema.meta.name;
            public static readonly string sc_structQualifiedName = SerializableExceptionBase.Schema.meta.qualified_name;
        }

        private static class __ordinals
        {
            public const int m_message = unchecked((int)8189);
        }
        #endregion // IBonded

        #region IBondSerializable
        /// <summary>
        /// Gets fully qualified Bond schema name.
        /// </summary>
        public static string GetFullyQualifiedName() { return __internal.sc_structQualifiedName; }

        /// <summary>
        /// Initializes the new instance of the <see cref="SerializableExceptionBase"/> class.
        /// </summary>
        public SerializableExceptionBase() 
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
            m_m_message = string.Empty;
        }
        #endregion // IBondSerializable

        #region ICloneable
        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        public virtual IBondSerializable Clone()
        {
            var that = new SerializableExceptionBase();
            CopyTo(that);
            return that;
        }

        /// <summary>
        /// Make a copy of this instance into <see cref="that"/>.
        /// </summary>
        /// <param name="that">The instance to copy into.</param>
        public void CopyTo(SerializableExceptionBase that)
        {
            if (that == null)
                throw new ArgumentNullException("that");

            that.m_message = m_message;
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
                m_message = reader.ReadString();                           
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
                    case 8189:
                        m_message = ReadHelper.ReadString(reader, __fieldType);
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
            if (type == typeof(SerializableExceptionBase))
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

            if (omitFields || !Schema.m_message_meta.default_value.Equals(m_m_message))
            {                    
#pragma warning disable 162
                writer.WriteFieldBegin(BondDataType.BT_STRING, 8189, Schema.m_message_meta);
                writer.WriteString(m_m_message);
#pragma warning restore 162
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_STRING, 8189, Schema.m_message_meta);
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
                if (schema.structs[i].metadata.qualified_name == SerializableExceptionBase.__internal.sc_structQualifiedName)
                    return i;

            var structDef = new StructDef();
            structDef.metadata.name = SerializableExceptionBase.__internal.sc_structName;
            structDef.metadata.qualified_name = SerializableExceptionBase.__internal.sc_structQualifiedName;
            schema.structs.Add(structDef);

            var fieldDef = new FieldDef();
                                
            fieldDef.id = 8189;
            fieldDef.metadata.name = "m_message";
            fieldDef.metadata.modifier = global::Microsoft.Bond.Modifier.Optional;
            fieldDef.metadata.default_value.nothing = false;
            fieldDef.type.id = BondDataType.BT_STRING;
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
            var other = obj as SerializableExceptionBase;
            if (other == null)
                return false;
            return MemberwiseCompare(other);
        }

        /// <summary>
        /// Check whether the specified instance matches this instance.
        /// </summary>
        /// <param name="other">The instance to compare to this.</param>
        /// <returns><see langword="true"/> if <see cref="that"/> matches this instance, otherwise <see langword="false"/>.</returns>
        public bool MemberwiseCompare(SerializableExceptionBase other)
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
        protected bool MemberwiseCompareQuick(SerializableExceptionBase that)
        {
            bool an = true;
            
            //FIELDS
            an = an && ((m_message == null) == (that.m_message == null) &&
                        (m_message == null || m_message.Length == that.m_message.Length));

            return an;
        }

        /// <summary>
        /// Slowly check whether the specified instance matches this instance.
        /// </summary>
        /// <param name="that">The instance to compare to this.</param>
        /// <returns><see langword="true"/> if <see cref="that"/> matches this instance, otherwise <see langword="false"/>.</returns>
        [SuppressMessage("Microsoft.Usage", "CA1801", Justification = "Generated code always has parameters in partial methods")]
        protected bool MemberwiseCompareDeep(SerializableExceptionBase that)
        {
            bool an = true;
        
            //FIELDS
            an = an && (m_message == null || this.m_message == that.m_message);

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
            sb.AppendFormat(format, "m_message", m_message, separator);

            return sb.ToString();
        }
        #endregion
    }
}
