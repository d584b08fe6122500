/*
 * Deserializes a Record from a Bond payload. Unmarshal hands a marshaled stream to the Bond
 * Marshaler, which fills this instance through Read. Read chooses between two paths. The tagged
 * path loops over field headers and dispatches on the field id. The untagged path reads fields in
 * their fixed ordinal order. Both paths start with Reset, so a field missing from the payload
 * keeps its default, and both route container and struct fields through the ReadField_impl
 * helpers. Each helper checks the payload type, reads the container header, fills the
 * already-reset collection or nested object, and closes the container.
 */
namespace Microsoft.Applications.Telemetry.DataModels {

using System.Collections.Generic;
using System.Linq;
using Microsoft.Bond;
using Microsoft.Bond.Internal;

using proto = global::Microsoft.Bond.Protocol;

#pragma warning disable 168
#pragma warning disable 162

public partial class Record : global::Microsoft.Bond.IBondSerializable, global::Microsoft.Bond.IGenericSerializer
{
    /// <summary> 
    /// Reads serialized data using the specified reader 
    /// </summary> 
    /// <param name="input"> 
    /// Buffer to read data from 
    /// </param> 
    public virtual void Unmarshal(global::System.IO.Stream input)
    {
        // Delegates to the Bond Marshaler with this instance as the target, so the protocol comes
        // from the stream and not from the caller.
        global::Microsoft.Bond.Marshaler.Unmarshal(input, this);
    }

    /// <summary> 
    /// Reads serialized data using the specified reader 
    /// </summary> 
    /// <param name="input"> 
    /// Buffer to read data from 
    /// </param> 
    /// <param name="schema"> 
    /// Runtime schema for the type 
    /// </param> 
    public virtual void Unmarshal(global::System.IO.Stream input, global::Microsoft.Bond.IBondSerializable schema)
    {
        // Same, but the data is read through the given runtime schema. The schema is cast with as,
        // so an argument that is not a SchemaDef arrives as null.
        global::Microsoft.Bond.Marshaler.Unmarshal(input, schema as global::Microsoft.Bond.SchemaDef, this);
    }

    /// <summary> 
    /// Reads serialized data using the specified reader 
    /// </summary> 
    /// <param name="reader"> 
    /// Protocol reader to read data from 
    /// </param> 
    public virtual void Read(global::Microsoft.Bond.IProtocolReader reader)
    {
        // Untagged protocols carry no field ids, so their fields can only be read by position.
        // ReadUntagged expects exactly the field order that WriteInternal produces.
        if (!reader.HasCapability(global::Microsoft.Bond.Protocol.Tagged))
        {
            ReadUntagged(reader);
        }
        else
        {
            // When the reader offers the Cloneable capability, the read goes through a clone of it
            // instead of the instance passed in.
            if (reader.HasCapability(global::Microsoft.Bond.Protocol.Cloneable))
            {
                reader = reader.Clone();
            }
            bool isPartialStruct;
            // A base-stop marker means this type's fields ended while the payload still holds more
            // struct data. SkipPartialStruct consumes that remainder so the reader is left past
            // the whole struct.
            Read(reader, out isPartialStruct);
            if (isPartialStruct)
                global::Microsoft.Bond.ReadHelper.SkipPartialStruct(reader);
        }
    }

    /// <summary> 
    /// Reads serialized data using the specified reader 
    /// </summary> 
    /// <param name="reader"> 
    /// Protocol reader to read data from 
    /// </param> 
    /// <param name="schema"> 
    /// Runtime schema for the type 
    /// </param> 
    public virtual void Read(global::Microsoft.Bond.IProtocolReader reader, global::Microsoft.Bond.IBondSerializable schema)
    {
        // Wraps the reader with ProtocolHelper so it follows the supplied runtime schema, then
        // takes the ordinary path above.
        Read(global::Microsoft.Bond.ProtocolHelper.CreateReader(reader, schema));
    }

