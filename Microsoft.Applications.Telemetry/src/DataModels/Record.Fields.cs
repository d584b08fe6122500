/*
 * Holds the state of one telemetry record: one private backing field per serialized member, each
 * exposed through a plain get/set property. The properties do no validation and make no copies, so
 * callers share the very lists and dictionaries stored here. The Read, Write, Reset, CopyTo and
 * comparison members of the same partial class work on the m_ fields directly. After Reset, every
 * collection field except m_PIIExtensions holds a non-null, empty instance. Strings, the three
 * composite structs and m_PIIExtensions may be null, and a null there lets WriteInternal omit the
 * field when the writer allows omission.
 */
namespace Microsoft.Applications.Telemetry.DataModels {
using System.Collections.Generic;
using Microsoft.Bond;
using Microsoft.Bond.Internal;

using proto = global::Microsoft.Bond.Protocol;

#pragma warning disable 168
#pragma warning disable 162

public partial class Record : global::Microsoft.Bond.IBondSerializable, global::Microsoft.Bond.IGenericSerializer
{
    /// <summary>
    /// Earliest moment IsValid accepts: a record whose Timestamp converts to a time before 1
    /// January 2000 is reported invalid, with this date in the reason text.
    /// </summary>
    private static readonly global::System.DateTime LastValidDate = new System.DateTime(2000, 1, 1);

    /// <summary>
    /// Wire field 1. Init fills it with a new GUID string, and IsValid rejects it when null, empty
    /// or whitespace only.
    /// </summary>
    private string m_Id;
    /// <summary>
    /// Wire field 2, a list of strings. Reset clears it in place, and reading appends to it rather
    /// than replacing it, so it must be empty before a read starts.
    /// </summary>
    private global::System.Collections.Generic.List<string> m_Context;
    /// <summary>
    /// Milliseconds value as produced by ToEpochMillis in Init. A value of 0 equals the schema
    /// default, so writers that may omit fields leave it out.
    /// </summary>
    private long m_Timestamp;
    private global::System.Collections.Generic.Dictionary<string, string> m_ConfigurationIds;
    private string m_Type;
    private string m_EventType;
    /// <summary>
    /// Written as a 32-bit integer. Zero is the schema default and is omitted when the writer
    /// allows it.
    /// </summary>
    private int m_ResultCode;
    private string m_ResultDetail;
    private string m_ResultValue;
    private string m_InitiatingUser;
    private string m_InitiatingUserEndpoint;
    private global::System.Collections.Generic.List<string> m_TargetUsers;
    private global::System.Collections.Generic.Dictionary<string, string> m_Extension;
    /// <summary>
    /// Second 64-bit time value with default 0; it is copied and compared like Timestamp but is not
    /// set by Init.
    /// </summary>
    private long m_SampleTimestamp;
    private string m_SampleRate;
    /// <summary>
    /// Maps each key to its own list of 64-bit values. A null list under a key is written as an
    /// empty container and reads back as an empty list.
    /// </summary>
    private global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<long>> m_SamplingData;
    private string m_InitiatingUiVersion;
    private global::System.Collections.Generic.Dictionary<string, string> m_PstnNumbers;
    private global::System.Collections.Generic.Dictionary<string, string> m_ContextIds;
    private string m_InitiatingUserEndpointType;
    /// <summary>
    /// Optional struct carried on the wire as a list of zero or one element. Null means no user,
    /// and Reset sets it to null.
    /// </summary>
    private User m_InitiatingUserComposite;
    /// <summary>
    /// List of User structs; each element is written through User's own Write and read into a new
    /// User.
    /// </summary>
    private global::System.Collections.Generic.List<User> m_TargetUsersComposite;
    private global::System.Collections.Generic.Dictionary<string, Pstn> m_PstnNumbersComposite;
    /// <summary>
    /// Reset sets NotSet, Init sets Event, and Dispose returns the record to the pool only when
    /// this is TraceLog.
    /// </summary>
    private Microsoft.Applications.Telemetry.DataModels.RecordType m_RecordType;
    private global::System.Collections.Generic.Dictionary<string, long> m_ExtensionInt64;
    private global::System.Collections.Generic.Dictionary<string, double> m_ExtensionDouble;
    private Conference m_ConferenceComposite;
    private Microsoft.Applications.Telemetry.DataModels.ExceptionInfo m_ExceptionInfo;
    /// <summary>
    /// The only map that Reset sets to null instead of clearing. Keeping it null lets an absent map
    /// and an empty map stay distinct across a write and read.
    /// </summary>
    private global::System.Collections.Generic.Dictionary<string, PII> m_PIIExtensions;
    private global::System.Collections.Generic.Dictionary<string, bool> m_TypedExtensionBoolean;
    /// <summary>
    /// Values are plain 64-bit integers; nothing in these files converts them to or from a date.
    /// </summary>
    private global::System.Collections.Generic.Dictionary<string, long> m_TypedExtensionDateTime;
    private global::System.Collections.Generic.Dictionary<string, long> m_TypedExtensionInt64;
    private global::System.Collections.Generic.Dictionary<string, double> m_TypedExtensionDouble;
    /// <summary>
    /// Each value is a list of raw bytes, written and read element by element as unsigned 8-bit
    /// values.
    /// </summary>
    private global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<byte>> m_TypedExtensionGuid;

