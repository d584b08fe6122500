using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Bond;

namespace Microsoft.Applications.Telemetry.DataModels
{
    #pragma warning disable 168    // variable declared but not used
    #pragma warning disable 219    // variable assigned but not used
    #pragma warning disable 162    // unreachable code

    [System.CodeDom.Compiler.GeneratedCode("bondc.exe", null)]
    public class User : Bond.IBondSerializable, Bond.IGenericSerializer
    {
		
        private string m_Username;
        private string m_Prefix;
        private string m_UiVersion;
        private string m_Endpoint;
        private string m_EndpointType;
        private Pstn m_Pstn;
        private Endpoint m_EndpointComposite;
        private Dictionary<string, string> m_UserExtension;
        private string m_Email;
        public string Username
        {
            get
            {
                return m_Username;
            }
            set
            {
                m_Username = value;
            }
        }
        
        public string Prefix
        {
            get
            {
                return m_Prefix;
            }
            set
            {
                m_Prefix = value;
            }
        }
        
        public string UiVersion
        {
            get
            {
                return m_UiVersion;
            }
            set
            {
                m_UiVersion = value;
            }
        }
        
        public string Endpoint
        {
            get
            {
                return m_Endpoint;
            }
            set
            {
                m_Endpoint = value;
            }
        }
        
        public string EndpointType
        {
            get
            {
                return m_EndpointType;
            }
            set
            {
                m_EndpointType = value;
            }
        }
        
        public Pstn Pstn
        {
            get
            {
                return m_Pstn;
            }
            set
            {
                m_Pstn = value;
            }
        }
        
        public Endpoint EndpointComposite
        {
            get
            {
                return m_EndpointComposite;
            }
            set
            {
                m_EndpointComposite = value;
            }
        }
        
        public Dictionary<string, string> UserExtension
        {
            get
            {
                return m_UserExtension;
            }
            set
            {
                m_UserExtension = value;
            }
        }
        
        public string Email
        {
            get
            {
                return m_Email;
            }
            set
            {
                m_Email = value;
            }
        }
			
        public static string GetFullyQualifiedName()
        {
            return "Microsoft.Applications.Telemetry.DataModels.User";
        }

        public User(string username)
            : this()
        {
            if (string.IsNullOrWhiteSpace(username))
                throw new System.ArgumentException("String value cannot be null or whitespace", "username");
            Username = username;
        }

        public User()
        {
            this.Reset();
        }

        public virtual void Reset()
        {
            this.Reset(__internal.sc_structName, __internal.sc_structQualifiedName);
        }

        protected void Reset(string name, string qualifiedName)
        {
            this.ResetImpl(name, qualifiedName);
        }

        private void ResetImpl(string name, string qualifiedName)
        {
            m_Username = null;
            m_Prefix = null;
            m_UiVersion = null;
            m_Endpoint = null;
            m_EndpointType = null;
            m_Pstn = null;
            m_EndpointComposite = null;
            if (m_UserExtension == null)
                m_UserExtension = new Dictionary<string, string>();
            else
                m_UserExtension.Clear();
            m_Email = null;
        }

        public virtual Bond.IBondSerializable Clone()
        {
            var that = new Microsoft.Applications.Telemetry.DataModels.User();
            this.CopyTo(that);
            return that;
        }

        public void CopyTo(Microsoft.Applications.Telemetry.DataModels.User that)
        {
            if (that == null)
                throw new System.ArgumentNullException("that");
            that.Username = this.Username;
            that.Prefix = this.Prefix;
            that.UiVersion = this.UiVersion;
            that.Endpoint = this.Endpoint;
            that.EndpointType = this.EndpointType;
            that.Pstn = this.Pstn == null ? null : (Microsoft.Applications.Telemetry.DataModels.Pstn)this.Pstn.Clone();
            that.EndpointComposite = this.EndpointComposite == null ? null : (Microsoft.Applications.Telemetry.DataModels.Endpoint)this.EndpointComposite.Clone();
            if (this.UserExtension != null)
            {
                if (that.UserExtension == null)
                    that.UserExtension = new Dictionary<string, string>();
                else
                    that.UserExtension.Clear();
                foreach (var _kvp in this.UserExtension)
                {
                    System.String _UserExtension_key = null;
                    System.String _UserExtension_value = null;
                    _UserExtension_key = _kvp.Key;
                    _UserExtension_value = _kvp.Value;
                    that.UserExtension[_UserExtension_key] = _UserExtension_value;
                }
            }
            else
            {
                that.UserExtension = null;
            }
            that.Email = this.Email;
        }