    /// <summary> 
    /// Reads serialized data using the specified reader 
    /// </summary> 
    /// <param name="reader"> 
    /// Protocol reader to read data from 
    /// </param> 
    /// <param name="isPartialStruct"> 
    /// If the struct was read partially, will be set to true, otherwise set to false. 
    /// </param> 
    protected void Read(global::Microsoft.Bond.IProtocolReader reader, out bool isPartialStruct)
    {
        // Reset comes first. A tagged payload lists only the fields it contains, so every absent
        // field must already hold its default, and collections must be empty because the helpers
        // append to them.
        Reset();

        // Starts the struct; every ReadFieldBegin below is paired with a ReadFieldEnd, and the
        // loop ends on a stop marker.
        reader.ReadStructBegin(true);
        while (true)
        {
            // Placeholders; ReadFieldBegin overwrites both before they are used.
            global::Microsoft.Bond.BondDataType type_ = global::Microsoft.Bond.BondDataType.BT_STOP;
            ushort id_ = 65535;
            reader.ReadFieldBegin(out type_, out id_);
            // BT_STOP ends the struct. BT_STOP_BASE ends only a base portion and is reported so
            // the public Read can skip what follows.
            if (type_ == global::Microsoft.Bond.BondDataType.BT_STOP || type_ == global::Microsoft.Bond.BondDataType.BT_STOP_BASE)
            {
                isPartialStruct = type_ == global::Microsoft.Bond.BondDataType.BT_STOP_BASE;
                break;
            }

            // Dispatch is on the field id in the payload, not on position, so fields may arrive in
            // any order. A repeated scalar keeps its last value, while a repeated container field
            // appends to what earlier occurrences added.
            switch (id_)
            {
            // Scalar fields go through ReadHelper, which receives the payload type together with
            // the reader.
            case 1: Id = global::Microsoft.Bond.ReadHelper.ReadString(reader, type_);
                break;
            case 2: ReadField_impl_Context(reader, type_);
                break;
            // 64-bit value assigned through the property.
            case 3: Timestamp = global::Microsoft.Bond.ReadHelper.ReadInt64(reader, type_);
                break;
            case 4: ReadField_impl_ConfigurationIds(reader, type_);
                break;
            case 5: Type = global::Microsoft.Bond.ReadHelper.ReadString(reader, type_);
                break;
            case 6: EventType = global::Microsoft.Bond.ReadHelper.ReadString(reader, type_);
                break;
            // 32-bit value assigned through the property.
            case 7: ResultCode = global::Microsoft.Bond.ReadHelper.ReadInt32(reader, type_);
                break;
            case 8: ResultDetail = global::Microsoft.Bond.ReadHelper.ReadString(reader, type_);
                break;
            case 9: ResultValue = global::Microsoft.Bond.ReadHelper.ReadString(reader, type_);
                break;
            case 10: InitiatingUser = global::Microsoft.Bond.ReadHelper.ReadString(reader, type_);
                break;
            case 11: InitiatingUserEndpoint = global::Microsoft.Bond.ReadHelper.ReadString(reader, type_);
                break;
            case 12: ReadField_impl_TargetUsers(reader, type_);
                break;
            case 13: ReadField_impl_Extension(reader, type_);
                break;
            case 14: SampleTimestamp = global::Microsoft.Bond.ReadHelper.ReadInt64(reader, type_);
                break;
            case 15: SampleRate = global::Microsoft.Bond.ReadHelper.ReadString(reader, type_);
                break;
            case 16: ReadField_impl_SamplingData(reader, type_);
                break;
            case 17: InitiatingUiVersion = global::Microsoft.Bond.ReadHelper.ReadString(reader, type_);
                break;
            case 18: ReadField_impl_PstnNumbers(reader, type_);
                break;
            case 19: ReadField_impl_ContextIds(reader, type_);
                break;
            case 20: InitiatingUserEndpointType = global::Microsoft.Bond.ReadHelper.ReadString(reader, type_);
                break;
            case 21: ReadField_impl_InitiatingUserComposite(reader, type_);
                break;
            case 22: ReadField_impl_TargetUsersComposite(reader, type_);
                break;
            case 23: ReadField_impl_PstnNumbersComposite(reader, type_);
                break;
            // The enum travels as a 32-bit integer and is cast back. A number with no matching
            // RecordType member is kept as is, which C# enum casts allow.
            case 24: RecordType = (Microsoft.Applications.Telemetry.DataModels.RecordType)global::Microsoft.Bond.ReadHelper.ReadInt32(reader, type_);
                break;
            case 25: ReadField_impl_ExtensionInt64(reader, type_);
                break;
            case 26: ReadField_impl_ExtensionDouble(reader, type_);
                break;
            // There is no case for id 27, so a field with that id falls through to Skip like any
            // other unknown id.
            case 28: ReadField_impl_ConferenceComposite(reader, type_);
                break;
            case 29: ReadField_impl_ExceptionInfo(reader, type_);
                break;
            case 30: ReadField_impl_PIIExtensions(reader, type_);
                break;
            case 31: ReadField_impl_TypedExtensionBoolean(reader, type_);
                break;
            case 32: ReadField_impl_TypedExtensionDateTime(reader, type_);
                break;
            case 33: ReadField_impl_TypedExtensionInt64(reader, type_);
                break;
            case 34: ReadField_impl_TypedExtensionDouble(reader, type_);
                break;
            case 35: ReadField_impl_TypedExtensionGuid(reader, type_);
                break;
            // Unknown ids are skipped according to their type, so a payload carrying fields this
            // type lacks still parses.
            default: reader.Skip(type_);
                break;
            }
            // Closes the current field whichever case handled it, including the skipped ones.
            reader.ReadFieldEnd();
        }
        // Reached only through the break on a stop marker.
        reader.ReadStructEnd();
    }

