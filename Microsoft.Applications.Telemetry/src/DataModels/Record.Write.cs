/*
 * Serializes a Record through a Bond protocol writer. Write runs either a single pass or, for
 * writers that supply a pass-0 writer, two full passes closed by EndDoublePass; each pass runs
 * WriteInternal, which emits the fields in ordinal order. For each field, WriteInternal writes it
 * unless the writer may omit fields and the value is null, empty or equal to its schema default;
 * in that case it calls WriteFieldOmitted instead. Nested User, Pstn, Conference, ExceptionInfo
 * and PII values are written through their own Write.
 */
namespace Microsoft.Applications.Telemetry.DataModels {
using System.Linq;
using Microsoft.Bond;
using Microsoft.Bond.Internal;

using proto = global::Microsoft.Bond.Protocol;

#pragma warning disable 168
#pragma warning disable 162

public partial class Record : global::Microsoft.Bond.IBondSerializable, global::Microsoft.Bond.IGenericSerializer
{
    /// <summary> 
    /// Serializes this object using the specified writer 
    /// </summary> 
    /// <param name="writer"> 
    /// Protocol writer to serialize data with 
    /// </param>
    public virtual void Marshal(global::Microsoft.Bond.IProtocolWriter writer)
    {
        // Hands this object and the writer to the Bond Marshaler.
        global::Microsoft.Bond.Marshaler.Marshal(this, writer);
    }

    /// <summary> 
    /// Serializes this object using the specified writer 
    /// </summary> 
    /// <param name="writer"> 
    /// Protocol writer to serialize data with 
    /// </param>
    public virtual void Write(global::Microsoft.Bond.IProtocolWriter writer)
    {
        // A direct call is always top-level.
        Write(writer, true);
    }

    /// <summary> 
    /// Serializes this object using the specified writer 
    /// </summary> 
    /// <param name="writer"> 
    /// Protocol writer to serialize data with 
    /// </param>
    /// <param name="isTopLevel"> 
    /// true if writing as top-level bond serializable, false if nested as part of another bond serializable 
    /// (indicates if StructBegin/StructEnd will be written) 
    /// </param> 
    public void Write(global::Microsoft.Bond.IProtocolWriter writer, bool isTopLevel)
    {
        if (isTopLevel)
        {
            global::Microsoft.Bond.IProtocolWriter writer_;
            // A non-null pass-0 writer signals a two-pass protocol. The same content goes first to
            // the pass-0 writer and then to the real writer, and EndDoublePass closes the
            // sequence. Both passes walk the same fields, so the record must not change between
            // them.
            if ((writer_ = writer.GetPass0Writer()) != null)
            {
                WriteInternal(writer_, isTopLevel);
                WriteInternal(writer, isTopLevel);
                writer.EndDoublePass();
                return;
            }
            else
            {
                // Single-pass writer: one WriteInternal call.
                WriteInternal(writer, isTopLevel);
                return;
            }
        }
        else
        {
            // A nested write takes one pass through the writer it is given.
            WriteInternal(writer, isTopLevel);
            return;
        }
    }

    /// <summary>
    /// Serializes this object using the specified writer
    /// </summary>
    /// <param name="writer">
    /// Protocol writer to serialize data with
    /// </param>
    /// <param name="type">
    /// Type of this object
    /// </param>
    public virtual void Write(global::Microsoft.Bond.IProtocolWriter writer, global::System.Type type)
    {
        // Writes only when type is exactly Record; any other Type writes nothing and raises no
        // error.
        if (type == typeof(Record))
        {
            Write(writer, true);
        }
    }