        public virtual void Unmarshal(System.IO.Stream input)
        {
            Bond.Marshaler.Unmarshal(input, this);
        }

        public virtual void Unmarshal(System.IO.Stream input, Bond.IBondSerializable schema)
        {
            Bond.Marshaler.Unmarshal(input, schema as Bond.SchemaDef, this);
        }

        public virtual void Read(Bond.IProtocolReader reader)
        {
            if (!reader.HasCapability(Bond.Protocol.Tagged))
            {
                ReadUntagged(reader);
                return;
            }
            if (reader.HasCapability(Bond.Protocol.Cloneable))
            {
                reader = reader.Clone();
            }
            bool _is_partial_struct_;
            Read(reader, out _is_partial_struct_);
            if (_is_partial_struct_)
                Bond.ReadHelper.SkipPartialStruct(reader);
        }

        public virtual void Read(Bond.IProtocolReader reader, Bond.IBondSerializable schema)
        {
            Read(Bond.ProtocolHelper.CreateReader(reader, schema));
        }

        protected void ReadUntagged(Bond.IProtocolReader reader)
        {
            bool omitted = reader.HasCapability(Bond.Protocol.ReadFieldOmitted);
            this.Reset();
            reader.ReadStructBegin();
            if (!omitted || !reader.ReadFieldOmitted())
            {
                m_Username = reader.ReadString();
            }
            if (!omitted || !reader.ReadFieldOmitted())
            {
                m_Prefix = reader.ReadString();
            }
            if (!omitted || !reader.ReadFieldOmitted())
            {
                m_UiVersion = reader.ReadString();
            }
            if (!omitted || !reader.ReadFieldOmitted())
            {
                m_Endpoint = reader.ReadString();
            }
            if (!omitted || !reader.ReadFieldOmitted())
            {
                m_EndpointType = reader.ReadString();
            }
            if (!omitted || !reader.ReadFieldOmitted())
            {
                ReadField_impl_Pstn(reader, Bond.BondDataType.BT_LIST);
            }
            if (!omitted || !reader.ReadFieldOmitted())
            {
                ReadField_impl_EndpointComposite(reader, Bond.BondDataType.BT_LIST);
            }
            if (!omitted || !reader.ReadFieldOmitted())
            {
                ReadField_impl_UserExtension(reader, Bond.BondDataType.BT_MAP);
            }
            if (!omitted || !reader.ReadFieldOmitted())
            {
                m_Email = reader.ReadString();
            }
            reader.ReadStructEnd();
        }

        protected void Read(Bond.IProtocolReader reader, out bool isPartialStruct)
        {
            this.Reset();
            reader.ReadStructBegin(true);
            while (true)
            {
                Bond.BondDataType type;
                ushort id;
                reader.ReadFieldBegin(out type, out id);
                if (type == Bond.BondDataType.BT_STOP || type == Bond.BondDataType.BT_STOP_BASE)
                {
                    isPartialStruct = type == Bond.BondDataType.BT_STOP_BASE;
                    break;
                }
                switch (id)
                {
                    case 1:
                        m_Username = Bond.ReadHelper.ReadString(reader, type);
                        break;
                    case 2:
                        m_Prefix = Bond.ReadHelper.ReadString(reader, type);
                        break;
                    case 3:
                        m_UiVersion = Bond.ReadHelper.ReadString(reader, type);
                        break;
                    case 4:
                        m_Endpoint = Bond.ReadHelper.ReadString(reader, type);
                        break;
                    case 5:
                        m_EndpointType = Bond.ReadHelper.ReadString(reader, type);
                        break;
                    case 6:
                        ReadField_impl_Pstn(reader, type);
                        break;
                    case 7:
                        ReadField_impl_EndpointComposite(reader, type);
                        break;
                    case 8:
                        ReadField_impl_UserExtension(reader, type);
                        break;
                    case 9:
                        m_Email = Bond.ReadHelper.ReadString(reader, type);
                        break;
                    default:
                        reader.Skip(type);
                        break;
                }
                reader.ReadFieldEnd();
            }
            reader.ReadStructEnd();
        }
    