    /// <summary>
    /// Untagged counterpart. Fields have no ids and come strictly in ordinal order, so every step
    /// below must stay in the order WriteInternal writes them. Inserting or moving one step shifts
    /// the reading of every later field.
    /// </summary>
    protected void ReadUntagged(global::Microsoft.Bond.IProtocolReader reader)
    {
        // True when the reader can tell for each field whether the writer omitted it. Without that
        // capability every field is taken as present and read.
        bool noFieldOmitted = reader.HasCapability(global::Microsoft.Bond.Protocol.ReadFieldOmitted);

        // Reset gives omitted fields their defaults, as in the tagged path.
        Reset();

        reader.ReadStructBegin();
        // Each field is read unless the reader reports it omitted; an omitted field keeps the
        // value Reset gave it.
        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            Id = reader.ReadString();

        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            ReadField_impl_Context(reader, global::Microsoft.Bond.BondDataType.BT_LIST);

        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            Timestamp = reader.ReadInt64();

        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            ReadField_impl_ConfigurationIds(reader, global::Microsoft.Bond.BondDataType.BT_MAP);

        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            Type = reader.ReadString();

        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            EventType = reader.ReadString();

        // 32-bit integer read directly from the reader.
        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            ResultCode = reader.ReadInt32();

        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            ResultDetail = reader.ReadString();

        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            ResultValue = reader.ReadString();

        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            InitiatingUser = reader.ReadString();

        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            InitiatingUserEndpoint = reader.ReadString();

        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            ReadField_impl_TargetUsers(reader, global::Microsoft.Bond.BondDataType.BT_LIST);

        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            ReadField_impl_Extension(reader, global::Microsoft.Bond.BondDataType.BT_MAP);

        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            SampleTimestamp = reader.ReadInt64();

        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            SampleRate = reader.ReadString();

        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            ReadField_impl_SamplingData(reader, global::Microsoft.Bond.BondDataType.BT_MAP);

        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            InitiatingUiVersion = reader.ReadString();

        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            ReadField_impl_PstnNumbers(reader, global::Microsoft.Bond.BondDataType.BT_MAP);

        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            ReadField_impl_ContextIds(reader, global::Microsoft.Bond.BondDataType.BT_MAP);

        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            InitiatingUserEndpointType = reader.ReadString();

        // Nullable composite fields are encoded as lists, hence BT_LIST here even though the
        // member holds a single User.
        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            ReadField_impl_InitiatingUserComposite(reader, global::Microsoft.Bond.BondDataType.BT_LIST);

        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            ReadField_impl_TargetUsersComposite(reader, global::Microsoft.Bond.BondDataType.BT_LIST);

        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            ReadField_impl_PstnNumbersComposite(reader, global::Microsoft.Bond.BondDataType.BT_MAP);

        // The enum is read as its 32-bit integer value.
        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            RecordType = (Microsoft.Applications.Telemetry.DataModels.RecordType)reader.ReadInt32();

        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            ReadField_impl_ExtensionInt64(reader, global::Microsoft.Bond.BondDataType.BT_MAP);

        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            ReadField_impl_ExtensionDouble(reader, global::Microsoft.Bond.BondDataType.BT_MAP);

        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            ReadField_impl_ConferenceComposite(reader, global::Microsoft.Bond.BondDataType.BT_LIST);

        // Like the other nullable struct fields, this is read as a list of zero or one element.
        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            ReadField_impl_ExceptionInfo(reader, global::Microsoft.Bond.BondDataType.BT_LIST);

        // When present, this creates m_PIIExtensions, which Reset left null.
        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            ReadField_impl_PIIExtensions(reader, global::Microsoft.Bond.BondDataType.BT_MAP);

        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            ReadField_impl_TypedExtensionBoolean(reader, global::Microsoft.Bond.BondDataType.BT_MAP);

        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            ReadField_impl_TypedExtensionDateTime(reader, global::Microsoft.Bond.BondDataType.BT_MAP);

        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            ReadField_impl_TypedExtensionInt64(reader, global::Microsoft.Bond.BondDataType.BT_MAP);

        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            ReadField_impl_TypedExtensionDouble(reader, global::Microsoft.Bond.BondDataType.BT_MAP);

        if (!noFieldOmitted || !reader.ReadFieldOmitted())
            ReadField_impl_TypedExtensionGuid(reader, global::Microsoft.Bond.BondDataType.BT_MAP);
        reader.ReadStructEnd();
    }