    /// <summary>
    /// The properties store and return values as given, without copying or checks. A collection
    /// obtained from a getter is the live instance that the serializer, Reset and CopyTo operate
    /// on.
    /// </summary>
    public string Id
    {
        get { return m_Id; }
        set { m_Id = value; }
    }

    public global::System.Collections.Generic.List<string> Context
    {
        get { return m_Context; }
        set { m_Context = value; }
    }

    public long Timestamp
    {
        get { return m_Timestamp; }
        set { m_Timestamp = value; }
    }

    public global::System.Collections.Generic.Dictionary<string, string> ConfigurationIds
    {
        get { return m_ConfigurationIds; }
        set { m_ConfigurationIds = value; }
    }

    public string Type
    {
        get { return m_Type; }
        set { m_Type = value; }
    }

    public string EventType
    {
        get { return m_EventType; }
        set { m_EventType = value; }
    }

    public int ResultCode
    {
        get { return m_ResultCode; }
        set { m_ResultCode = value; }
    }

    public string ResultDetail
    {
        get { return m_ResultDetail; }
        set { m_ResultDetail = value; }
    }

    public string ResultValue
    {
        get { return m_ResultValue; }
        set { m_ResultValue = value; }
    }

    public string InitiatingUser
    {
        get { return m_InitiatingUser; }
        set { m_InitiatingUser = value; }
    }

    public string InitiatingUserEndpoint
    {
        get { return m_InitiatingUserEndpoint; }
        set { m_InitiatingUserEndpoint = value; }
    }

    public global::System.Collections.Generic.List<string> TargetUsers
    {
        get { return m_TargetUsers; }
        set { m_TargetUsers = value; }
    }

    public global::System.Collections.Generic.Dictionary<string, string> Extension
    {
        get { return m_Extension; }
        set { m_Extension = value; }
    }

    public long SampleTimestamp
    {
        get { return m_SampleTimestamp; }
        set { m_SampleTimestamp = value; }
    }

    public string SampleRate
    {
        get { return m_SampleRate; }
        set { m_SampleRate = value; }
    }

    public global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<long>> SamplingData
    {
        get { return m_SamplingData; }
        set { m_SamplingData = value; }
    }

    public string InitiatingUiVersion
    {
        get { return m_InitiatingUiVersion; }
        set { m_InitiatingUiVersion = value; }
    }

    public global::System.Collections.Generic.Dictionary<string, string> PstnNumbers
    {
        get { return m_PstnNumbers; }
        set { m_PstnNumbers = value; }
    }

    public global::System.Collections.Generic.Dictionary<string, string> ContextIds
    {
        get { return m_ContextIds; }
        set { m_ContextIds = value; }
    }

    public string InitiatingUserEndpointType
    {
        get { return m_InitiatingUserEndpointType; }
        set { m_InitiatingUserEndpointType = value; }
    }

    public User InitiatingUserComposite
    {
        get { return m_InitiatingUserComposite; }
        set { m_InitiatingUserComposite = value; }
    }

    public global::System.Collections.Generic.List<User> TargetUsersComposite
    {
        get { return m_TargetUsersComposite; }
        set { m_TargetUsersComposite = value; }
    }

    public global::System.Collections.Generic.Dictionary<string, Pstn> PstnNumbersComposite
    {
        get { return m_PstnNumbersComposite; }
        set { m_PstnNumbersComposite = value; }
    }

    public Microsoft.Applications.Telemetry.DataModels.RecordType RecordType
    {
        get { return m_RecordType; }
        set { m_RecordType = value; }
    }

    public global::System.Collections.Generic.Dictionary<string, long> ExtensionInt64
    {
        get { return m_ExtensionInt64; }
        set { m_ExtensionInt64 = value; }
    }

    public global::System.Collections.Generic.Dictionary<string, double> ExtensionDouble
    {
        get { return m_ExtensionDouble; }
        set { m_ExtensionDouble = value; }
    }

    public Conference ConferenceComposite
    {
        get { return m_ConferenceComposite; }
        set { m_ConferenceComposite = value; }
    }

    public Microsoft.Applications.Telemetry.DataModels.ExceptionInfo ExceptionInfo
    {
        get { return m_ExceptionInfo; }
        set { m_ExceptionInfo = value; }
    }

    public global::System.Collections.Generic.Dictionary<string, PII> PIIExtensions
    {
        get { return m_PIIExtensions; }
        set { m_PIIExtensions = value; }
    }

    public global::System.Collections.Generic.Dictionary<string, bool> TypedExtensionBoolean
    {
        get { return m_TypedExtensionBoolean; }
        set { m_TypedExtensionBoolean = value; }
    }

    public global::System.Collections.Generic.Dictionary<string, long> TypedExtensionDateTime
    {
        get { return m_TypedExtensionDateTime; }
        set { m_TypedExtensionDateTime = value; }
    }

    public global::System.Collections.Generic.Dictionary<string, long> TypedExtensionInt64
    {
        get { return m_TypedExtensionInt64; }
        set { m_TypedExtensionInt64 = value; }
    }

    public global::System.Collections.Generic.Dictionary<string, double> TypedExtensionDouble
    {
        get { return m_TypedExtensionDouble; }
        set { m_TypedExtensionDouble = value; }
    }

    public global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<byte>> TypedExtensionGuid
    {
        get { return m_TypedExtensionGuid; }
        set { m_TypedExtensionGuid = value; }
    }
}

} // Microsoft.Applications.Telemetry.DataModels