        private void ReadField_impl_Pstn(Bond.IProtocolReader reader, Bond.BondDataType typeInPayload)
        {
            Bond.ReadHelper.ValidateType(typeInPayload, Bond.BondDataType.BT_LIST);
    
            Bond.BondDataType type_list;
            uint count_list = 0;
            reader.ReadContainerBegin(out count_list, out type_list);
            Bond.ReadHelper.ValidateType(type_list, Bond.BondDataType.BT_STRUCT);
            if (count_list == 1)
            {
                if (m_Pstn == null)
                {
                    m_Pstn = new Microsoft.Applications.Telemetry.DataModels.Pstn();
                }
                Bond.ReadHelper.ReadStruct(reader, m_Pstn, type_list);
            }
            else if (count_list != 0)
            {
                throw new Bond.ProtocolException("Unexpected size for Nullable. Expecting size<=1, got size="+count_list);
            }
            reader.ReadContainerEnd();
        }

        private void ReadField_impl_EndpointComposite(Bond.IProtocolReader reader, Bond.BondDataType typeInPayload)
        {
            Bond.ReadHelper.ValidateType(typeInPayload, Bond.BondDataType.BT_LIST);
    
            Bond.BondDataType type_list;
            uint count_list = 0;
            reader.ReadContainerBegin(out count_list, out type_list);
            Bond.ReadHelper.ValidateType(type_list, Bond.BondDataType.BT_STRUCT);
            if (count_list == 1)
            {
                if (m_EndpointComposite == null)
                {
                    m_EndpointComposite = new Microsoft.Applications.Telemetry.DataModels.Endpoint();
                }
                Bond.ReadHelper.ReadStruct(reader, m_EndpointComposite, type_list);
            }
            else if (count_list != 0)
            {
                throw new Bond.ProtocolException("Unexpected size for Nullable. Expecting size<=1, got size="+count_list);
            }
            reader.ReadContainerEnd();
        }

        private void ReadField_impl_UserExtension(Bond.IProtocolReader reader, Bond.BondDataType typeInPayload)
        {
            Bond.ReadHelper.ValidateType(typeInPayload, Bond.BondDataType.BT_MAP);
    
            Bond.BondDataType type_map;
            Bond.BondDataType type_map_key;
            uint count = 0;
            reader.ReadContainerBegin(out count, out type_map_key, out type_map);
            for (uint _i_map = 0; _i_map < count; ++_i_map)
            {
                System.String key = null;
                System.String val = null;
                key = Bond.ReadHelper.ReadString(reader, type_map_key);
                val = Bond.ReadHelper.ReadString(reader, type_map);
                m_UserExtension[key] = val;
            }
            reader.ReadContainerEnd();
        }

        public virtual void Marshal(Bond.IProtocolWriter writer)
        {
            Bond.Marshaler.Marshal(this, writer);
        }

        public virtual void Write(Bond.IProtocolWriter writer)
        {
            Write(writer, true);
        }

        public void Write(Bond.IProtocolWriter writer, bool isTopLevel)
        {
            if (isTopLevel)
            {
                var writer2 = writer.GetPass0Writer();
                if (writer2 != null)
                {
                    this.WriteInternal(writer2, isTopLevel);
                    this.WriteInternal(writer, isTopLevel);
                    writer.EndDoublePass();
                    return;
                }
            }
            this.WriteInternal(writer, isTopLevel);
        }

        public virtual void Write(Bond.IProtocolWriter writer, System.Type type)
        {
            if(type == typeof(Microsoft.Applications.Telemetry.DataModels.User))
            {
                Write(writer, true);
            }
        }

        protected void WriteInternal(Bond.IProtocolWriter writer, bool isTopLevel)
        {
            bool omitBaseFields = !writer.MayOmitFields;
            writer.WriteStructBegin(User.Schema.meta, !isTopLevel, true);

            if (omitBaseFields || m_Username != null)
            {
                writer.WriteFieldBegin(BondDataType.BT_STRING, 1, User.Schema.Username_metadata);
                writer.WriteString(m_Username);
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_STRING, 1, User.Schema.Username_metadata);
            }