    /// <summary>
    /// Reads a list of strings and appends each one to m_Context, which Reset has emptied. Capacity
    /// is raised once to the announced count so the appends do not reallocate. For example, a count
    /// of 3 with capacity 0 sets capacity to 3 before the loop.
    /// </summary>
    private void ReadField_impl_Context(global::Microsoft.Bond.IProtocolReader reader, global::Microsoft.Bond.BondDataType typeInPayload)
    {
        // Checks that the payload declares a list here before any element is read.
        global::Microsoft.Bond.ReadHelper.ValidateType(typeInPayload, global::Microsoft.Bond.BondDataType.BT_LIST);

        global::Microsoft.Bond.BondDataType elementType;
        uint count;
        // The container header supplies the count and the element type. The element type is passed
        // to each string read.
        reader.ReadContainerBegin(out count, out elementType);
        // Capacity is only ever raised, never lowered.
        if ((uint)(m_Context.Capacity) < count) { m_Context.Capacity = (int)count; }

        for (uint i = 0; i < count; ++i)
        {
            string elem;

            elem = global::Microsoft.Bond.ReadHelper.ReadString(reader, elementType);

            // Elements keep payload order.
            m_Context.Add(elem);
        }

        // Each ReadContainerBegin is closed by ReadContainerEnd, including for an empty list.
        reader.ReadContainerEnd();
    }

    /// <summary>
    /// Reads a string-to-string map into m_ConfigurationIds, which Reset has emptied.
    /// </summary>
    private void ReadField_impl_ConfigurationIds(global::Microsoft.Bond.IProtocolReader reader, global::Microsoft.Bond.BondDataType typeInPayload)
    {
        global::Microsoft.Bond.ReadHelper.ValidateType(typeInPayload, global::Microsoft.Bond.BondDataType.BT_MAP);

        global::Microsoft.Bond.BondDataType keyType;
        global::Microsoft.Bond.BondDataType valueType;
        uint count;
        // The map header gives the entry count and separate key and value types, each passed to
        // its own read.
        reader.ReadContainerBegin(out count, out keyType, out valueType);

        for (uint i = 0; i < count; ++i)
        {
            string key;
            string value;

            key = global::Microsoft.Bond.ReadHelper.ReadString(reader, keyType);
            value = global::Microsoft.Bond.ReadHelper.ReadString(reader, valueType);
            // Entries are stored with the indexer, so a key repeated in the payload keeps its
            // later value instead of throwing as Add would. Example: entries ("a","1") then
            // ("a","2") leave "a" mapped to "2".
            m_ConfigurationIds[key] = value;
        }

        reader.ReadContainerEnd();
    }

    /// <summary>
    /// Reads a list of strings into m_TargetUsers, in the same way as the Context helper.
    /// </summary>
    private void ReadField_impl_TargetUsers(global::Microsoft.Bond.IProtocolReader reader, global::Microsoft.Bond.BondDataType typeInPayload)
    {
        global::Microsoft.Bond.ReadHelper.ValidateType(typeInPayload, global::Microsoft.Bond.BondDataType.BT_LIST);

        global::Microsoft.Bond.BondDataType elementType;
        uint count;
        reader.ReadContainerBegin(out count, out elementType);
        // Capacity is raised once to the announced count.
        if ((uint)(m_TargetUsers.Capacity) < count) { m_TargetUsers.Capacity = (int)count; }

        for (uint i = 0; i < count; ++i)
        {
            string elem;

            elem = global::Microsoft.Bond.ReadHelper.ReadString(reader, elementType);

            m_TargetUsers.Add(elem);
        }

        reader.ReadContainerEnd();
    }

    /// <summary>
    /// String-to-string map; a repeated key keeps the later value.
    /// </summary>
    private void ReadField_impl_Extension(global::Microsoft.Bond.IProtocolReader reader, global::Microsoft.Bond.BondDataType typeInPayload)
    {
        global::Microsoft.Bond.ReadHelper.ValidateType(typeInPayload, global::Microsoft.Bond.BondDataType.BT_MAP);

        global::Microsoft.Bond.BondDataType keyType;
        global::Microsoft.Bond.BondDataType valueType;
        uint count;
        reader.ReadContainerBegin(out count, out keyType, out valueType);

        for (uint i = 0; i < count; ++i)
        {
            string key;
            string value;

            key = global::Microsoft.Bond.ReadHelper.ReadString(reader, keyType);
            value = global::Microsoft.Bond.ReadHelper.ReadString(reader, valueType);
            m_Extension[key] = value;
        }

        reader.ReadContainerEnd();
    }