    /// <summary> 
    /// Serializes this object using the specified writer 
    /// </summary> 
    /// <param name="writer"> 
    /// Protocol writer to serialize data with 
    /// </param>
    /// <param name="isTopLevel"> 
    /// true if writing as top-level bond serializable, false if nested as part of another bond serializable 
    /// (indicates if StructBegin/StructEnd will be written) 
    /// </param> 
    protected void WriteInternal(global::Microsoft.Bond.IProtocolWriter writer, bool isTopLevel)
    {
        // True when the writer does not allow omission. In that case every field is written,
        // whether or not it holds its default.
        bool noFieldOmitted = !writer.MayOmitFields;
        // The second argument is !isTopLevel, matched by the WriteStructEnd call at the end.
        writer.WriteStructBegin(Schema.meta, !isTopLevel, true);
        // Strings are omitted only when null; an empty string is still written.
        if (noFieldOmitted || m_Id != null)
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_STRING, __ordinals.Id, Schema.Id_meta);
            writer.WriteString(m_Id);
            writer.WriteFieldEnd();
        }
        else
        {
            // Each skipped field is still announced to the writer, which pairs with the
            // ReadFieldOmitted checks in ReadUntagged.
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_STRING, __ordinals.Id, Schema.Id_meta);
        }

        // The count is taken once and written in the container header, so the list must not change
        // while it is being written.
        uint countContext = (uint)(m_Context.Count);
        if (noFieldOmitted || countContext != 0)
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_LIST, __ordinals.Context, Schema.Context_meta);
            writer.WriteContainerBegin(countContext, global::Microsoft.Bond.BondDataType.BT_STRING);
            // Indexed loop up to the cached count.
            for (int i = 0; i < countContext; ++i)
            {
                writer.WriteString(m_Context[i]);
            }

            writer.WriteContainerEnd();
            writer.WriteFieldEnd();
        }
        else
        {
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_LIST, __ordinals.Context, Schema.Context_meta);
        }

        // Scalars are compared with their metadata default, so 0 is omitted when the writer allows
        // omission.
        if (noFieldOmitted || !Schema.Timestamp_meta.default_value.Equals(m_Timestamp))
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_INT64, __ordinals.Timestamp, Schema.Timestamp_meta);
            writer.WriteInt64(m_Timestamp);
            writer.WriteFieldEnd();
        }
        else
        {
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_INT64, __ordinals.Timestamp, Schema.Timestamp_meta);
        }

        uint countConfigurationIds = (uint)(m_ConfigurationIds.Count);
        if (noFieldOmitted || countConfigurationIds != 0)
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_MAP, __ordinals.ConfigurationIds, Schema.ConfigurationIds_meta);
            writer.WriteContainerBegin(countConfigurationIds, global::Microsoft.Bond.BondDataType.BT_STRING, global::Microsoft.Bond.BondDataType.BT_STRING);
            // Entries are written in dictionary enumeration order. The reader stores them by key,
            // so the order does not affect the result.
            foreach (var _pair in m_ConfigurationIds)
            {
                writer.WriteString(_pair.Key);
                writer.WriteString(_pair.Value);
            }

            writer.WriteContainerEnd();
            writer.WriteFieldEnd();
        }
        else
        {
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_MAP, __ordinals.ConfigurationIds, Schema.ConfigurationIds_meta);
        }

        if (noFieldOmitted || m_Type != null)
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_STRING, __ordinals.Type, Schema.Type_meta);
            writer.WriteString(m_Type);
            writer.WriteFieldEnd();
        }
        else
        {
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_STRING, __ordinals.Type, Schema.Type_meta);
        }

        if (noFieldOmitted || m_EventType != null)
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_STRING, __ordinals.EventType, Schema.EventType_meta);
            writer.WriteString(m_EventType);
            writer.WriteFieldEnd();
        }
        else
        {
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_STRING, __ordinals.EventType, Schema.EventType_meta);
        }

        // ResultCode 0 equals its default and is omitted when allowed.
        if (noFieldOmitted || !Schema.ResultCode_meta.default_value.Equals(m_ResultCode))
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_INT32, __ordinals.ResultCode, Schema.ResultCode_meta);
            writer.WriteInt32(m_ResultCode);
            writer.WriteFieldEnd();
        }
        else
        {
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_INT32, __ordinals.ResultCode, Schema.ResultCode_meta);
        }

        if (noFieldOmitted || m_ResultDetail != null)
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_STRING, __ordinals.ResultDetail, Schema.ResultDetail_meta);
            writer.WriteString(m_ResultDetail);
            writer.WriteFieldEnd();
        }
        else
        {
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_STRING, __ordinals.ResultDetail, Schema.ResultDetail_meta);
        }

        if (noFieldOmitted || m_ResultValue != null)
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_STRING, __ordinals.ResultValue, Schema.ResultValue_meta);
            writer.WriteString(m_ResultValue);
            writer.WriteFieldEnd();
        }
        else
        {
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_STRING, __ordinals.ResultValue, Schema.ResultValue_meta);
        }

        if (noFieldOmitted || m_InitiatingUser != null)
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_STRING, __ordinals.InitiatingUser, Schema.InitiatingUser_meta);
            writer.WriteString(m_InitiatingUser);
            writer.WriteFieldEnd();
        }
        else
        {
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_STRING, __ordinals.InitiatingUser, Schema.InitiatingUser_meta);
        }

        if (noFieldOmitted || m_InitiatingUserEndpoint != null)
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_STRING, __ordinals.InitiatingUserEndpoint, Schema.InitiatingUserEndpoint_meta);
            writer.WriteString(m_InitiatingUserEndpoint);
            writer.WriteFieldEnd();
        }
        else
        {
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_STRING, __ordinals.InitiatingUserEndpoint, Schema.InitiatingUserEndpoint_meta);
        }

        uint countTargetUsers = (uint)(m_TargetUsers.Count);
        if (noFieldOmitted || countTargetUsers != 0)
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_LIST, __ordinals.TargetUsers, Schema.TargetUsers_meta);
            writer.WriteContainerBegin(countTargetUsers, global::Microsoft.Bond.BondDataType.BT_STRING);
            for (int i = 0; i < countTargetUsers; ++i)
            {
                writer.WriteString(m_TargetUsers[i]);
            }

            writer.WriteContainerEnd();
            writer.WriteFieldEnd();
        }
        else
        {
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_LIST, __ordinals.TargetUsers, Schema.TargetUsers_meta);
        }

        // An empty map is omitted when allowed; otherwise its header carries count 0.
        uint countExtension = (uint)(m_Extension.Count);
        if (noFieldOmitted || countExtension != 0)
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_MAP, __ordinals.Extension, Schema.Extension_meta);
            writer.WriteContainerBegin(countExtension, global::Microsoft.Bond.BondDataType.BT_STRING, global::Microsoft.Bond.BondDataType.BT_STRING);
            foreach (var _pair in m_Extension)
            {
                writer.WriteString(_pair.Key);
                writer.WriteString(_pair.Value);
            }

            writer.WriteContainerEnd();
            writer.WriteFieldEnd();
        }
        else
        {
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_MAP, __ordinals.Extension, Schema.Extension_meta);
        }

        // SampleTimestamp 0 equals its default.
        if (noFieldOmitted || !Schema.SampleTimestamp_meta.default_value.Equals(m_SampleTimestamp))
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_INT64, __ordinals.SampleTimestamp, Schema.SampleTimestamp_meta);
            writer.WriteInt64(m_SampleTimestamp);
            writer.WriteFieldEnd();
        }
        else
        {
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_INT64, __ordinals.SampleTimestamp, Schema.SampleTimestamp_meta);
        }

        if (noFieldOmitted || m_SampleRate != null)
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_STRING, __ordinals.SampleRate, Schema.SampleRate_meta);
            writer.WriteString(m_SampleRate);
            writer.WriteFieldEnd();
        }
        else
        {
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_STRING, __ordinals.SampleRate, Schema.SampleRate_meta);
        }

        uint countSamplingData = (uint)(m_SamplingData.Count);
        if (noFieldOmitted || countSamplingData != 0)
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_MAP, __ordinals.SamplingData, Schema.SamplingData_meta);
            // The outer header declares string keys and list values; each value then gets its own
            // nested header.
            writer.WriteContainerBegin(countSamplingData, global::Microsoft.Bond.BondDataType.BT_STRING, global::Microsoft.Bond.BondDataType.BT_LIST);
            foreach (var _pair in m_SamplingData)
            {
                writer.WriteString(_pair.Key);
                {
                    // A null inner list is written as an empty container, so it reads back as an
                    // empty list rather than null.
                    uint _count = (uint)(_pair.Value == null ? 0 : _pair.Value.Count);
                    writer.WriteContainerBegin(_count, global::Microsoft.Bond.BondDataType.BT_INT64);
                    for (int i_ = 0; i_ < _count; ++i_)
                    {
                        writer.WriteInt64(_pair.Value[i_]);
                    }

                    writer.WriteContainerEnd();
                }
            }

            writer.WriteContainerEnd();
            writer.WriteFieldEnd();
        }
        else
        {
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_MAP, __ordinals.SamplingData, Schema.SamplingData_meta);
        }

        if (noFieldOmitted || m_InitiatingUiVersion != null)
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_STRING, __ordinals.InitiatingUiVersion, Schema.InitiatingUiVersion_meta);
            writer.WriteString(m_InitiatingUiVersion);
            writer.WriteFieldEnd();
        }
        else
        {
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_STRING, __ordinals.InitiatingUiVersion, Schema.InitiatingUiVersion_meta);
        }

        uint countPstnNumbers = (uint)(m_PstnNumbers.Count);
        if (noFieldOmitted || countPstnNumbers != 0)
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_MAP, __ordinals.PstnNumbers, Schema.PstnNumbers_meta);
            writer.WriteContainerBegin(countPstnNumbers, global::Microsoft.Bond.BondDataType.BT_STRING, global::Microsoft.Bond.BondDataType.BT_STRING);
            foreach (var _pair in m_PstnNumbers)
            {
                writer.WriteString(_pair.Key);
                writer.WriteString(_pair.Value);
            }

            writer.WriteContainerEnd();
            writer.WriteFieldEnd();
        }
        else
        {
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_MAP, __ordinals.PstnNumbers, Schema.PstnNumbers_meta);
        }

        uint countContextIds = (uint)(m_ContextIds.Count);
        if (noFieldOmitted || countContextIds != 0)
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_MAP, __ordinals.ContextIds, Schema.ContextIds_meta);
            writer.WriteContainerBegin(countContextIds, global::Microsoft.Bond.BondDataType.BT_STRING, global::Microsoft.Bond.BondDataType.BT_STRING);
            foreach (var _pair in m_ContextIds)
            {
                writer.WriteString(_pair.Key);
                writer.WriteString(_pair.Value);
            }

            writer.WriteContainerEnd();
            writer.WriteFieldEnd();
        }
        else
        {
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_MAP, __ordinals.ContextIds, Schema.ContextIds_meta);
        }

        if (noFieldOmitted || m_InitiatingUserEndpointType != null)
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_STRING, __ordinals.InitiatingUserEndpointType, Schema.InitiatingUserEndpointType_meta);
            writer.WriteString(m_InitiatingUserEndpointType);
            writer.WriteFieldEnd();
        }
        else
        {
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_STRING, __ordinals.InitiatingUserEndpointType, Schema.InitiatingUserEndpointType_meta);
        }

        // The nullable struct is written as a list of zero or one element. Null gives count 0,
        // which is omitted when allowed and otherwise written as an empty list.
        uint countInitiatingUserComposite = (uint)(m_InitiatingUserComposite == null ? 0 : 1);
        if (noFieldOmitted || countInitiatingUserComposite != 0)
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_LIST, __ordinals.InitiatingUserComposite, Schema.InitiatingUserComposite_meta);
            writer.WriteContainerBegin(countInitiatingUserComposite, global::Microsoft.Bond.BondDataType.BT_STRUCT);

            // The nested struct goes through its own Write as a top-level call.
            if (countInitiatingUserComposite != 0) { m_InitiatingUserComposite.Write(writer, true); }

            writer.WriteContainerEnd();
            writer.WriteFieldEnd();
        }
        else
        {
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_LIST, __ordinals.InitiatingUserComposite, Schema.InitiatingUserComposite_meta);
        }

        uint countTargetUsersComposite = (uint)(m_TargetUsersComposite.Count);
        if (noFieldOmitted || countTargetUsersComposite != 0)
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_LIST, __ordinals.TargetUsersComposite, Schema.TargetUsersComposite_meta);
            writer.WriteContainerBegin(countTargetUsersComposite, global::Microsoft.Bond.BondDataType.BT_STRUCT);
            for (int i = 0; i < countTargetUsersComposite; ++i)
            {
                // Each User is written through its own Write.
                m_TargetUsersComposite[i].Write(writer, true);
            }

            writer.WriteContainerEnd();
            writer.WriteFieldEnd();
        }
        else
        {
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_LIST, __ordinals.TargetUsersComposite, Schema.TargetUsersComposite_meta);
        }

        uint countPstnNumbersComposite = (uint)(m_PstnNumbersComposite.Count);
        if (noFieldOmitted || countPstnNumbersComposite != 0)
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_MAP, __ordinals.PstnNumbersComposite, Schema.PstnNumbersComposite_meta);
            // The header declares string keys and struct values.
            writer.WriteContainerBegin(countPstnNumbersComposite, global::Microsoft.Bond.BondDataType.BT_STRING, global::Microsoft.Bond.BondDataType.BT_STRUCT);
            foreach (var _pair in m_PstnNumbersComposite)
            {
                writer.WriteString(_pair.Key);
                // Each Pstn value is written through its own Write.
                _pair.Value.Write(writer, true);
            }

            writer.WriteContainerEnd();
            writer.WriteFieldEnd();
        }
        else
        {
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_MAP, __ordinals.PstnNumbersComposite, Schema.PstnNumbersComposite_meta);
        }

        // The enum is converted to an int before comparison with the default, so NotSet is omitted
        // when allowed.
        if (noFieldOmitted || !Schema.RecordType_meta.default_value.Equals(System.Convert.ToInt32(m_RecordType)))
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_INT32, __ordinals.RecordType, Schema.RecordType_meta);
            writer.WriteInt32((int)m_RecordType);
            writer.WriteFieldEnd();
        }
        else
        {
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_INT32, __ordinals.RecordType, Schema.RecordType_meta);
        }

        uint countExtensionInt64 = (uint)(m_ExtensionInt64.Count);
        if (noFieldOmitted || countExtensionInt64 != 0)
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_MAP, __ordinals.ExtensionInt64, Schema.ExtensionInt64_meta);
            writer.WriteContainerBegin(countExtensionInt64, global::Microsoft.Bond.BondDataType.BT_STRING, global::Microsoft.Bond.BondDataType.BT_INT64);
            foreach (var _pair in m_ExtensionInt64)
            {
                writer.WriteString(_pair.Key);
                writer.WriteInt64(_pair.Value);
            }

            writer.WriteContainerEnd();
            writer.WriteFieldEnd();
        }
        else
        {
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_MAP, __ordinals.ExtensionInt64, Schema.ExtensionInt64_meta);
        }

        uint countExtensionDouble = (uint)(m_ExtensionDouble.Count);
        if (noFieldOmitted || countExtensionDouble != 0)
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_MAP, __ordinals.ExtensionDouble, Schema.ExtensionDouble_meta);
            writer.WriteContainerBegin(countExtensionDouble, global::Microsoft.Bond.BondDataType.BT_STRING, global::Microsoft.Bond.BondDataType.BT_DOUBLE);
            foreach (var _pair in m_ExtensionDouble)
            {
                writer.WriteString(_pair.Key);
                writer.WriteDouble(_pair.Value);
            }

            writer.WriteContainerEnd();
            writer.WriteFieldEnd();
        }
        else
        {
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_MAP, __ordinals.ExtensionDouble, Schema.ExtensionDouble_meta);
        }

        // Same zero-or-one list encoding as InitiatingUserComposite.
        uint countConferenceComposite = (uint)(m_ConferenceComposite == null ? 0 : 1);
        if (noFieldOmitted || countConferenceComposite != 0)
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_LIST, __ordinals.ConferenceComposite, Schema.ConferenceComposite_meta);
            writer.WriteContainerBegin(countConferenceComposite, global::Microsoft.Bond.BondDataType.BT_STRUCT);

            if (countConferenceComposite != 0) { m_ConferenceComposite.Write(writer, true); }

            writer.WriteContainerEnd();
            writer.WriteFieldEnd();
        }
        else
        {
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_LIST, __ordinals.ConferenceComposite, Schema.ConferenceComposite_meta);
        }

        // Same zero-or-one list encoding for ExceptionInfo.
        uint countExceptionInfo = (uint)(m_ExceptionInfo == null ? 0 : 1);
        if (noFieldOmitted || countExceptionInfo != 0)
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_LIST, __ordinals.ExceptionInfo, Schema.ExceptionInfo_meta);
            writer.WriteContainerBegin(countExceptionInfo, global::Microsoft.Bond.BondDataType.BT_STRUCT);

            if (countExceptionInfo != 0) { m_ExceptionInfo.Write(writer, true); }

            writer.WriteContainerEnd();
            writer.WriteFieldEnd();
        }
        else
        {
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_LIST, __ordinals.ExceptionInfo, Schema.ExceptionInfo_meta);
        }

        // Omission depends on null, not on count. An empty but non-null map is still written with
        // count 0 and reads back as an empty map, while null is omitted and reads back as null.
        uint countPIIExtensions = (uint)(m_PIIExtensions == null ? 0 : m_PIIExtensions.Count);
        if (noFieldOmitted || m_PIIExtensions != null)
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_MAP, __ordinals.PIIExtensions, Schema.PIIExtensions_meta);
            writer.WriteContainerBegin(countPIIExtensions, global::Microsoft.Bond.BondDataType.BT_STRING, global::Microsoft.Bond.BondDataType.BT_STRUCT);
            // Reached with null only when the writer cannot omit fields; the map is then written
            // as an empty container.
            if (m_PIIExtensions != null)
            {
                foreach (var _pair in m_PIIExtensions)
                {
                    writer.WriteString(_pair.Key);
                    // Each PII value is written through its own Write.
                    _pair.Value.Write(writer, true);
                }
            }

            writer.WriteContainerEnd();
            writer.WriteFieldEnd();
        }
        else
        {
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_MAP, __ordinals.PIIExtensions, Schema.PIIExtensions_meta);
        }

        uint countTypedExtensionBoolean = (uint)(m_TypedExtensionBoolean.Count);
        if (noFieldOmitted || countTypedExtensionBoolean != 0)
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_MAP, __ordinals.TypedExtensionBoolean, Schema.TypedExtensionBoolean_meta);
            writer.WriteContainerBegin(countTypedExtensionBoolean, global::Microsoft.Bond.BondDataType.BT_STRING, global::Microsoft.Bond.BondDataType.BT_BOOL);
            foreach (var _pair in m_TypedExtensionBoolean)
            {
                writer.WriteString(_pair.Key);
                writer.WriteBool(_pair.Value);
            }

            writer.WriteContainerEnd();
            writer.WriteFieldEnd();
        }
        else
        {
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_MAP, __ordinals.TypedExtensionBoolean, Schema.TypedExtensionBoolean_meta);
        }

        uint countTypedExtensionDateTime = (uint)(m_TypedExtensionDateTime.Count);
        if (noFieldOmitted || countTypedExtensionDateTime != 0)
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_MAP, __ordinals.TypedExtensionDateTime, Schema.TypedExtensionDateTime_meta);
            writer.WriteContainerBegin(countTypedExtensionDateTime, global::Microsoft.Bond.BondDataType.BT_STRING, global::Microsoft.Bond.BondDataType.BT_INT64);
            foreach (var _pair in m_TypedExtensionDateTime)
            {
                writer.WriteString(_pair.Key);
                writer.WriteInt64(_pair.Value);
            }

            writer.WriteContainerEnd();
            writer.WriteFieldEnd();
        }
        else
        {
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_MAP, __ordinals.TypedExtensionDateTime, Schema.TypedExtensionDateTime_meta);
        }

        uint countTypedExtensionInt64 = (uint)(m_TypedExtensionInt64.Count);
        if (noFieldOmitted || countTypedExtensionInt64 != 0)
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_MAP, __ordinals.TypedExtensionInt64, Schema.TypedExtensionInt64_meta);
            writer.WriteContainerBegin(countTypedExtensionInt64, global::Microsoft.Bond.BondDataType.BT_STRING, global::Microsoft.Bond.BondDataType.BT_INT64);
            foreach (var _pair in m_TypedExtensionInt64)
            {
                writer.WriteString(_pair.Key);
                writer.WriteInt64(_pair.Value);
            }

            writer.WriteContainerEnd();
            writer.WriteFieldEnd();
        }
        else
        {
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_MAP, __ordinals.TypedExtensionInt64, Schema.TypedExtensionInt64_meta);
        }

        uint countTypedExtensionDouble = (uint)(m_TypedExtensionDouble.Count);
        if (noFieldOmitted || countTypedExtensionDouble != 0)
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_MAP, __ordinals.TypedExtensionDouble, Schema.TypedExtensionDouble_meta);
            writer.WriteContainerBegin(countTypedExtensionDouble, global::Microsoft.Bond.BondDataType.BT_STRING, global::Microsoft.Bond.BondDataType.BT_DOUBLE);
            foreach (var _pair in m_TypedExtensionDouble)
            {
                writer.WriteString(_pair.Key);
                writer.WriteDouble(_pair.Value);
            }

            writer.WriteContainerEnd();
            writer.WriteFieldEnd();
        }
        else
        {
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_MAP, __ordinals.TypedExtensionDouble, Schema.TypedExtensionDouble_meta);
        }

        uint countTypedExtensionGuid = (uint)(m_TypedExtensionGuid.Count);
        if (noFieldOmitted || countTypedExtensionGuid != 0)
        {
            writer.WriteFieldBegin(global::Microsoft.Bond.BondDataType.BT_MAP, __ordinals.TypedExtensionGuid, Schema.TypedExtensionGuid_meta);
            writer.WriteContainerBegin(countTypedExtensionGuid, global::Microsoft.Bond.BondDataType.BT_STRING, global::Microsoft.Bond.BondDataType.BT_LIST);
            foreach (var _pair in m_TypedExtensionGuid)
            {
                writer.WriteString(_pair.Key);
                {
                    // A null byte list is written as an empty container.
                    uint _count = (uint)(_pair.Value == null ? 0 : _pair.Value.Count);
                    writer.WriteContainerBegin(_count, global::Microsoft.Bond.BondDataType.BT_UINT8);
                    for (int i_ = 0; i_ < _count; ++i_)
                    {
                        writer.WriteUInt8(_pair.Value[i_]);
                    }

                    writer.WriteContainerEnd();
                }
            }

            writer.WriteContainerEnd();
            writer.WriteFieldEnd();
        }
        else
        {
            writer.WriteFieldOmitted(global::Microsoft.Bond.BondDataType.BT_MAP, __ordinals.TypedExtensionGuid, Schema.TypedExtensionGuid_meta);
        }

        // Closes the struct with the same flag that was passed to WriteStructBegin.
        writer.WriteStructEnd(!isTopLevel);
    }
}

} // Microsoft.Applications.Telemetry.DataModels