            if (omitBaseFields || m_Prefix != null)
            {
                writer.WriteFieldBegin(BondDataType.BT_STRING, 2, User.Schema.Prefix_metadata);
                writer.WriteString(m_Prefix);
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_STRING, 2, User.Schema.Prefix_metadata);
            }

            if (omitBaseFields || m_UiVersion != null)
            {
                writer.WriteFieldBegin(BondDataType.BT_STRING, 3, User.Schema.UiVersion_metadata);
                writer.WriteString(m_UiVersion);
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_STRING, 3, User.Schema.UiVersion_metadata);
            }

            if (omitBaseFields || m_Endpoint != null)
            {
                writer.WriteFieldBegin(BondDataType.BT_STRING, 4, User.Schema.Endpoint_metadata);
                writer.WriteString(m_Endpoint);
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_STRING, 4, User.Schema.Endpoint_metadata);
            }

            if (omitBaseFields || m_EndpointType != null)
            {
                writer.WriteFieldBegin(BondDataType.BT_STRING, 5, User.Schema.EndpointType_metadata);
                writer.WriteString(m_EndpointType);
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_STRING, 5, User.Schema.EndpointType_metadata);
            }

            uint container_size = m_Pstn == null ? (uint)0 : (uint)1;
            if (omitBaseFields || container_size != 0)
            {

                writer.WriteFieldBegin(BondDataType.BT_LIST, 6, User.Schema.Pstn_metadata);
                writer.WriteContainerBegin(container_size, Bond.BondDataType.BT_STRUCT);
                if (container_size != 0)
                {
                    m_Pstn.Write(writer, true);
                }
                writer.WriteContainerEnd();
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_LIST, 6, User.Schema.Pstn_metadata);
            }

            uint container_size_2 = m_EndpointComposite == null ? (uint)0 : (uint)1;
            if (omitBaseFields || container_size_2 != 0)
            {

                writer.WriteFieldBegin(BondDataType.BT_LIST, 7, User.Schema.EndpointComposite_metadata);
                writer.WriteContainerBegin(container_size_2, Bond.BondDataType.BT_STRUCT);
                if (container_size_2 != 0)
                {
                    m_EndpointComposite.Write(writer, true);
                }
                writer.WriteContainerEnd();
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_LIST, 7, User.Schema.EndpointComposite_metadata);
            }

            uint container_size_3 = (uint)m_UserExtension.Count;
            if (omitBaseFields || container_size_3 != 0)
            {

                writer.WriteFieldBegin(BondDataType.BT_MAP, 8, User.Schema.UserExtension_metadata);
                writer.WriteContainerBegin(container_size_3, Bond.BondDataType.BT_STRING, Bond.BondDataType.BT_STRING);
                foreach (KeyValuePair<string, string> _pair1 in m_UserExtension)
                {
                    writer.WriteString(_pair1.Key);
                    writer.WriteString(_pair1.Value);
                }
                writer.WriteContainerEnd();
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_MAP, 8, User.Schema.UserExtension_metadata);
            }

            if (omitBaseFields || m_Email != null)
            {
                writer.WriteFieldBegin(BondDataType.BT_STRING, 9, User.Schema.Email_metadata);
                writer.WriteString(m_Email);
                writer.WriteFieldEnd();
            }
            else
            {
                writer.WriteFieldOmitted(BondDataType.BT_STRING, 9, User.Schema.Email_metadata);
            }


            writer.WriteStructEnd(!isTopLevel);
        }


        public virtual Bond.IBondSerializable GetSchema()
        {
            return GetRuntimeSchema();
        }

        private static volatile Bond.SchemaDef __schema = null;
        public static Bond.SchemaDef GetRuntimeSchema()
        {
            if (__schema == null)
            {
                var schema = new Bond.SchemaDef();
                schema.root = GetTypeDef(schema);
                __schema = schema;
            }
            return __schema;
        }

        public static Bond.TypeDef GetTypeDef(Bond.SchemaDef schema)
        {
            return new Bond.TypeDef
            {
                id = BondDataType.BT_STRUCT,
                struct_def = GetStructDef(schema)
            };
        }

        protected static ushort GetStructDef(Bond.SchemaDef schema)
        {
            ushort i = 0;
            for (; i < schema.structs.Count; ++i)
            {
                if (schema.structs[i].metadata.qualified_name == __internal.sc_structQualifiedName)
                    return i;
            }
            var structDef = new Bond.StructDef();
            structDef.metadata.name = __internal.sc_structName;
            structDef.metadata.qualified_name = __internal.sc_structQualifiedName;
            schema.structs.Add(structDef);

            var fieldDef = new Bond.FieldDef();
            fieldDef.id = 1;
            fieldDef.metadata.name = "Username";

            fieldDef.metadata.modifier = Bond.Modifier.Optional;

            fieldDef.metadata.default_value.nothing = true;

            fieldDef.type.id = Bond.BondDataType.BT_STRING;
 
            structDef.fields.Add(fieldDef);

            fieldDef = new Bond.FieldDef();
            fieldDef.id = 2;
            fieldDef.metadata.name = "Prefix";

            fieldDef.metadata.modifier = Bond.Modifier.Optional;

            fieldDef.metadata.default_value.nothing = true;

            fieldDef.type.id = Bond.BondDataType.BT_STRING;
 
            structDef.fields.Add(fieldDef);

            fieldDef = new Bond.FieldDef();
            fieldDef.id = 3;
            fieldDef.metadata.name = "UiVersion";

            fieldDef.metadata.modifier = Bond.Modifier.Optional;

            fieldDef.metadata.default_value.nothing = true;

            fieldDef.type.id = Bond.BondDataType.BT_STRING;
 
            structDef.fields.Add(fieldDef);

            fieldDef = new Bond.FieldDef();
            fieldDef.id = 4;
            fieldDef.metadata.name = "Endpoint";

            fieldDef.metadata.modifier = Bond.Modifier.Optional;

            fieldDef.metadata.default_value.nothing = true;

            fieldDef.type.id = Bond.BondDataType.BT_STRING;
 
            structDef.fields.Add(fieldDef);

            fieldDef = new Bond.FieldDef();
            fieldDef.id = 5;
            fieldDef.metadata.name = "EndpointType";

            fieldDef.metadata.modifier = Bond.Modifier.Optional;

            fieldDef.metadata.default_value.nothing = true;

            fieldDef.type.id = Bond.BondDataType.BT_STRING;
 
            structDef.fields.Add(fieldDef);

            fieldDef = new Bond.FieldDef();
            fieldDef.id = 6;
            fieldDef.metadata.name = "Pstn";

            fieldDef.metadata.modifier = Bond.Modifier.Optional;

            fieldDef.metadata.default_value.nothing = false;

            fieldDef.type.id = Bond.BondDataType.BT_LIST;

            fieldDef.type.element = new Bond.TypeDef();
            fieldDef.type.element = Microsoft.Applications.Telemetry.DataModels.Pstn.GetTypeDef(schema);
 
            structDef.fields.Add(fieldDef);

            fieldDef = new Bond.FieldDef();
            fieldDef.id = 7;
            fieldDef.metadata.name = "EndpointComposite";

            fieldDef.metadata.modifier = Bond.Modifier.Optional;

            fieldDef.metadata.default_value.nothing = false;

            fieldDef.type.id = Bond.BondDataType.BT_LIST;

            fieldDef.type.element = new Bond.TypeDef();
            fieldDef.type.element = Microsoft.Applications.Telemetry.DataModels.Endpoint.GetTypeDef(schema);
 
            structDef.fields.Add(fieldDef);

            fieldDef = new Bond.FieldDef();
            fieldDef.id = 8;
            fieldDef.metadata.name = "UserExtension";

            fieldDef.metadata.modifier = Bond.Modifier.Optional;

            fieldDef.metadata.default_value.nothing = false;

            fieldDef.type.id = Bond.BondDataType.BT_MAP;
            
            fieldDef.type.key = new Bond.TypeDef();
            fieldDef.type.element = new Bond.TypeDef();
 
            fieldDef.type.key.id = Bond.BondDataType.BT_STRING;
            fieldDef.type.element.id = Bond.BondDataType.BT_STRING;
            structDef.fields.Add(fieldDef);

            fieldDef = new Bond.FieldDef();
            fieldDef.id = 9;
            fieldDef.metadata.name = "Email";

            fieldDef.metadata.modifier = Bond.Modifier.Optional;

            fieldDef.metadata.default_value.nothing = true;

            fieldDef.type.id = Bond.BondDataType.BT_STRING;
 
            structDef.fields.Add(fieldDef);


            return i;
        }

        public virtual bool MemberwiseCompare(Object obj)
        {
            if(obj == null)
                return false;
            var typed = obj as Microsoft.Applications.Telemetry.DataModels.User;
            if(typed == null)
                return false;
            return MemberwiseCompare(typed);
        }

        public bool MemberwiseCompare(Microsoft.Applications.Telemetry.DataModels.User other)
        {
            if (!MemberwiseCompareQuick(other))
                return false;
            return MemberwiseCompareDeep(other);
        }
        protected bool MemberwiseCompareQuick(Microsoft.Applications.Telemetry.DataModels.User that)
        {
            return true
                && (this.Username == null) == (that.Username == null)
                && (this.Username == null || this.Username.Length == that.Username.Length)
                && (this.Prefix == null) == (that.Prefix == null)
                && (this.Prefix == null || this.Prefix.Length == that.Prefix.Length)
                && (this.UiVersion == null) == (that.UiVersion == null)
                && (this.UiVersion == null || this.UiVersion.Length == that.UiVersion.Length)
                && (this.Endpoint == null) == (that.Endpoint == null)
                && (this.Endpoint == null || this.Endpoint.Length == that.Endpoint.Length)
                && (this.EndpointType == null) == (that.EndpointType == null)
                && (this.EndpointType == null || this.EndpointType.Length == that.EndpointType.Length)
                && (this.Pstn == null) == (that.Pstn == null)
                && (this.EndpointComposite == null) == (that.EndpointComposite == null)
                && (this.UserExtension == null) == (that.UserExtension == null)
                && (this.UserExtension == null || this.UserExtension.Count == that.UserExtension.Count)
                && (this.Email == null) == (that.Email == null)
                && (this.Email == null || this.Email.Length == that.Email.Length)
            ;
        }

        protected bool MemberwiseCompareDeep(Microsoft.Applications.Telemetry.DataModels.User that)
        {
            bool result = true;
            result = result
                &&
                (this.Username == null
                || this.Username == that.Username
                );
            result = result
                &&
                (this.Prefix == null
                || this.Prefix == that.Prefix
                );
            result = result
                &&
                (this.UiVersion == null
                || this.UiVersion == that.UiVersion
                );
            result = result
                &&
                (this.Endpoint == null
                || this.Endpoint == that.Endpoint
                );
            result = result
                &&
                (this.EndpointType == null
                || this.EndpointType == that.EndpointType
                );
            if (result && this.Pstn != null)
            {
                result = result
                    && (this.Pstn == null) == (that.Pstn == null);
                result = result
                    && (
                    (this.Pstn == null)
                    || this.Pstn.MemberwiseCompare(that.Pstn)
                    );
            }
            if (result && this.EndpointComposite != null)
            {
                result = result
                    && (this.EndpointComposite == null) == (that.EndpointComposite == null);
                result = result
                    && (
                    (this.EndpointComposite == null)
                    || this.EndpointComposite.MemberwiseCompare(that.EndpointComposite)
                    );
            }
            if (result && this.UserExtension != null && this.UserExtension.Count != 0)
            {
                foreach (KeyValuePair<string, string> _pair1 in this.UserExtension)
                {
                    System.String thatval = null;
                    result = result
                        && that.UserExtension.TryGetValue(_pair1.Key, out thatval);
                    if (result)
                    {
                        result = result
                            && (thatval == null) == (_pair1.Value == null);
                        result = result
                            && (thatval == null || thatval.Length == _pair1.Value.Length);
                        result = result
                            && (thatval == null || thatval == _pair1.Value);
                    }
                    if (!result) break;
                }
            }
            result = result
                &&
                (this.Email == null
                || this.Email == that.Email
                );
            return result;
        }

        public override string ToString()
        {
            return ToString(false, '\n');
        }

        public string ToString(bool valuesOnly, char separator)
        {
            var sb = new System.Text.StringBuilder();
            string sfmt;
            if (!valuesOnly)
            {
                sb.AppendFormat("{0}{1}{2}{1}", base.ToString(), separator, __internal.sc_structName);
                sfmt = "{0} = {1}{2}";
            }
            else
            {
                sfmt = "{1}{2}";
            }

			sb.AppendFormat(sfmt, "Username", Username, separator);
			sb.AppendFormat(sfmt, "Prefix", Prefix, separator);
			sb.AppendFormat(sfmt, "UiVersion", UiVersion, separator);
			sb.AppendFormat(sfmt, "Endpoint", Endpoint, separator);
			sb.AppendFormat(sfmt, "EndpointType", EndpointType, separator);
            sb.AppendFormat(sfmt, "Pstn", Pstn, separator);
            sb.AppendFormat(sfmt, "EndpointComposite", EndpointComposite, separator);
            sb.AppendFormat(sfmt, "UserExtension", UserExtension, separator);
			sb.AppendFormat(sfmt, "Email", Email, separator);

            return sb.ToString();
        }

        private static class __internal
        {
            public const string s_Username = "Username";
            public const string s_Prefix = "Prefix";
            public const string s_UiVersion = "UiVersion";
            public const string s_Endpoint = "Endpoint";
            public const string s_EndpointType = "EndpointType";
            public const string s_Pstn = "Pstn";
            public const string s_EndpointComposite = "EndpointComposite";
            public const string s_UserExtension = "UserExtension";
            public const string s_Email = "Email";

            public static readonly string sc_structName = User.Schema.meta.name;
            public static readonly string sc_structQualifiedName = User.Schema.meta.qualified_name;
        }

        private static class __ordinals
        {
            public const int Username = 1;
            public const int Prefix = 2;
            public const int UiVersion = 3;
            public const int Endpoint = 4;
            public const int EndpointType = 5;
            public const int Pstn = 6;
            public const int EndpointComposite = 7;
            public const int UserExtension = 8;
            public const int Email = 9;
        }

        private static class Schema
        {
            public static readonly Bond.Metadata meta;
            public static readonly Bond.Metadata Username_metadata;
            public static readonly Bond.Metadata Prefix_metadata;
            public static readonly Bond.Metadata UiVersion_metadata;
            public static readonly Bond.Metadata Endpoint_metadata;
            public static readonly Bond.Metadata EndpointType_metadata;
            public static readonly Bond.Metadata Pstn_metadata;
            public static readonly Bond.Metadata EndpointComposite_metadata;
            public static readonly Bond.Metadata UserExtension_metadata;
            public static readonly Bond.Metadata Email_metadata;

            static Schema()
            {
                Username_metadata = new Bond.Metadata();
                Prefix_metadata = new Bond.Metadata();
                UiVersion_metadata = new Bond.Metadata();
                Endpoint_metadata = new Bond.Metadata();
                EndpointType_metadata = new Bond.Metadata();
                Pstn_metadata = new Bond.Metadata();
                EndpointComposite_metadata = new Bond.Metadata();
                UserExtension_metadata = new Bond.Metadata();
                Email_metadata = new Bond.Metadata();
                meta = new Bond.Metadata();

                {
                    var sb = new System.Text.StringBuilder();
                    sb.Append("User");
                    meta.name = sb.ToString();
                }

                meta.qualified_name = "Microsoft.Applications.Telemetry.DataModels." + meta.name;
                Username_metadata.name = "Username";
                Username_metadata.modifier = Bond.Modifier.Optional;
                Prefix_metadata.name = "Prefix";
                Prefix_metadata.modifier = Bond.Modifier.Optional;
                UiVersion_metadata.name = "UiVersion";
                UiVersion_metadata.modifier = Bond.Modifier.Optional;
                Endpoint_metadata.name = "Endpoint";
                Endpoint_metadata.modifier = Bond.Modifier.Optional;
                EndpointType_metadata.name = "EndpointType";
                EndpointType_metadata.modifier = Bond.Modifier.Optional;
                Pstn_metadata.name = "Pstn";
                Pstn_metadata.modifier = Bond.Modifier.Optional;
                EndpointComposite_metadata.name = "EndpointComposite";
                EndpointComposite_metadata.modifier = Bond.Modifier.Optional;
                UserExtension_metadata.name = "UserExtension";
                UserExtension_metadata.modifier = Bond.Modifier.Optional;
                Email_metadata.name = "Email";
                Email_metadata.modifier = Bond.Modifier.Optional;
            }
        }

    }
}