    /// <summary>
    /// Map from string to a list of 64-bit integers. Each value list is read as a nested container
    /// with its own header and end marker, inside the outer map container.
    /// </summary>
    private void ReadField_impl_SamplingData(global::Microsoft.Bond.IProtocolReader reader, global::Microsoft.Bond.BondDataType typeInPayload)
    {
        global::Microsoft.Bond.ReadHelper.ValidateType(typeInPayload, global::Microsoft.Bond.BondDataType.BT_MAP);

        global::Microsoft.Bond.BondDataType keyType;
        global::Microsoft.Bond.BondDataType valueType;
        uint count;
        reader.ReadContainerBegin(out count, out keyType, out valueType);
        // The value type must be a list before the loop reads nested containers.
        global::Microsoft.Bond.ReadHelper.ValidateType(valueType, global::Microsoft.Bond.BondDataType.BT_LIST);

        for (uint i = 0; i < count; ++i)
        {
            string key;
            // A new list for every key, so entries never share a list.
            global::System.Collections.Generic.List<long> value = new global::System.Collections.Generic.List<long>();

            key = global::Microsoft.Bond.ReadHelper.ReadString(reader, keyType);
            {
                global::Microsoft.Bond.BondDataType elementType;
                uint count_;
                // The nested header gives the inner count and element type, separate from the
                // outer map's count.
                reader.ReadContainerBegin(out count_, out elementType);
                // Capacity is raised once to the inner count.
                if ((uint)(value.Capacity) < count_) { value.Capacity = (int)count_; }

                for (uint i_ = 0; i_ < count_; ++i_)
                {
                    long elem;

                    elem = global::Microsoft.Bond.ReadHelper.ReadInt64(reader, elementType);

                    value.Add(elem);
                }

                reader.ReadContainerEnd();
            }
            // A repeated key replaces the earlier list.
            m_SamplingData[key] = value;
        }

        reader.ReadContainerEnd();
    }

    /// <summary>
    /// String-to-string map; a repeated key keeps the later value.
    /// </summary>
    private void ReadField_impl_PstnNumbers(global::Microsoft.Bond.IProtocolReader reader, global::Microsoft.Bond.BondDataType typeInPayload)
    {
        global::Microsoft.Bond.ReadHelper.ValidateType(typeInPayload, global::Microsoft.Bond.BondDataType.BT_MAP);

        global::Microsoft.Bond.BondDataType keyType;
        global::Microsoft.Bond.BondDataType valueType;
        uint count;
        reader.ReadContainerBegin(out count, out keyType, out valueType);

        for (uint i = 0; i < count; ++i)
        {
            string key;
            string value;

            key = global::Microsoft.Bond.ReadHelper.ReadString(reader, keyType);
            value = global::Microsoft.Bond.ReadHelper.ReadString(reader, valueType);
            m_PstnNumbers[key] = value;
        }

        reader.ReadContainerEnd();
    }

    /// <summary>
    /// String-to-string map read the same way as ConfigurationIds.
    /// </summary>
    private void ReadField_impl_ContextIds(global::Microsoft.Bond.IProtocolReader reader, global::Microsoft.Bond.BondDataType typeInPayload)
    {
        global::Microsoft.Bond.ReadHelper.ValidateType(typeInPayload, global::Microsoft.Bond.BondDataType.BT_MAP);

        global::Microsoft.Bond.BondDataType keyType;
        global::Microsoft.Bond.BondDataType valueType;
        uint count;
        reader.ReadContainerBegin(out count, out keyType, out valueType);

        for (uint i = 0; i < count; ++i)
        {
            string key;
            string value;

            key = global::Microsoft.Bond.ReadHelper.ReadString(reader, keyType);
            value = global::Microsoft.Bond.ReadHelper.ReadString(reader, valueType);
            m_ContextIds[key] = value;
        }

        reader.ReadContainerEnd();
    }

    /// <summary>
    /// Nullable field: the payload holds a list of zero or one User struct. A count of 1 reads the
    /// struct. A count of 0 leaves the member as Reset left it, which is null. Any other count,
    /// such as 2, raises a ProtocolException before the container is closed.
    /// </summary>
    private void ReadField_impl_InitiatingUserComposite(global::Microsoft.Bond.IProtocolReader reader, global::Microsoft.Bond.BondDataType typeInPayload)
    {
        global::Microsoft.Bond.ReadHelper.ValidateType(typeInPayload, global::Microsoft.Bond.BondDataType.BT_LIST);

        global::Microsoft.Bond.BondDataType elementType;
        uint count = 0;
        reader.ReadContainerBegin(out count, out elementType);
        // The element type must be a struct.
        global::Microsoft.Bond.ReadHelper.ValidateType(elementType, global::Microsoft.Bond.BondDataType.BT_STRUCT);

        if (count == 1)
        {
            // Reset has set the member to null, so a new User is created here. The null check
            // keeps an existing instance otherwise.
            if (m_InitiatingUserComposite == null) { m_InitiatingUserComposite = new User(); }

            // ReadStruct fills the User from the reader, using the element type from the header.
            global::Microsoft.Bond.ReadHelper.ReadStruct(reader, m_InitiatingUserComposite, elementType);
        }
        else if (count != 0)
        {
            throw new global::Microsoft.Bond.ProtocolException("Unexpected size for Nullable. Expecting size<=1, got size=" + count);
        }

        reader.ReadContainerEnd();
    }

