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
    public class Void
        : IBondSerializable
        , IGenericSerializer
    {
        private static volatile SchemaDef __schema;

        #region IBonded
        
        #region Schema Metadata
        private static class Schema
        {
            public static readonly global::Microsoft.Bond.Metadata meta;

            [SuppressMessage("Microsoft.Usage", "CA2222", Justification = "No finalizer so object can be fully initialized in constructor")]
            static Schema()
            {
                StringBuilder strBuilder;
                
                #region meta
                meta = new global::Microsoft.Bond.Metadata();

                strBuilder = new StringBuilder();
                strBuilder.Append("Void");
                
                meta.name = strBuilder.ToString();
                meta.qualified_name = "Microsoft.Bond." + meta.name;
                #endregion

            }
        }
        #endregion
        
        private static class __internal
        {
            // retrieve struct name from metadata to avoid retyping                
            public static readonly string sc_structName          = Void.Schema.meta.name;
            public static readonly string sc_structQualifiedName = Void.Schema.meta.qualified_name;
        }
        #endregion // IBonded

        #region IBondSerializable
        /// <summary>
        /// Gets fully qualified Bond schema name.
        /// </summary>
        public static string GetFullyQualifiedName() { return __internal.sc_structQualifiedName; }

        /// <summary>
        /// Initializes the new instance of the <see cref="Void"/> class.
        /// </summary>
        public Void() 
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
        }
        #endregion // IBondSerializable

        #region ICloneable
        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        public virtual IBondSerializable Clone()
        {
            var that = new Void();
            CopyTo(that);
            return that;
        }

        /// <summary>
        /// Make a copy of this instance into <see cref="that"/>.
        /// </summary>
        /// <param name="that">The instance to copy into.</param>
        public void CopyTo(Void that)
        {
            if (that == null)
                throw new ArgumentNullException("that");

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
            Reset();

            reader.ReadStructBegin();            
            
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
                reader.Skip(__fieldType);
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
            if (type == typeof(Void))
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
                if (schema.structs[i].metadata.qualified_name == Void.__internal.sc_structQualifiedName)
                    return i;

            var structDef = new StructDef();
            structDef.metadata.name = Void.__internal.sc_structName;
            structDef.metadata.qualified_name = Void.__internal.sc_structQualifiedName;
            schema.structs.Add(structDef);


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
            var other = obj as Void;
            if (other == null)
                return false;
            return MemberwiseCompare(other);
        }

        /// <summary>
        /// Check whether the specified instance matches this instance.
        /// </summary>
        /// <param name="other">The instance to compare to this.</param>
        /// <returns><see langword="true"/> if <see cref="that"/> matches this instance, otherwise <see langword="false"/>.</returns>
        public bool MemberwiseCompare(Void other)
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
        protected bool MemberwiseCompareQuick(Void that)
        {
            bool an = true;
            
            return an;
        }

        /// <summary>
        /// Slowly check whether the specified instance matches this instance.
        /// </summary>
        /// <param name="that">The instance to compare to this.</param>
        /// <returns><see langword="true"/> if <see cref="that"/> matches this instance, otherwise <see langword="false"/>.</returns>
        [SuppressMessage("Microsoft.Usage", "CA1801", Justification = "Generated code always has parameters in partial methods")]
        protected bool MemberwiseCompareDeep(Void that)
        {
            bool an = true;
        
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

            return sb.ToString();
        }
        #endregion
    }
}
