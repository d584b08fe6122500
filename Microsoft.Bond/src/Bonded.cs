/*
 * Holds a nested Bond struct either as an already built T or as an unread payload, deserializing
 * it into T only when Value, equality or hashing needs it. Read stores a reader positioned at the
 * struct, plus any marshaled bytes, and later uses read from a Clone of that reader so the payload
 * can be replayed. Write chooses between re-emitting the stored bytes, transcoding the stored
 * payload, or serializing Value, depending on what the writer can do. Copy and Cast move the
 * payload reader or the built value into another Bonded, and a static per-T schema marks the root
 * as bonded.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

namespace Microsoft.Bond
{
    /// <summary>
    /// Bonded<T> allows for lazy deserialization of nested structures.
    /// </summary>
    /// <typeparam name="T">The type of the wrapped object.</typeparam>
    public sealed class Bonded<T> : IBondSerializable, IGenericSerializer where T : IBondSerializable, new()
    {
        /// <summary>
        /// Reader positioned at the start of the unread struct; null when this instance was built
        /// from a value or read eagerly. It is cloned before each read so it stays at that
        /// position.
        /// </summary>
        private IProtocolReader m_data;
        /// <summary>
        /// Marshaled bytes kept from Read, so Write can copy them without marshaling again; a Count
        /// of 0 means there are none.
        /// </summary>
        private ArraySegment<byte> m_marshaledData;
        private T m_value;
        /// <summary>
        /// Lazily read header that exposes the payload's schema name; each Read clears it.
        /// </summary>
        private Polymorphic m_polymorphic;
        private SchemaDef m_schema;

        public Bonded()
        {
        }

        public Bonded(IProtocolReader data)
        {
            Read(data);
        }

        public Bonded(IProtocolReader data, SchemaDef schema)
        {
            Read(data, schema);
        }

        public Bonded(T value)
        {
            m_value = value;
        }

        public T Value
        {
            get { return this.GetValue(); }
            private set { this.m_value = value; }
        }

        private T GetValue()
        {
            // Built on first access; with no payload this yields a default-constructed T, which is
            // then cached.
            if (m_value == null)
            {
                m_value = new T();
                if (m_data != null)
                {
                    m_value.Read(m_data.Clone());
                }
            }

            return m_value;
        }


        public string SchemaName
        {
            get
            {
                // Same lazy pattern as Value: read once from a clone of the payload, or left as a
                // fresh Polymorphic when there is none.
                if (m_polymorphic == null)
                {
                    m_polymorphic = new Polymorphic();
                    if (m_data != null)
                    {
                        m_polymorphic.Read(m_data.Clone());
                    }
                }

                return this.m_polymorphic.bond_meta;
            }
        }

        public void Write(IProtocolWriter writer)
        {
            // A writer without the Marshaling capability gets the cached marshaled bytes, or else
            // a newly marshaled form.
            if (!writer.HasCapability(Protocol.Marshaling))
            {
                if (m_marshaledData.Count != 0)
                {
                    // A length prefix, followed by the cached bytes.
                    writer.WriteUInt32((uint)m_marshaledData.Count);
                    writer.WriteBlob(m_marshaledData);
                }
                else
                {
                    // Passes this method as the callback, so Write runs again with the writer the
                    // marshaler supplies; one of the later branches then writes the payload or
                    // Value if that writer has the Marshaling capability.
                    Marshaler.Marshal(writer, new WriteBonded(this.Write));
                }
            }
            else if (m_data != null && writer.HasCapability(Protocol.StandardLayout))
            {
                // Converts the stored payload straight into the writer's protocol using m_schema,
                // without building a T.
                Transcoder.Transcode(writer, m_data.Clone(), m_schema);
            }
            else
            {
                // Falls back to serializing Value, which deserializes a stored payload first.
                Value.Write(writer);
            }
        }

        public void Write(IProtocolWriter writer, Type type)
        {
            // The type argument is ignored.
            Write(writer);
        }

        [SuppressMessage(
            "Microsoft.Usage",
            "CA2214:DoNotCallOverridableMethodsInConstructors",
            Justification = "We need this to initialize the Bonded<T>.")]
        [SuppressMessage(
            "StyleCop.CSharp.MaintainabilityRules",
            "SA1404:CodeAnalysisSuppressionMustHaveJustification",
            Justification = "Won't modify in place, so justification implicit.")]
        public void Marshal(IProtocolWriter writer)
        {
            Marshaler.Marshal(this, writer);
        }

        public void Read(IProtocolReader reader)
        {
            // Uses the static schema of T, whose root is flagged as bonded.
            m_schema = s_schemaT;
            ReadImpl(reader);
        }

        public void Read(IProtocolReader reader, IBondSerializable schema)
        {
            // m_schema is null when schema is not a SchemaDef; the reader is wrapped for that
            // schema before ReadImpl runs.
            m_schema = schema as SchemaDef;
            ReadImpl(ProtocolHelper.CreateReader(reader, schema));
        }

        [SuppressMessage(
            "Microsoft.Usage",
            "CA2214:DoNotCallOverridableMethodsInConstructors",
            Justification = "We need this to initialize the Bonded<T>.")]
        private void ReadImpl(IProtocolReader reader)
        {
            // Clears state from any earlier Read, so a stale value, header or marshaled buffer
            // never outlives a new payload.
            m_marshaledData = new ArraySegment<byte>();
            m_value = default(T);
            m_polymorphic = null;
            if (!reader.HasCapability(Protocol.Marshaling) || reader.HasCapability(Protocol.Unmarshaled))
            {
                // For non-marshaled or already unmarshaled input, Marshaler.GetReader supplies the
                // payload reader and fills m_marshaledData.
                m_data = Marshaler.GetReader(reader, out m_marshaledData);
            }
            else if (reader.HasCapability(Protocol.Tagged))
            {
                // Tagged protocol: keeps a clone at the struct's start, then skips the struct so
                // the caller's reader continues after it.
                m_data = reader.Clone();
                reader.Skip(BondDataType.BT_STRUCT);
            }
            else
            {
                // Other marshaling readers are read eagerly into a new T; with m_data null,
                // Deserialize throws and copies take the value path.
                m_data = null;
                m_value = new T();
                this.m_value.Read(reader);
            }
        }

        public void Unmarshal(Stream input)
        {
            Marshaler.Unmarshal(input, this);
        }

        public void Unmarshal(Stream input, IBondSerializable schema)
        {
            Marshaler.Unmarshal(input, schema as SchemaDef, this);
        }

        public bool MemberwiseCompare(object that)
        {
            return this.MemberwiseCompare(that as Bonded<T>);
        }

        public bool MemberwiseCompare(Bonded<T> that)
        {
            // Compares deserialized values, so both payloads are read into T first; a null
            // argument, or one that is not a Bonded<T>, gives false.
            return that != null ? this.Value.MemberwiseCompare(that.Value) : false;
        }

        public IBondSerializable GetSchema()
        {
            return GetRuntimeSchema();
        }

        public static SchemaDef GetRuntimeSchema()
        {
            return s_schemaT;
        }

        public override int GetHashCode()
        {
            // Hashing and Equals also go through Value, so they force deserialization of a stored
            // payload.
            return this.Value.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            Bonded<T> that = obj as Bonded<T>;
            if (that != null)
            {
                return Value.Equals(that.Value);
            }

            return false;
        }

        public void Deserialize(IBondSerializable dst)
        {
            // Reads the stored payload into an object the caller chooses, which may differ from T;
            // this needs a payload reader, so instances created from a value or read eagerly
            // throw.
            if (m_data == null)
            {
                throw new BondException("Not supported for the Bonded<> created from object (Bonded<T>(t obj) or un-cloneable stream");
            }

            dst.Read(m_data.Clone());
        }

        public IBondSerializable Clone()
        {
            Bonded<T> that = new Bonded<T>();
            // Deep copy: a built value is cloned, and a payload reader is cloned.
            this.CopyImpl(that, true);
            return that;
        }

        public void CopyTo(IBondSerializable that)
        {
            Bonded<T> that2 = that as Bonded<T>;
            if (that2 == null)
            {
                throw new ArgumentException("Invalid type.");
            }

            this.CopyImpl(that2, true);
        }

        public Bonded<X> Cast<X>() where X : IBondSerializable, new()
        {
            Bonded<X> that = new Bonded<X>();
            // Cast shares the built value instead of cloning it; with a payload, the Bonded<X>
            // later reads the same bytes as an X.
            this.CopyImpl(that, false);
            return that;
        }

        public void CopyTo<X>(Bonded<X> that) where X : IBondSerializable, new()
        {
            this.CopyImpl(that, true);
        }

        private void CopyImpl<X>(Bonded<X> that, bool cloneValue) where X : IBondSerializable, new()
        {
            // Without a payload, the built value must already be an X or the copy throws; with a
            // payload, only the reader and the marshaled bytes are copied and the target
            // deserializes lazily.
            if (m_data == null)
            {
                if (m_value != null && !(m_value is X))
                {
                    throw new BondException(String.Concat("Incompatible types, copying from ", typeof(T), " to ", typeof(X)));
                }

                that.m_value = (X)(m_value != null && cloneValue ? m_value.Clone() : m_value);
                that.m_data = null;
                that.m_marshaledData = new ArraySegment<byte>();
            }
            else
            {
                that.m_value = default(X);
                that.m_data = m_data.Clone();
                that.m_marshaledData = m_marshaledData;
            }
            // m_schema is copied unchanged in both branches, so a Cast result keeps this
            // instance's schema; m_polymorphic is not copied and is read again on demand.
            that.m_schema = this.m_schema;
        }

        private static SchemaDef InitSchemaDef()
        {
            // Works on a clone of T's schema and sets root.bonded_type there; s_schemaT holds one
            // such schema for each closed type T, built when that type is initialized.
            T t = new T();
            SchemaDef schema = t.GetSchema().Clone() as SchemaDef;
            schema.root.bonded_type = true;
            return schema;
        }

        private static readonly SchemaDef s_schemaT = InitSchemaDef();
    }
}