    /// <summary>
    /// Each struct element becomes a new User, appended in payload order.
    /// </summary>
    private void ReadField_impl_TargetUsersComposite(global::Microsoft.Bond.IProtocolReader reader, global::Microsoft.Bond.BondDataType typeInPayload)
    {
        global::Microsoft.Bond.ReadHelper.ValidateType(typeInPayload, global::Microsoft.Bond.BondDataType.BT_LIST);

        global::Microsoft.Bond.BondDataType elementType;
        uint count;
        reader.ReadContainerBegin(out count, out elementType);
        // The element type must be a struct before any element is read.
        global::Microsoft.Bond.ReadHelper.ValidateType(elementType, global::Microsoft.Bond.BondDataType.BT_STRUCT);
        // Capacity is raised once to the announced count.
        if ((uint)(m_TargetUsersComposite.Capacity) < count) { m_TargetUsersComposite.Capacity = (int)count; }

        for (uint i = 0; i < count; ++i)
        {
            User elem = new User();

            global::Microsoft.Bond.ReadHelper.ReadStruct(reader, elem, elementType);

            m_TargetUsersComposite.Add(elem);
        }

        reader.ReadContainerEnd();
    }

    /// <summary>
    /// Map of string to Pstn structs; each value is a new Pstn filled by ReadStruct.
    /// </summary>
    private void ReadField_impl_PstnNumbersComposite(global::Microsoft.Bond.IProtocolReader reader, global::Microsoft.Bond.BondDataType typeInPayload)
    {
        global::Microsoft.Bond.ReadHelper.ValidateType(typeInPayload, global::Microsoft.Bond.BondDataType.BT_MAP);

        global::Microsoft.Bond.BondDataType keyType;
        global::Microsoft.Bond.BondDataType valueType;
        uint count;
        reader.ReadContainerBegin(out count, out keyType, out valueType);
        // The value type must be a struct.
        global::Microsoft.Bond.ReadHelper.ValidateType(valueType, global::Microsoft.Bond.BondDataType.BT_STRUCT);

        for (uint i = 0; i < count; ++i)
        {
            string key;
            Pstn value = new Pstn();

            key = global::Microsoft.Bond.ReadHelper.ReadString(reader, keyType);
            global::Microsoft.Bond.ReadHelper.ReadStruct(reader, value, valueType);
            // A repeated key replaces the earlier Pstn.
            m_PstnNumbersComposite[key] = value;
        }

        reader.ReadContainerEnd();
    }

    /// <summary>
    /// String-to-int64 map; a repeated key keeps the later value.
    /// </summary>
    private void ReadField_impl_ExtensionInt64(global::Microsoft.Bond.IProtocolReader reader, global::Microsoft.Bond.BondDataType typeInPayload)
    {
        global::Microsoft.Bond.ReadHelper.ValidateType(typeInPayload, global::Microsoft.Bond.BondDataType.BT_MAP);

        global::Microsoft.Bond.BondDataType keyType;
        global::Microsoft.Bond.BondDataType valueType;
        uint count;
        reader.ReadContainerBegin(out count, out keyType, out valueType);

        for (uint i = 0; i < count; ++i)
        {
            string key;
            long value;

            key = global::Microsoft.Bond.ReadHelper.ReadString(reader, keyType);
            value = global::Microsoft.Bond.ReadHelper.ReadInt64(reader, valueType);
            m_ExtensionInt64[key] = value;
        }

        reader.ReadContainerEnd();
    }

    /// <summary>
    /// String-to-double map read the same way.
    /// </summary>
    private void ReadField_impl_ExtensionDouble(global::Microsoft.Bond.IProtocolReader reader, global::Microsoft.Bond.BondDataType typeInPayload)
    {
        global::Microsoft.Bond.ReadHelper.ValidateType(typeInPayload, global::Microsoft.Bond.BondDataType.BT_MAP);

        global::Microsoft.Bond.BondDataType keyType;
        global::Microsoft.Bond.BondDataType valueType;
        uint count;
        reader.ReadContainerBegin(out count, out keyType, out valueType);

        for (uint i = 0; i < count; ++i)
        {
            string key;
            double value;

            key = global::Microsoft.Bond.ReadHelper.ReadString(reader, keyType);
            value = global::Microsoft.Bond.ReadHelper.ReadDouble(reader, valueType);
            m_ExtensionDouble[key] = value;
        }

        reader.ReadContainerEnd();
    }

