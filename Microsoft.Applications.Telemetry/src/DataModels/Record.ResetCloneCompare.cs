/*
 * Gives Record its lifecycle and value behaviour: resetting to defaults, deep copying,
 * field-by-field equality and a text dump. The constructor and Read both go through Reset, which
 * clears collections in place instead of replacing them. Afterwards every collection except
 * m_PIIExtensions is non-null and empty. Clone builds a fresh Record and lets CopyTo copy every
 * field, cloning nested structs and rebuilding collections. MemberwiseCompare first runs a quick
 * pass over null-ness, lengths, counts and scalars, then a deep pass that compares contents and
 * relies on what the quick pass has already established.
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
    /// Qualified full name of this type
    /// </summary>

    public static string GetFullyQualifiedName()
    {
        // Returns the qualified name held in the schema metadata through __internal.
        return __internal.sc_structQualifiedName;
    }


    /// <summary>
    /// Constructor initializes all fields to default values
    /// </summary>
    public Record()
    {
        // Runs Reset so a new instance starts with empty collections rather than nulls. The read
        // helpers and WriteInternal use those collections without null checks.
        Reset();
    }

    /// <summary>
    /// Resets all fields to default value
    /// </summary>
    public virtual void Reset()
    {
        // Virtual entry point that passes the struct's own names to the protected overload.
        Reset(__internal.sc_structName, __internal.sc_structQualifiedName);
    }

    protected void Reset (string name, string qualifiedName)
    {
        ResetImpl(name, qualifiedName);
    }

    private void ResetImpl(string name, string qualifiedName)
    {
        // Strings go back to null, which WriteInternal treats as absent.
        m_Id = null;
        // Existing collections are cleared, not replaced. A reference taken earlier from a
        // property stays attached to this record and sees it emptied.
        if (m_Context == null) { m_Context = new global::System.Collections.Generic.List<string>(); } else { m_Context.Clear(); }
        // Scalars return to 0, which equals their schema defaults, so a reset record omits them
        // when the writer allows it.
        m_Timestamp = (long)0;
        if (m_ConfigurationIds == null) { m_ConfigurationIds = new global::System.Collections.Generic.Dictionary<string, string>(); } else { m_ConfigurationIds.Clear(); }
        m_Type = null;
        m_EventType = null;
        // Zero, matching the ResultCode default in the schema.
        m_ResultCode = (int)0;
        m_ResultDetail = null;
        m_ResultValue = null;
        m_InitiatingUser = null;
        m_InitiatingUserEndpoint = null;
        if (m_TargetUsers == null) { m_TargetUsers = new global::System.Collections.Generic.List<string>(); } else { m_TargetUsers.Clear(); }
        if (m_Extension == null) { m_Extension = new global::System.Collections.Generic.Dictionary<string, string>(); } else { m_Extension.Clear(); }
        m_SampleTimestamp = (long)0;
        m_SampleRate = null;
        // Clearing the outer dictionary drops the inner lists with it; nothing clears them
        // individually.
        if (m_SamplingData == null) { m_SamplingData = new global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<long>>(); } else { m_SamplingData.Clear(); }
        m_InitiatingUiVersion = null;
        if (m_PstnNumbers == null) { m_PstnNumbers = new global::System.Collections.Generic.Dictionary<string, string>(); } else { m_PstnNumbers.Clear(); }
        if (m_ContextIds == null) { m_ContextIds = new global::System.Collections.Generic.Dictionary<string, string>(); } else { m_ContextIds.Clear(); }
        m_InitiatingUserEndpointType = null;
        // Nullable structs become null, because their default is absence rather than an empty
        // struct.
        m_InitiatingUserComposite = null;
        if (m_TargetUsersComposite == null) { m_TargetUsersComposite = new global::System.Collections.Generic.List<User>(); } else { m_TargetUsersComposite.Clear(); }
        if (m_PstnNumbersComposite == null) { m_PstnNumbersComposite = new global::System.Collections.Generic.Dictionary<string, Pstn>(); } else { m_PstnNumbersComposite.Clear(); }
        // NotSet matches the schema default for RecordType, so a reset record omits this field on
        // the wire.
        m_RecordType = Microsoft.Applications.Telemetry.DataModels.RecordType.NotSet;
        if (m_ExtensionInt64 == null) { m_ExtensionInt64 = new global::System.Collections.Generic.Dictionary<string, long>(); } else { m_ExtensionInt64.Clear(); }
        if (m_ExtensionDouble == null) { m_ExtensionDouble = new global::System.Collections.Generic.Dictionary<string, double>(); } else { m_ExtensionDouble.Clear(); }
        // Set to null, like InitiatingUserComposite.
        m_ConferenceComposite = null;
        m_ExceptionInfo = null;
        // Set to null, not cleared. This map's default is absence, and
        // ReadField_impl_PIIExtensions creates it again on demand.
        m_PIIExtensions = null;
        if (m_TypedExtensionBoolean == null) { m_TypedExtensionBoolean = new global::System.Collections.Generic.Dictionary<string, bool>(); } else { m_TypedExtensionBoolean.Clear(); }
        if (m_TypedExtensionDateTime == null) { m_TypedExtensionDateTime = new global::System.Collections.Generic.Dictionary<string, long>(); } else { m_TypedExtensionDateTime.Clear(); }
        if (m_TypedExtensionInt64 == null) { m_TypedExtensionInt64 = new global::System.Collections.Generic.Dictionary<string, long>(); } else { m_TypedExtensionInt64.Clear(); }
        if (m_TypedExtensionDouble == null) { m_TypedExtensionDouble = new global::System.Collections.Generic.Dictionary<string, double>(); } else { m_TypedExtensionDouble.Clear(); }
        // Last of the collections; all of them except m_PIIExtensions leave Reset non-null.
        if (m_TypedExtensionGuid == null) { m_TypedExtensionGuid = new global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<byte>>(); } else { m_TypedExtensionGuid.Clear(); }
    }

    /// <summary>
    /// Clone as IBondSerializable. Makes a deep copy of the object.
    /// </summary>
    public virtual global::Microsoft.Bond.IBondSerializable Clone()
    {
        // The constructor has already reset the copy, so CopyTo writes into empty collections.
        var clonedObject = new Record();
        CopyTo(clonedObject);
        return clonedObject;
    }


    /// <summary>
    /// Copies every field of this record into that. Strings are copied by reference. Collections in
    /// that are cleared and refilled, or created when null. Nested structs are copied through their
    /// own Clone, so the two records share no collection or nested struct. A null collection here
    /// makes the matching one in that null. DequeueCount is not copied.
    /// </summary>
    public void CopyTo (Record that)
    {
        // A null target throws ArgumentNullException before any field changes.
        if (that == null) { throw new global::System.ArgumentNullException("that"); }
        that.m_Id = m_Id;
        if (m_Context != null)
        {
            if (that.m_Context == null) { that.m_Context = new global::System.Collections.Generic.List<string>(); } else { that.m_Context.Clear(); }
            foreach (var _item in this.m_Context)
            {
                var tmp = default(string);
                // The null test and cast leave the reference unchanged; strings are immutable and
                // need no copy.
                tmp = ((_item) == null) ? _item : (global::System.String)(_item);
                that.m_Context.Add(tmp);
            }
        }
        else { that.m_Context = null; }
        // Value-type fields are copied by assignment.
        that.m_Timestamp = m_Timestamp;
        if (m_ConfigurationIds != null)
        {
            if (that.m_ConfigurationIds == null) { that.m_ConfigurationIds = new global::System.Collections.Generic.Dictionary<string, string>(); } else { that.m_ConfigurationIds.Clear(); }
            // Keys and values are copied entry by entry into the cleared or newly created
            // dictionary.
            foreach (var kv in this.m_ConfigurationIds)
            {
                var key = default(string);
                var value = default(string);
                key = ((kv.Key) == null) ? kv.Key : (global::System.String)(kv.Key);
                value = ((kv.Value) == null) ? kv.Value : (global::System.String)(kv.Value);
                that.m_ConfigurationIds[key] = value;
            }
        }
        else { that.m_ConfigurationIds = null; }
        that.m_Type = m_Type;
        that.m_EventType = m_EventType;
        that.m_ResultCode = m_ResultCode;
        that.m_ResultDetail = m_ResultDetail;
        that.m_ResultValue = m_ResultValue;
        that.m_InitiatingUser = m_InitiatingUser;
        that.m_InitiatingUserEndpoint = m_InitiatingUserEndpoint;
        if (m_TargetUsers != null)
        {
            if (that.m_TargetUsers == null) { that.m_TargetUsers = new global::System.Collections.Generic.List<string>(); } else { that.m_TargetUsers.Clear(); }
            foreach (var _item in this.m_TargetUsers)
            {
                var tmp = default(string);
                tmp = ((_item) == null) ? _item : (global::System.String)(_item);
                that.m_TargetUsers.Add(tmp);
            }
        }
        else { that.m_TargetUsers = null; }
        if (m_Extension != null)
        {
            if (that.m_Extension == null) { that.m_Extension = new global::System.Collections.Generic.Dictionary<string, string>(); } else { that.m_Extension.Clear(); }
            foreach (var kv in this.m_Extension)
            {
                var key = default(string);
                var value = default(string);
                key = ((kv.Key) == null) ? kv.Key : (global::System.String)(kv.Key);
                value = ((kv.Value) == null) ? kv.Value : (global::System.String)(kv.Value);
                that.m_Extension[key] = value;
            }
        }
        else { that.m_Extension = null; }
        that.m_SampleTimestamp = m_SampleTimestamp;
        that.m_SampleRate = m_SampleRate;
        if (m_SamplingData != null)
        {
            if (that.m_SamplingData == null) { that.m_SamplingData = new global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<long>>(); } else { that.m_SamplingData.Clear(); }
            foreach (var kv in this.m_SamplingData)
            {
                var key = default(string);
                // value starts as null in every iteration, so each key gets a new list in the
                // copy.
                var value = default(global::System.Collections.Generic.List<long>);
                key = ((kv.Key) == null) ? kv.Key : (global::System.String)(kv.Key);
                // A null inner list stays null in the copy; otherwise its elements are copied one
                // by one.
                if (kv.Value != null)
                {
                    if (value == null) { value = new global::System.Collections.Generic.List<long>(); } else { value.Clear(); }
                    foreach (var _item in kv.Value)
                    {
                        var tmp = (long)0;
                        tmp = _item;
                        value.Add(tmp);
                    }
                }
                else { value = null; }
                that.m_SamplingData[key] = value;
            }
        }
        else { that.m_SamplingData = null; }
        that.m_InitiatingUiVersion = m_InitiatingUiVersion;
        if (m_PstnNumbers != null)
        {
            if (that.m_PstnNumbers == null) { that.m_PstnNumbers = new global::System.Collections.Generic.Dictionary<string, string>(); } else { that.m_PstnNumbers.Clear(); }
            foreach (var kv in this.m_PstnNumbers)
            {
                var key = default(string);
                var value = default(string);
                key = ((kv.Key) == null) ? kv.Key : (global::System.String)(kv.Key);
                value = ((kv.Value) == null) ? kv.Value : (global::System.String)(kv.Value);
                that.m_PstnNumbers[key] = value;
            }
        }
        else { that.m_PstnNumbers = null; }
        if (m_ContextIds != null)
        {
            if (that.m_ContextIds == null) { that.m_ContextIds = new global::System.Collections.Generic.Dictionary<string, string>(); } else { that.m_ContextIds.Clear(); }
            foreach (var kv in this.m_ContextIds)
            {
                var key = default(string);
                var value = default(string);
                key = ((kv.Key) == null) ? kv.Key : (global::System.String)(kv.Key);
                value = ((kv.Value) == null) ? kv.Value : (global::System.String)(kv.Value);
                that.m_ContextIds[key] = value;
            }
        }
        else { that.m_ContextIds = null; }
        that.m_InitiatingUserEndpointType = m_InitiatingUserEndpointType;
        // The nested struct is cloned, so later edits to either record do not reach the other.
        that.m_InitiatingUserComposite = m_InitiatingUserComposite == null ? null : (User)m_InitiatingUserComposite.Clone();
        if (m_TargetUsersComposite != null)
        {
            if (that.m_TargetUsersComposite == null) { that.m_TargetUsersComposite = new global::System.Collections.Generic.List<User>(); } else { that.m_TargetUsersComposite.Clear(); }
            foreach (var _item in this.m_TargetUsersComposite)
            {
                var tmp = default(Microsoft.Applications.Telemetry.DataModels.User);
                // Null elements stay null; the others are cloned one by one.
                tmp = _item == null ? null : (Microsoft.Applications.Telemetry.DataModels.User)_item.Clone();
                that.m_TargetUsersComposite.Add(tmp);
            }
        }
        else { that.m_TargetUsersComposite = null; }
        if (m_PstnNumbersComposite != null)
        {
            if (that.m_PstnNumbersComposite == null) { that.m_PstnNumbersComposite = new global::System.Collections.Generic.Dictionary<string, Pstn>(); } else { that.m_PstnNumbersComposite.Clear(); }
            foreach (var kv in this.m_PstnNumbersComposite)
            {
                var key = default(string);
                var value = default(Microsoft.Applications.Telemetry.DataModels.Pstn);
                key = ((kv.Key) == null) ? kv.Key : (global::System.String)(kv.Key);
                // Map values are cloned in the same way, with null kept as null.
                value = kv.Value == null ? null : (Microsoft.Applications.Telemetry.DataModels.Pstn)kv.Value.Clone();
                that.m_PstnNumbersComposite[key] = value;
            }
        }
        else { that.m_PstnNumbersComposite = null; }
        // Enum copied by value.
        that.m_RecordType = this.m_RecordType;
        if (m_ExtensionInt64 != null)
        {
            if (that.m_ExtensionInt64 == null) { that.m_ExtensionInt64 = new global::System.Collections.Generic.Dictionary<string, long>(); } else { that.m_ExtensionInt64.Clear(); }
            foreach (var kv in this.m_ExtensionInt64)
            {
                var key = default(string);
                var value = default(long);
                key = ((kv.Key) == null) ? kv.Key : (global::System.String)(kv.Key);
                // Value-type map values are copied by assignment.
                value = kv.Value;
                that.m_ExtensionInt64[key] = value;
            }
        }
        else { that.m_ExtensionInt64 = null; }
        if (m_ExtensionDouble != null)
        {
            if (that.m_ExtensionDouble == null) { that.m_ExtensionDouble = new global::System.Collections.Generic.Dictionary<string, double>(); } else { that.m_ExtensionDouble.Clear(); }
            foreach (var kv in this.m_ExtensionDouble)
            {
                var key = default(string);
                var value = default(double);
                key = ((kv.Key) == null) ? kv.Key : (global::System.String)(kv.Key);
                value = kv.Value;
                that.m_ExtensionDouble[key] = value;
            }
        }
        else { that.m_ExtensionDouble = null; }
        // Cloned, or null when the source is null.
        that.m_ConferenceComposite = m_ConferenceComposite == null ? null : (Conference)m_ConferenceComposite.Clone();
        // Cloned, or null when the source is null.
        that.m_ExceptionInfo = this.m_ExceptionInfo == null ? null : (Microsoft.Applications.Telemetry.DataModels.ExceptionInfo)this.m_ExceptionInfo.Clone();
        // Null stays null here, which keeps an absent map distinct from an empty one.
        if (m_PIIExtensions != null)
        {
            if (that.m_PIIExtensions == null) { that.m_PIIExtensions = new global::System.Collections.Generic.Dictionary<string, PII>(); } else { that.m_PIIExtensions.Clear(); }
            foreach (var kv in this.m_PIIExtensions)
            {
                var key = default(string);
                var value = default(Microsoft.Applications.Telemetry.DataModels.PII);
                key = ((kv.Key) == null) ? kv.Key : (global::System.String)(kv.Key);
                // Each PII value is cloned; a null value stays null.
                value = kv.Value == null ? null : (Microsoft.Applications.Telemetry.DataModels.PII)kv.Value.Clone();
                that.m_PIIExtensions[key] = value;
            }
        }
        else { that.m_PIIExtensions = null; }
        if (m_TypedExtensionBoolean != null)
        {
            if (that.m_TypedExtensionBoolean == null) { that.m_TypedExtensionBoolean = new global::System.Collections.Generic.Dictionary<string, bool>(); } else { that.m_TypedExtensionBoolean.Clear(); }
            foreach (var kv in this.m_TypedExtensionBoolean)
            {
                var key = default(string);
                var value = default(bool);
                key = ((kv.Key) == null) ? kv.Key : (global::System.String)(kv.Key);
                value = kv.Value;
                that.m_TypedExtensionBoolean[key] = value;
            }
        }
        else { that.m_TypedExtensionBoolean = null; }
        if (m_TypedExtensionDateTime != null)
        {
            if (that.m_TypedExtensionDateTime == null) { that.m_TypedExtensionDateTime = new global::System.Collections.Generic.Dictionary<string, long>(); } else { that.m_TypedExtensionDateTime.Clear(); }
            foreach (var kv in this.m_TypedExtensionDateTime)
            {
                var key = default(string);
                var value = default(long);
                key = ((kv.Key) == null) ? kv.Key : (global::System.String)(kv.Key);
                value = kv.Value;
                that.m_TypedExtensionDateTime[key] = value;
            }
        }
        else { that.m_TypedExtensionDateTime = null; }
        if (m_TypedExtensionInt64 != null)
        {
            if (that.m_TypedExtensionInt64 == null) { that.m_TypedExtensionInt64 = new global::System.Collections.Generic.Dictionary<string, long>(); } else { that.m_TypedExtensionInt64.Clear(); }
            foreach (var kv in this.m_TypedExtensionInt64)
            {
                var key = default(string);
                var value = default(long);
                key = ((kv.Key) == null) ? kv.Key : (global::System.String)(kv.Key);
                value = kv.Value;
                that.m_TypedExtensionInt64[key] = value;
            }
        }
        else { that.m_TypedExtensionInt64 = null; }
        if (m_TypedExtensionDouble != null)
        {
            if (that.m_TypedExtensionDouble == null) { that.m_TypedExtensionDouble = new global::System.Collections.Generic.Dictionary<string, double>(); } else { that.m_TypedExtensionDouble.Clear(); }
            foreach (var kv in this.m_TypedExtensionDouble)
            {
                var key = default(string);
                var value = default(double);
                key = ((kv.Key) == null) ? kv.Key : (global::System.String)(kv.Key);
                value = kv.Value;
                that.m_TypedExtensionDouble[key] = value;
            }
        }
        else { that.m_TypedExtensionDouble = null; }
        if (m_TypedExtensionGuid != null)
        {
            if (that.m_TypedExtensionGuid == null) { that.m_TypedExtensionGuid = new global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<byte>>(); } else { that.m_TypedExtensionGuid.Clear(); }
            foreach (var kv in this.m_TypedExtensionGuid)
            {
                var key = default(string);
                var value = default(global::System.Collections.Generic.List<byte>);
                key = ((kv.Key) == null) ? kv.Key : (global::System.String)(kv.Key);
                // Each byte list is rebuilt element by element, and a null list stays null.
                if (kv.Value != null)
                {
                    if (value == null) { value = new global::System.Collections.Generic.List<byte>(); } else { value.Clear(); }
                    foreach (var _item in kv.Value)
                    {
                        var tmp = default(byte);
                        tmp = _item;
                        value.Add(tmp);
                    }
                }
                else { value = null; }
                that.m_TypedExtensionGuid[key] = value;
            }
        }
        else { that.m_TypedExtensionGuid = null; }
    }

    /// <summary>
    /// Object overload. Null, or an object that is not a Record, returns false without comparing
    /// any field.
    /// </summary>
    public virtual bool MemberwiseCompare(object obj)
    {
        if(obj == null)
        {
            return false;
        }

        var that = obj as Record;
        if (that == null)
        {
            return false;
        }

        return MemberwiseCompare(that);
    }

    /// <summary>
    /// Equal only when both passes succeed. The quick pass must run first because the deep pass
    /// assumes matching null-ness, lengths and counts.
    /// </summary>
    public bool MemberwiseCompare(Record other)
    {
        if (!MemberwiseCompareQuick(other))
        {
            return false;
        }

        if (!MemberwiseCompareDeep(other))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Cheap checks. For each field it requires the same null-ness and, when non-null, the same
    /// string length or collection count. Scalars and the enum must match exactly, and nested
    /// structs are compared only by null-ness. It returns at the first mismatch; for example Id
    /// "ab" against "abc" fails on length without any character comparison.
    /// </summary>
    protected bool MemberwiseCompareQuick(Record that)
    {
        // Parses as (this.m_Id == null) == (that.m_Id == null) followed by the length test, since
        // == is left-associative. The leading true does not affect the result.
        var cmp_Id = true && this.m_Id == null == (that.m_Id == null) && (this.m_Id == null || this.m_Id.Length == that.m_Id.Length);
        if (!cmp_Id) { return false; }
        var cmp_Context = true && this.m_Context == null == (that.m_Context == null) && (this.m_Context == null || this.m_Context.Count == that.m_Context.Count);
        if (!cmp_Context) { return false; }
        // Scalars are compared in full here and are not compared again in the deep pass.
        var cmp_Timestamp = this.m_Timestamp == that.m_Timestamp;
        if (!cmp_Timestamp) { return false; }
        var cmp_ConfigurationIds = true && this.m_ConfigurationIds == null == (that.m_ConfigurationIds == null) && (this.m_ConfigurationIds == null || this.m_ConfigurationIds.Count == that.m_ConfigurationIds.Count);
        if (!cmp_ConfigurationIds) { return false; }
        var cmp_Type = true && this.m_Type == null == (that.m_Type == null) && (this.m_Type == null || this.m_Type.Length == that.m_Type.Length);
        if (!cmp_Type) { return false; }
        var cmp_EventType = true && this.m_EventType == null == (that.m_EventType == null) && (this.m_EventType == null || this.m_EventType.Length == that.m_EventType.Length);
        if (!cmp_EventType) { return false; }
        var cmp_ResultCode = this.m_ResultCode == that.m_ResultCode;
        if (!cmp_ResultCode) { return false; }
        var cmp_ResultDetail = true && this.m_ResultDetail == null == (that.m_ResultDetail == null) && (this.m_ResultDetail == null || this.m_ResultDetail.Length == that.m_ResultDetail.Length);
        if (!cmp_ResultDetail) { return false; }
        var cmp_ResultValue = true && this.m_ResultValue == null == (that.m_ResultValue == null) && (this.m_ResultValue == null || this.m_ResultValue.Length == that.m_ResultValue.Length);
        if (!cmp_ResultValue) { return false; }
        var cmp_InitiatingUser = true && this.m_InitiatingUser == null == (that.m_InitiatingUser == null) && (this.m_InitiatingUser == null || this.m_InitiatingUser.Length == that.m_InitiatingUser.Length);
        if (!cmp_InitiatingUser) { return false; }
        var cmp_InitiatingUserEndpoint = true && this.m_InitiatingUserEndpoint == null == (that.m_InitiatingUserEndpoint == null) && (this.m_InitiatingUserEndpoint == null || this.m_InitiatingUserEndpoint.Length == that.m_InitiatingUserEndpoint.Length);
        if (!cmp_InitiatingUserEndpoint) { return false; }
        var cmp_TargetUsers = true && this.m_TargetUsers == null == (that.m_TargetUsers == null) && (this.m_TargetUsers == null || this.m_TargetUsers.Count == that.m_TargetUsers.Count);
        if (!cmp_TargetUsers) { return false; }
        var cmp_Extension = true && this.m_Extension == null == (that.m_Extension == null) && (this.m_Extension == null || this.m_Extension.Count == that.m_Extension.Count);
        if (!cmp_Extension) { return false; }
        var cmp_SampleTimestamp = this.m_SampleTimestamp == that.m_SampleTimestamp;
        if (!cmp_SampleTimestamp) { return false; }
        var cmp_SampleRate = true && this.m_SampleRate == null == (that.m_SampleRate == null) && (this.m_SampleRate == null || this.m_SampleRate.Length == that.m_SampleRate.Length);
        if (!cmp_SampleRate) { return false; }
        var cmp_SamplingData = true && this.m_SamplingData == null == (that.m_SamplingData == null) && (this.m_SamplingData == null || this.m_SamplingData.Count == that.m_SamplingData.Count);
        if (!cmp_SamplingData) { return false; }
        var cmp_InitiatingUiVersion = true && this.m_InitiatingUiVersion == null == (that.m_InitiatingUiVersion == null) && (this.m_InitiatingUiVersion == null || this.m_InitiatingUiVersion.Length == that.m_InitiatingUiVersion.Length);
        if (!cmp_InitiatingUiVersion) { return false; }
        var cmp_PstnNumbers = true && this.m_PstnNumbers == null == (that.m_PstnNumbers == null) && (this.m_PstnNumbers == null || this.m_PstnNumbers.Count == that.m_PstnNumbers.Count);
        if (!cmp_PstnNumbers) { return false; }
        var cmp_ContextIds = true && this.m_ContextIds == null == (that.m_ContextIds == null) && (this.m_ContextIds == null || this.m_ContextIds.Count == that.m_ContextIds.Count);
        if (!cmp_ContextIds) { return false; }
        var cmp_InitiatingUserEndpointType = true && this.m_InitiatingUserEndpointType == null == (that.m_InitiatingUserEndpointType == null) && (this.m_InitiatingUserEndpointType == null || this.m_InitiatingUserEndpointType.Length == that.m_InitiatingUserEndpointType.Length);
        if (!cmp_InitiatingUserEndpointType) { return false; }
        // Nested structs are checked only for null-ness here; their contents are left to the deep
        // pass.
        var cmp_InitiatingUserComposite = this.m_InitiatingUserComposite == null == (that.m_InitiatingUserComposite == null);
        if (!cmp_InitiatingUserComposite) { return false; }
        var cmp_TargetUsersComposite = true && this.m_TargetUsersComposite == null == (that.m_TargetUsersComposite == null) && (this.m_TargetUsersComposite == null || this.m_TargetUsersComposite.Count == that.m_TargetUsersComposite.Count);
        if (!cmp_TargetUsersComposite) { return false; }
        var cmp_PstnNumbersComposite = true && this.m_PstnNumbersComposite == null == (that.m_PstnNumbersComposite == null) && (this.m_PstnNumbersComposite == null || this.m_PstnNumbersComposite.Count == that.m_PstnNumbersComposite.Count);
        if (!cmp_PstnNumbersComposite) { return false; }
        // The enum is compared by value.
        var cmp_RecordType = this.m_RecordType == that.m_RecordType;
        if (!cmp_RecordType) { return false; }
        var cmp_ExtensionInt64 = true && this.m_ExtensionInt64 == null == (that.m_ExtensionInt64 == null) && (this.m_ExtensionInt64 == null || this.m_ExtensionInt64.Count == that.m_ExtensionInt64.Count);
        if (!cmp_ExtensionInt64) { return false; }
        var cmp_ExtensionDouble = true && this.m_ExtensionDouble == null == (that.m_ExtensionDouble == null) && (this.m_ExtensionDouble == null || this.m_ExtensionDouble.Count == that.m_ExtensionDouble.Count);
        if (!cmp_ExtensionDouble) { return false; }
        var cmp_ConferenceComposite = this.m_ConferenceComposite == null == (that.m_ConferenceComposite == null);
        if (!cmp_ConferenceComposite) { return false; }
        var cmp_ExceptionInfo = this.m_ExceptionInfo == null == (that.m_ExceptionInfo == null);
        if (!cmp_ExceptionInfo) { return false; }
        var cmp_PIIExtensions = true && this.m_PIIExtensions == null == (that.m_PIIExtensions == null) && (this.m_PIIExtensions == null || this.m_PIIExtensions.Count == that.m_PIIExtensions.Count);
        if (!cmp_PIIExtensions) { return false; }
        var cmp_TypedExtensionBoolean = true && this.m_TypedExtensionBoolean == null == (that.m_TypedExtensionBoolean == null) && (this.m_TypedExtensionBoolean == null || this.m_TypedExtensionBoolean.Count == that.m_TypedExtensionBoolean.Count);
        if (!cmp_TypedExtensionBoolean) { return false; }
        var cmp_TypedExtensionDateTime = true && this.m_TypedExtensionDateTime == null == (that.m_TypedExtensionDateTime == null) && (this.m_TypedExtensionDateTime == null || this.m_TypedExtensionDateTime.Count == that.m_TypedExtensionDateTime.Count);
        if (!cmp_TypedExtensionDateTime) { return false; }
        var cmp_TypedExtensionInt64 = true && this.m_TypedExtensionInt64 == null == (that.m_TypedExtensionInt64 == null) && (this.m_TypedExtensionInt64 == null || this.m_TypedExtensionInt64.Count == that.m_TypedExtensionInt64.Count);
        if (!cmp_TypedExtensionInt64) { return false; }
        var cmp_TypedExtensionDouble = true && this.m_TypedExtensionDouble == null == (that.m_TypedExtensionDouble == null) && (this.m_TypedExtensionDouble == null || this.m_TypedExtensionDouble.Count == that.m_TypedExtensionDouble.Count);
        if (!cmp_TypedExtensionDouble) { return false; }
        var cmp_TypedExtensionGuid = true && this.m_TypedExtensionGuid == null == (that.m_TypedExtensionGuid == null) && (this.m_TypedExtensionGuid == null || this.m_TypedExtensionGuid.Count == that.m_TypedExtensionGuid.Count);
        if (!cmp_TypedExtensionGuid) { return false; }
        return true;
    }

    /// <summary>
    /// Content pass, meaningful only after MemberwiseCompareQuick has succeeded. Strings need a
    /// null test on this side only, since matching null-ness is already known. Lists are walked in
    /// parallel, which is enough because their counts match. Maps are checked key by key from this
    /// side, and with equal counts, finding every key means both key sets are the same.
    /// </summary>
    protected bool MemberwiseCompareDeep(Record that)
    {
        // Becomes false at the first difference; each later step is skipped once it is false.
        bool cmp = true;
        // If this.m_Id is null, the quick pass guarantees that that.m_Id is null too.
        cmp = cmp && (this.m_Id == null || this.m_Id == that.m_Id);
        if (cmp && (this.m_Context != null) && (this.m_Context.Count != 0))
        {
            // Parallel enumerators; equal counts from the quick pass mean both run out together.
            var e1 = this.m_Context.GetEnumerator();
            var e2 = that.m_Context.GetEnumerator();
            while (e1.MoveNext() && e2.MoveNext())
            {
                // Element by element: null-ness, then length, then content.
                cmp = cmp && e1.Current == null == (e2.Current == null);
                cmp = cmp && (e1.Current == null || e1.Current.Length == e2.Current.Length);
                cmp = cmp && (e1.Current == null || e1.Current == e2.Current);
                if (!cmp) break;
            }
        }
        if (cmp && (this.m_ConfigurationIds != null) && (this.m_ConfigurationIds.Count != 0))
        {
            foreach (var p in this.m_ConfigurationIds)
            {
                var otherval = default(string);
                // A key missing from that fails the comparison, and TryGetValue leaves otherval at
                // its default.
                cmp = cmp && that.m_ConfigurationIds.TryGetValue(p.Key, out otherval);
                if (cmp)
                {
                    // For the matched value: null-ness, then length, then content.
                    cmp = cmp && otherval == null == (p.Value == null);
                    cmp = cmp && (otherval == null || otherval.Length == p.Value.Length);
                    cmp = cmp && (otherval == null || otherval == p.Value);
                }
                if (!cmp) break;
            }
        }
        cmp = cmp && (this.m_Type == null || this.m_Type == that.m_Type);
        cmp = cmp && (this.m_EventType == null || this.m_EventType == that.m_EventType);
        cmp = cmp && (this.m_ResultDetail == null || this.m_ResultDetail == that.m_ResultDetail);
        cmp = cmp && (this.m_ResultValue == null || this.m_ResultValue == that.m_ResultValue);
        cmp = cmp && (this.m_InitiatingUser == null || this.m_InitiatingUser == that.m_InitiatingUser);
        cmp = cmp && (this.m_InitiatingUserEndpoint == null || this.m_InitiatingUserEndpoint == that.m_InitiatingUserEndpoint);
        if (cmp && (this.m_TargetUsers != null) && (this.m_TargetUsers.Count != 0))
        {
            var e1 = this.m_TargetUsers.GetEnumerator();
            var e2 = that.m_TargetUsers.GetEnumerator();
            while (e1.MoveNext() && e2.MoveNext())
            {
                cmp = cmp && e1.Current == null == (e2.Current == null);
                cmp = cmp && (e1.Current == null || e1.Current.Length == e2.Current.Length);
                cmp = cmp && (e1.Current == null || e1.Current == e2.Current);
                if (!cmp) break;
            }
        }
        if (cmp && (this.m_Extension != null) && (this.m_Extension.Count != 0))
        {
            foreach (var p in this.m_Extension)
            {
                var otherval = default(string);
                cmp = cmp && that.m_Extension.TryGetValue(p.Key, out otherval);
                if (cmp)
                {
                    cmp = cmp && otherval == null == (p.Value == null);
                    cmp = cmp && (otherval == null || otherval.Length == p.Value.Length);
                    cmp = cmp && (otherval == null || otherval == p.Value);
                }
                if (!cmp) break;
            }
        }
        cmp = cmp && (this.m_SampleRate == null || this.m_SampleRate == that.m_SampleRate);
        if (cmp && (this.m_SamplingData != null) && (this.m_SamplingData.Count != 0))
        {
            foreach (var p in this.m_SamplingData)
            {
                var otherval = default(global::System.Collections.Generic.List<long>);
                cmp = cmp && that.m_SamplingData.TryGetValue(p.Key, out otherval);
                if (cmp)
                {
                    cmp = cmp && otherval == null == (p.Value == null);
                    // Inner lists are compared by count, then element by element.
                    cmp = cmp && (otherval == null || otherval.Count == p.Value.Count);
                    if (cmp && (otherval != null) && (otherval.Count != 0))
                    {
                        var e1 = otherval.GetEnumerator();
                        var e2 = p.Value.GetEnumerator();
                        while (e1.MoveNext() && e2.MoveNext())
                        {
                            // Element comparison of 64-bit values.
                            cmp = cmp && e1.Current == e2.Current;
                            if (!cmp) break;
                        }
                    }
                }
                if (!cmp) break;
            }
        }
        cmp = cmp && (this.m_InitiatingUiVersion == null || this.m_InitiatingUiVersion == that.m_InitiatingUiVersion);
        if (cmp && (this.m_PstnNumbers != null) && (this.m_PstnNumbers.Count != 0))
        {
            foreach (var p in this.m_PstnNumbers)
            {
                var otherval = default(string);
                cmp = cmp && that.m_PstnNumbers.TryGetValue(p.Key, out otherval);
                if (cmp)
                {
                    cmp = cmp && otherval == null == (p.Value == null);
                    cmp = cmp && (otherval == null || otherval.Length == p.Value.Length);
                    cmp = cmp && (otherval == null || otherval == p.Value);
                }
                if (!cmp) break;
            }
        }
        if (cmp && (this.m_ContextIds != null) && (this.m_ContextIds.Count != 0))
        {
            foreach (var p in this.m_ContextIds)
            {
                var otherval = default(string);
                cmp = cmp && that.m_ContextIds.TryGetValue(p.Key, out otherval);
                if (cmp)
                {
                    cmp = cmp && otherval == null == (p.Value == null);
                    cmp = cmp && (otherval == null || otherval.Length == p.Value.Length);
                    cmp = cmp && (otherval == null || otherval == p.Value);
                }
                if (!cmp) break;
            }
        }
        cmp = cmp && (this.m_InitiatingUserEndpointType == null || this.m_InitiatingUserEndpointType == that.m_InitiatingUserEndpointType);
        // Both sides are known to be non-null from the quick pass, so the contents are compared
        // through the nested type's own MemberwiseCompare.
        if (cmp && (this.m_InitiatingUserComposite != null))
        {
            cmp = cmp && (this.m_InitiatingUserComposite == null == (that.m_InitiatingUserComposite == null));
            cmp = cmp && (this.m_InitiatingUserComposite == null || this.m_InitiatingUserComposite.MemberwiseCompare(that.m_InitiatingUserComposite));
        }
        if (cmp && (this.m_TargetUsersComposite != null) && (this.m_TargetUsersComposite.Count != 0))
        {
            var e1 = this.m_TargetUsersComposite.GetEnumerator();
            var e2 = that.m_TargetUsersComposite.GetEnumerator();
            while (e1.MoveNext() && e2.MoveNext())
            {
                cmp = cmp && e1.Current == null == (e2.Current == null);
                // Each User pair is compared through User's MemberwiseCompare.
                cmp = cmp && (e1.Current == null || e1.Current.MemberwiseCompare(e2.Current));
                if (!cmp) break;
            }
        }
        if (cmp && (this.m_PstnNumbersComposite != null) && (this.m_PstnNumbersComposite.Count != 0))
        {
            foreach (var p in this.m_PstnNumbersComposite)
            {
                var otherval = default(Microsoft.Applications.Telemetry.DataModels.Pstn);
                cmp = cmp && that.m_PstnNumbersComposite.TryGetValue(p.Key, out otherval);
                if (cmp)
                {
                    cmp = cmp && otherval == null == (p.Value == null);
                    // Pstn values are compared through Pstn's MemberwiseCompare.
                    cmp = cmp && (otherval == null || otherval.MemberwiseCompare(p.Value));
                }
                if (!cmp) break;
            }
        }
        if (cmp && (this.m_ExtensionInt64 != null) && (this.m_ExtensionInt64.Count != 0))
        {
            foreach (var p in this.m_ExtensionInt64)
            {
                var otherval = default(long);
                cmp = cmp && that.m_ExtensionInt64.TryGetValue(p.Key, out otherval);
                if (cmp)
                {
                    cmp = cmp && otherval == p.Value;
                }
                if (!cmp) break;
            }
        }
        if (cmp && (this.m_ExtensionDouble != null) && (this.m_ExtensionDouble.Count != 0))
        {
            foreach (var p in this.m_ExtensionDouble)
            {
                var otherval = default(double);
                cmp = cmp && that.m_ExtensionDouble.TryGetValue(p.Key, out otherval);
                if (cmp)
                {
                    // NaN counts as equal to NaN here, unlike with ==. Other values use ==, so 0.0
                    // and -0.0 count as equal.
                    cmp = cmp && (double.IsNaN(otherval) ? double.IsNaN(p.Value) : otherval == p.Value);
                }
                if (!cmp) break;
            }
        }
        if (cmp && (this.m_ConferenceComposite != null))
        {
            cmp = cmp && (this.m_ConferenceComposite == null == (that.m_ConferenceComposite == null));
            cmp = cmp && (this.m_ConferenceComposite == null || this.m_ConferenceComposite.MemberwiseCompare(that.m_ConferenceComposite));
        }
        if (cmp && (this.m_ExceptionInfo != null))
        {
            cmp = cmp && (this.m_ExceptionInfo == null == (that.m_ExceptionInfo == null));
            cmp = cmp && (this.m_ExceptionInfo == null || this.m_ExceptionInfo.MemberwiseCompare(that.m_ExceptionInfo));
        }
        if (cmp && (this.m_PIIExtensions != null) && (this.m_PIIExtensions.Count != 0))
        {
            foreach (var p in this.m_PIIExtensions)
            {
                var otherval = default(Microsoft.Applications.Telemetry.DataModels.PII);
                cmp = cmp && that.m_PIIExtensions.TryGetValue(p.Key, out otherval);
                if (cmp)
                {
                    cmp = cmp && otherval == null == (p.Value == null);
                    // PII values are compared through PII's MemberwiseCompare.
                    cmp = cmp && (otherval == null || otherval.MemberwiseCompare(p.Value));
                }
                if (!cmp) break;
            }
        }
        if (cmp && (this.m_TypedExtensionBoolean != null) && (this.m_TypedExtensionBoolean.Count != 0))
        {
            foreach (var p in this.m_TypedExtensionBoolean)
            {
                var otherval = default(bool);
                cmp = cmp && that.m_TypedExtensionBoolean.TryGetValue(p.Key, out otherval);
                if (cmp)
                {
                    cmp = cmp && otherval == p.Value;
                }
                if (!cmp) break;
            }
        }
        if (cmp && (this.m_TypedExtensionDateTime != null) && (this.m_TypedExtensionDateTime.Count != 0))
        {
            foreach (var p in this.m_TypedExtensionDateTime)
            {
                var otherval = default(long);
                cmp = cmp && that.m_TypedExtensionDateTime.TryGetValue(p.Key, out otherval);
                if (cmp)
                {
                    cmp = cmp && otherval == p.Value;
                }
                if (!cmp) break;
            }
        }
        if (cmp && (this.m_TypedExtensionInt64 != null) && (this.m_TypedExtensionInt64.Count != 0))
        {
            foreach (var p in this.m_TypedExtensionInt64)
            {
                var otherval = default(long);
                cmp = cmp && that.m_TypedExtensionInt64.TryGetValue(p.Key, out otherval);
                if (cmp)
                {
                    cmp = cmp && otherval == p.Value;
                }
                if (!cmp) break;
            }
        }
        if (cmp && (this.m_TypedExtensionDouble != null) && (this.m_TypedExtensionDouble.Count != 0))
        {
            foreach (var p in this.m_TypedExtensionDouble)
            {
                var otherval = default(double);
                cmp = cmp && that.m_TypedExtensionDouble.TryGetValue(p.Key, out otherval);
                if (cmp)
                {
                    // The same NaN rule as ExtensionDouble.
                    cmp = cmp && (double.IsNaN(otherval) ? double.IsNaN(p.Value) : otherval == p.Value);
                }
                if (!cmp) break;
            }
        }
        if (cmp && (this.m_TypedExtensionGuid != null) && (this.m_TypedExtensionGuid.Count != 0))
        {
            foreach (var p in this.m_TypedExtensionGuid)
            {
                var otherval = default(global::System.Collections.Generic.List<byte>);
                cmp = cmp && that.m_TypedExtensionGuid.TryGetValue(p.Key, out otherval);
                if (cmp)
                {
                    cmp = cmp && otherval == null == (p.Value == null);
                    cmp = cmp && (otherval == null || otherval.Count == p.Value.Count);
                    if (cmp && (otherval != null) && (otherval.Count != 0))
                    {
                        var e1 = otherval.GetEnumerator();
                        var e2 = p.Value.GetEnumerator();
                        while (e1.MoveNext() && e2.MoveNext())
                        {
                            // Byte-by-byte comparison of the inner lists.
                            cmp = cmp && e1.Current == e2.Current;
                            if (!cmp) break;
                        }
                    }
                }
                if (!cmp) break;
            }
        }
        // True only if every check above held.
        return cmp;
    }

    /// <summary> Returns a new string that represents the current object. </summary>
    /// <returns> A new string that represents the current object. </returns>
    public override string ToString()
    {
        // Default dump: field names and values, one per line.
        return this.ToString(false, '\n');
    }

    /// <summary> Returns a new string that represents the current object. </summary>
    /// <param name="valuesOnly"> Only print values, skip the attributes. </param>
    /// <param name="separator"> Use this separator between attributes. </param>
    /// <returns> A new string that represents the current object. </returns>
    public string ToString(bool valuesOnly, char separator)
    {
        // Builds one entry for each field, in ordinal order.
        var sb = new System.Text.StringBuilder();

        if (!valuesOnly)
        {
            // Header: the default object text, then the struct name, each followed by the
            // separator.
            sb.AppendFormat("{0}{1}{2}{1}", base.ToString(), separator, __internal.sc_structName);
        }

        // {0} is the name, {1} the value and {2} the separator; valuesOnly drops the name and " =
        // ". Example: Timestamp 5 with '\n' gives "Timestamp = 5\n", or "5\n" with valuesOnly.
        var fmt = valuesOnly ? "{1}{2}" : "{0} = {1}{2}";
        // A null value formats as empty text.
        sb.AppendFormat(fmt, "Id", this.m_Id, separator);
        // Lists go through DumpList so their elements appear. Dictionaries and nested structs are
        // formatted by their own ToString, which for a Dictionary is just its type name.
        sb.AppendFormat(fmt, "Context", DumpList(this.m_Context), separator);
        sb.AppendFormat(fmt, "Timestamp", this.m_Timestamp, separator);
        sb.AppendFormat(fmt, "ConfigurationIds", this.m_ConfigurationIds, separator);
        sb.AppendFormat(fmt, "Type", this.m_Type, separator);
        sb.AppendFormat(fmt, "EventType", this.m_EventType, separator);
        sb.AppendFormat(fmt, "ResultCode", this.m_ResultCode, separator);
        sb.AppendFormat(fmt, "ResultDetail", this.m_ResultDetail, separator);
        sb.AppendFormat(fmt, "ResultValue", this.m_ResultValue, separator);
        sb.AppendFormat(fmt, "InitiatingUser", this.m_InitiatingUser, separator);
        sb.AppendFormat(fmt, "InitiatingUserEndpoint", this.m_InitiatingUserEndpoint, separator);
        sb.AppendFormat(fmt, "TargetUsers", DumpList(this.m_TargetUsers), separator);
        sb.AppendFormat(fmt, "Extension", this.m_Extension, separator);
        sb.AppendFormat(fmt, "SampleTimestamp", this.m_SampleTimestamp, separator);
        sb.AppendFormat(fmt, "SampleRate", this.m_SampleRate, separator);
        sb.AppendFormat(fmt, "SamplingData", this.m_SamplingData, separator);
        sb.AppendFormat(fmt, "InitiatingUiVersion", this.m_InitiatingUiVersion, separator);
        sb.AppendFormat(fmt, "PstnNumbers", this.m_PstnNumbers, separator);
        sb.AppendFormat(fmt, "ContextIds", this.m_ContextIds, separator);
        sb.AppendFormat(fmt, "InitiatingUserEndpointType", this.m_InitiatingUserEndpointType, separator);
        sb.AppendFormat(fmt, "InitiatingUserComposite", this.m_InitiatingUserComposite, separator);
        sb.AppendFormat(fmt, "TargetUsersComposite", DumpList(this.m_TargetUsersComposite), separator);
        sb.AppendFormat(fmt, "PstnNumbersComposite", this.m_PstnNumbersComposite, separator);
        // The enum prints as its member name, or as its number when no member matches.
        sb.AppendFormat(fmt, "RecordType", this.m_RecordType, separator);
        sb.AppendFormat(fmt, "ExtensionInt64", this.m_ExtensionInt64, separator);
        sb.AppendFormat(fmt, "ExtensionDouble", this.m_ExtensionDouble, separator);
        sb.AppendFormat(fmt, "ConferenceComposite", this.m_ConferenceComposite, separator);
        sb.AppendFormat(fmt, "ExceptionInfo", this.m_ExceptionInfo, separator);
        sb.AppendFormat(fmt, "PIIExtensions", this.m_PIIExtensions, separator);
        sb.AppendFormat(fmt, "TypedExtensionBoolean", this.m_TypedExtensionBoolean, separator);
        sb.AppendFormat(fmt, "TypedExtensionDateTime", this.m_TypedExtensionDateTime, separator);
        sb.AppendFormat(fmt, "TypedExtensionInt64", this.m_TypedExtensionInt64, separator);
        sb.AppendFormat(fmt, "TypedExtensionDouble", this.m_TypedExtensionDouble, separator);
        sb.AppendFormat(fmt, "TypedExtensionGuid", this.m_TypedExtensionGuid, separator);
        return sb.ToString();
    }

    /// <summary>
    /// Joins the elements' ToString results with ';'. A null list gives "-" and an empty list an
    /// empty string, so the two can be told apart. Example: ["a","b","c"] gives "a;b;c".
    /// </summary>
    private string DumpList<T_DumpList_Type>(System.Collections.Generic.IEnumerable<T_DumpList_Type> list)
    {
        if (list == null) return "-";
        var sb = new System.Text.StringBuilder();
        bool first = true;
        foreach (var x in list)
        {
            // A separator is added before every element except the first.
            if (!first) sb.Append(';');
            sb.Append(x.ToString());
            first = false;
        }
        return sb.ToString();
    }
}

} // Microsoft.Applications.Telemetry.DataModels