    /// <summary>
    /// Nullable Conference, encoded as a list of zero or one struct. The rules for counts 0, 1 and
    /// more are the same as for InitiatingUserComposite.
    /// </summary>
    private void ReadField_impl_ConferenceComposite(global::Microsoft.Bond.IProtocolReader reader, global::Microsoft.Bond.BondDataType typeInPayload)
    {
        global::Microsoft.Bond.ReadHelper.ValidateType(typeInPayload, global::Microsoft.Bond.BondDataType.BT_LIST);

        global::Microsoft.Bond.BondDataType elementType;
        uint count = 0;
        reader.ReadContainerBegin(out count, out elementType);
        global::Microsoft.Bond.ReadHelper.ValidateType(elementType, global::Microsoft.Bond.BondDataType.BT_STRUCT);

        if (count == 1)
        {
            // A new Conference is created when the member is null, as it is after Reset.
            if (m_ConferenceComposite == null) { m_ConferenceComposite = new Conference(); }

            global::Microsoft.Bond.ReadHelper.ReadStruct(reader, m_ConferenceComposite, elementType);
        }
        else if (count != 0)
        {
            throw new global::Microsoft.Bond.ProtocolException("Unexpected size for Nullable. Expecting size<=1, got size=" + count);
        }

        reader.ReadContainerEnd();
    }

    /// <summary>
    /// Nullable ExceptionInfo with the same zero-or-one list rules; a count above 1 throws.
    /// </summary>
    private void ReadField_impl_ExceptionInfo(global::Microsoft.Bond.IProtocolReader reader, global::Microsoft.Bond.BondDataType typeInPayload)
    {
        global::Microsoft.Bond.ReadHelper.ValidateType(typeInPayload, global::Microsoft.Bond.BondDataType.BT_LIST);

        global::Microsoft.Bond.BondDataType elementType;
        uint count = 0;
        reader.ReadContainerBegin(out count, out elementType);
        global::Microsoft.Bond.ReadHelper.ValidateType(elementType, global::Microsoft.Bond.BondDataType.BT_STRUCT);

        if (count == 1)
        {
            // A new ExceptionInfo is created when the member is null, as it is after Reset.
            if (m_ExceptionInfo == null) { m_ExceptionInfo = new Microsoft.Applications.Telemetry.DataModels.ExceptionInfo(); }

            global::Microsoft.Bond.ReadHelper.ReadStruct(reader, m_ExceptionInfo, elementType);
        }
        else if (count != 0)
        {
            throw new global::Microsoft.Bond.ProtocolException("Unexpected size for Nullable. Expecting size<=1, got size=" + count);
        }

        reader.ReadContainerEnd();
    }

    /// <summary>
    /// String-to-PII map whose member may be null.
    /// </summary>
    private void ReadField_impl_PIIExtensions(global::Microsoft.Bond.IProtocolReader reader, global::Microsoft.Bond.BondDataType typeInPayload)
    {
        global::Microsoft.Bond.ReadHelper.ValidateType(typeInPayload, global::Microsoft.Bond.BondDataType.BT_MAP);
        // Reset leaves m_PIIExtensions null, so the map is created as soon as the field appears,
        // even with zero entries. A payload without the field keeps it null.
        if (m_PIIExtensions == null) { m_PIIExtensions = new global::System.Collections.Generic.Dictionary<string, PII>(); }

        global::Microsoft.Bond.BondDataType keyType;
        global::Microsoft.Bond.BondDataType valueType;
        uint count;
        reader.ReadContainerBegin(out count, out keyType, out valueType);
        // The value type must be a struct.
        global::Microsoft.Bond.ReadHelper.ValidateType(valueType, global::Microsoft.Bond.BondDataType.BT_STRUCT);

        for (uint i = 0; i < count; ++i)
        {
            string key;
            PII value = new PII();

            key = global::Microsoft.Bond.ReadHelper.ReadString(reader, keyType);
            global::Microsoft.Bond.ReadHelper.ReadStruct(reader, value, valueType);
            // A repeated key replaces the earlier PII.
            m_PIIExtensions[key] = value;
        }

        reader.ReadContainerEnd();
    }

    /// <summary>
    /// String-to-bool map; a repeated key keeps the later value.
    /// </summary>
    private void ReadField_impl_TypedExtensionBoolean(global::Microsoft.Bond.IProtocolReader reader, global::Microsoft.Bond.BondDataType typeInPayload)
    {
        global::Microsoft.Bond.ReadHelper.ValidateType(typeInPayload, global::Microsoft.Bond.BondDataType.BT_MAP);

        global::Microsoft.Bond.BondDataType keyType;
        global::Microsoft.Bond.BondDataType valueType;
        uint count;
        reader.ReadContainerBegin(out count, out keyType, out valueType);

        for (uint i = 0; i < count; ++i)
        {
            string key;
            bool value;

            key = global::Microsoft.Bond.ReadHelper.ReadString(reader, keyType);
            value = global::Microsoft.Bond.ReadHelper.ReadBool(reader, valueType);
            m_TypedExtensionBoolean[key] = value;
        }

        reader.ReadContainerEnd();
    }

    /// <summary>
    /// String-to-int64 map. Values are stored as read; no date conversion happens here.
    /// </summary>
    private void ReadField_impl_TypedExtensionDateTime(global::Microsoft.Bond.IProtocolReader reader, global::Microsoft.Bond.BondDataType typeInPayload)
    {
        global::Microsoft.Bond.ReadHelper.ValidateType(typeInPayload, global::Microsoft.Bond.BondDataType.BT_MAP);

        global::Microsoft.Bond.BondDataType keyType;
        global::Microsoft.Bond.BondDataType valueType;
        uint count;
        reader.ReadContainerBegin(out count, out keyType, out valueType);

        for (uint i = 0; i < count; ++i)
        {
            string key;
            long value;

            key = global::Microsoft.Bond.ReadHelper.ReadString(reader, keyType);
            value = global::Microsoft.Bond.ReadHelper.ReadInt64(reader, valueType);
            m_TypedExtensionDateTime[key] = value;
        }

        reader.ReadContainerEnd();
    }

    /// <summary>
    /// String-to-int64 map, read the same way as ExtensionInt64.
    /// </summary>
    private void ReadField_impl_TypedExtensionInt64(global::Microsoft.Bond.IProtocolReader reader, global::Microsoft.Bond.BondDataType typeInPayload)
    {
        global::Microsoft.Bond.ReadHelper.ValidateType(typeInPayload, global::Microsoft.Bond.BondDataType.BT_MAP);

        global::Microsoft.Bond.BondDataType keyType;
        global::Microsoft.Bond.BondDataType valueType;
        uint count;
        reader.ReadContainerBegin(out count, out keyType, out valueType);

        for (uint i = 0; i < count; ++i)
        {
            string key;
            long value;

            key = global::Microsoft.Bond.ReadHelper.ReadString(reader, keyType);
            value = global::Microsoft.Bond.ReadHelper.ReadInt64(reader, valueType);
            m_TypedExtensionInt64[key] = value;
        }

        reader.ReadContainerEnd();
    }

    /// <summary>
    /// String-to-double map, read the same way as ExtensionDouble.
    /// </summary>
    private void ReadField_impl_TypedExtensionDouble(global::Microsoft.Bond.IProtocolReader reader, global::Microsoft.Bond.BondDataType typeInPayload)
    {
        global::Microsoft.Bond.ReadHelper.ValidateType(typeInPayload, global::Microsoft.Bond.BondDataType.BT_MAP);

        global::Microsoft.Bond.BondDataType keyType;
        global::Microsoft.Bond.BondDataType valueType;
        uint count;
        reader.ReadContainerBegin(out count, out keyType, out valueType);

        for (uint i = 0; i < count; ++i)
        {
            string key;
            double value;

            key = global::Microsoft.Bond.ReadHelper.ReadString(reader, keyType);
            value = global::Microsoft.Bond.ReadHelper.ReadDouble(reader, valueType);
            m_TypedExtensionDouble[key] = value;
        }

        reader.ReadContainerEnd();
    }

    /// <summary>
    /// Map from string to a list of bytes, read like SamplingData but with unsigned 8-bit elements.
    /// </summary>
    private void ReadField_impl_TypedExtensionGuid(global::Microsoft.Bond.IProtocolReader reader, global::Microsoft.Bond.BondDataType typeInPayload)
    {
        global::Microsoft.Bond.ReadHelper.ValidateType(typeInPayload, global::Microsoft.Bond.BondDataType.BT_MAP);

        global::Microsoft.Bond.BondDataType keyType;
        global::Microsoft.Bond.BondDataType valueType;
        uint count;
        reader.ReadContainerBegin(out count, out keyType, out valueType);
        // The value type must be a list before the nested reads.
        global::Microsoft.Bond.ReadHelper.ValidateType(valueType, global::Microsoft.Bond.BondDataType.BT_LIST);

        for (uint i = 0; i < count; ++i)
        {
            string key;
            // A new byte list for every key.
            global::System.Collections.Generic.List<byte> value = new global::System.Collections.Generic.List<byte>();

            key = global::Microsoft.Bond.ReadHelper.ReadString(reader, keyType);
            {
                global::Microsoft.Bond.BondDataType elementType;
                uint count_;
                reader.ReadContainerBegin(out count_, out elementType);
                if ((uint)(value.Capacity) < count_) { value.Capacity = (int)count_; }

                for (uint i_ = 0; i_ < count_; ++i_)
                {
                    byte elem;

                    elem = global::Microsoft.Bond.ReadHelper.ReadUInt8(reader, elementType);

                    value.Add(elem);
                }

                reader.ReadContainerEnd();
            }
            // A repeated key replaces the earlier byte list.
            m_TypedExtensionGuid[key] = value;
        }

        reader.ReadContainerEnd();
    }
}

} // Microsoft.Applications.Telemetry.DataModels
