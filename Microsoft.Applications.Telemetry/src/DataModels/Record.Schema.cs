/*
 * Describes Record's shape to Bond. It holds per-field Metadata passed to the writer, name and
 * ordinal constants, and a runtime SchemaDef built on demand. GetRuntimeSchema builds the
 * SchemaDef once and caches it. GetStructDef adds Record's StructDef to a schema, or finds it
 * already there, and asks User, Pstn, Conference, ExceptionInfo and PII to add their own
 * definitions to the same schema. The ordinals must match the case labels in Read and the field
 * order in ReadUntagged and WriteInternal. The metadata defaults decide which scalar values
 * WriteInternal may leave out.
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
    /// Cached runtime schema, declared volatile so a reference published by one thread is seen by
    /// the others.
    /// </summary>
    private static volatile global::Microsoft.Bond.SchemaDef __schema;

    /// <summary>
    /// Metadata handed to the writer: one object for the struct and one for each field, all created
    /// once when the class is first used.
    /// </summary>
    private static class Schema
    {
            /// <summary>
            /// Struct metadata. Its qualified_name becomes sc_structQualifiedName, the key
            /// GetStructDef searches for.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata meta = new global::Microsoft.Bond.Metadata
            {
                // The struct name is assembled from character codes; __internal exposes it as
                // sc_structName, which Reset, ToString and GetStructDef use.
                name = new global::System.Text.StringBuilder(6).Append((char)82).Append((char)101).Append((char)99).Append((char)111).Append((char)114).Append((char)100).ToString(), 
                qualified_name = "Microsoft.Applications.Telemetry.DataModels.Record"
            };
            /// <summary>
            /// Field metadata with a name assembled from character codes and the Optional modifier.
            /// No default value is set, and WriteInternal tests this field for null rather than
            /// against a default.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata Id_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(2).Append((char)73).Append((char)100).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
            };
            /// <summary>
            /// List field, marked Optional. WriteInternal omits it when the list is empty, not by
            /// comparing with a default.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata Context_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(7).Append((char)67).Append((char)111).Append((char)110).Append((char)116).Append((char)101).Append((char)120).Append((char)116).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
            };
            /// <summary>
            /// The default of 0 is what WriteInternal compares m_Timestamp against, so a zero
            /// timestamp is omitted when the writer may omit fields.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata Timestamp_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(9).Append((char)84).Append((char)105).Append((char)109).Append((char)101).Append((char)115).Append((char)116).Append((char)97).Append((char)109).Append((char)112).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
,                default_value =
                {
                    int_value = 0,
                }
            };
            /// <summary>
            /// Map field, marked Optional; it is omitted when empty.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata ConfigurationIds_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(16).Append((char)67).Append((char)111).Append((char)110).Append((char)102).Append((char)105).Append((char)103).Append((char)117).Append((char)114).Append((char)97).Append((char)116).Append((char)105).Append((char)111).Append((char)110).Append((char)73).Append((char)100).Append((char)115).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
            };
            /// <summary>
            /// String field; omitted when null.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata Type_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(4).Append((char)84).Append((char)121).Append((char)112).Append((char)101).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
            };
            /// <summary>
            /// String field; omitted when null.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata EventType_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(9).Append((char)69).Append((char)118).Append((char)101).Append((char)110).Append((char)116).Append((char)84).Append((char)121).Append((char)112).Append((char)101).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
            };
            /// <summary>
            /// The default of 0 is what WriteInternal compares m_ResultCode against.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata ResultCode_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(10).Append((char)82).Append((char)101).Append((char)115).Append((char)117).Append((char)108).Append((char)116).Append((char)67).Append((char)111).Append((char)100).Append((char)101).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
,                default_value =
                {
                    int_value = 0,
                }
            };
            /// <summary>
            /// String field; omitted when null.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata ResultDetail_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(12).Append((char)82).Append((char)101).Append((char)115).Append((char)117).Append((char)108).Append((char)116).Append((char)68).Append((char)101).Append((char)116).Append((char)97).Append((char)105).Append((char)108).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
            };
            /// <summary>
            /// String field; omitted when null.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata ResultValue_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(11).Append((char)82).Append((char)101).Append((char)115).Append((char)117).Append((char)108).Append((char)116).Append((char)86).Append((char)97).Append((char)108).Append((char)117).Append((char)101).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
            };
            /// <summary>
            /// String field; omitted when null.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata InitiatingUser_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(14).Append((char)73).Append((char)110).Append((char)105).Append((char)116).Append((char)105).Append((char)97).Append((char)116).Append((char)105).Append((char)110).Append((char)103).Append((char)85).Append((char)115).Append((char)101).Append((char)114).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
            };
            /// <summary>
            /// String field; omitted when null.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata InitiatingUserEndpoint_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(22).Append((char)73).Append((char)110).Append((char)105).Append((char)116).Append((char)105).Append((char)97).Append((char)116).Append((char)105).Append((char)110).Append((char)103).Append((char)85).Append((char)115).Append((char)101).Append((char)114).Append((char)69).Append((char)110).Append((char)100).Append((char)112).Append((char)111).Append((char)105).Append((char)110).Append((char)116).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
            };
            /// <summary>
            /// List of strings; omitted when empty.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata TargetUsers_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(11).Append((char)84).Append((char)97).Append((char)114).Append((char)103).Append((char)101).Append((char)116).Append((char)85).Append((char)115).Append((char)101).Append((char)114).Append((char)115).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
            };
            /// <summary>
            /// String map; omitted when empty.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata Extension_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(9).Append((char)69).Append((char)120).Append((char)116).Append((char)101).Append((char)110).Append((char)115).Append((char)105).Append((char)111).Append((char)110).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
            };
            /// <summary>
            /// The default of 0 is what WriteInternal compares m_SampleTimestamp against.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata SampleTimestamp_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(15).Append((char)83).Append((char)97).Append((char)109).Append((char)112).Append((char)108).Append((char)101).Append((char)84).Append((char)105).Append((char)109).Append((char)101).Append((char)115).Append((char)116).Append((char)97).Append((char)109).Append((char)112).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
,                default_value =
                {
                    int_value = 0,
                }
            };
            /// <summary>
            /// String field; omitted when null.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata SampleRate_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(10).Append((char)83).Append((char)97).Append((char)109).Append((char)112).Append((char)108).Append((char)101).Append((char)82).Append((char)97).Append((char)116).Append((char)101).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
            };
            /// <summary>
            /// Map of lists; omitted when empty.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata SamplingData_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(12).Append((char)83).Append((char)97).Append((char)109).Append((char)112).Append((char)108).Append((char)105).Append((char)110).Append((char)103).Append((char)68).Append((char)97).Append((char)116).Append((char)97).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
            };
            /// <summary>
            /// String field; omitted when null.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata InitiatingUiVersion_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(18).Append((char)73).Append((char)110).Append((char)105).Append((char)116).Append((char)105).Append((char)97).Append((char)116).Append((char)105).Append((char)110).Append((char)103).Append((char)85).Append((char)105).Append((char)86).Append((char)101).Append((char)114).Append((char)115).Append((char)105).Append((char)111).Append((char)110).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
            };
            /// <summary>
            /// String map; omitted when empty.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata PstnNumbers_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(11).Append((char)80).Append((char)115).Append((char)116).Append((char)110).Append((char)78).Append((char)117).Append((char)109).Append((char)98).Append((char)101).Append((char)114).Append((char)115).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
            };
            /// <summary>
            /// String map; omitted when empty.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata ContextIds_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(10).Append((char)67).Append((char)111).Append((char)110).Append((char)116).Append((char)101).Append((char)120).Append((char)116).Append((char)73).Append((char)100).Append((char)115).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
            };
            /// <summary>
            /// String field; omitted when null.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata InitiatingUserEndpointType_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(26).Append((char)73).Append((char)110).Append((char)105).Append((char)116).Append((char)105).Append((char)97).Append((char)116).Append((char)105).Append((char)110).Append((char)103).Append((char)85).Append((char)115).Append((char)101).Append((char)114).Append((char)69).Append((char)110).Append((char)100).Append((char)112).Append((char)111).Append((char)105).Append((char)110).Append((char)116).Append((char)84).Append((char)121).Append((char)112).Append((char)101).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
            };
            /// <summary>
            /// Nullable struct field, written as a list of zero or one element and omitted when
            /// null.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata InitiatingUserComposite_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(22).Append((char)73).Append((char)110).Append((char)105).Append((char)116).Append((char)105).Append((char)97).Append((char)116).Append((char)105).Append((char)110).Append((char)103).Append((char)85).Append((char)115).Append((char)101).Append((char)114).Append((char)67).Append((char)111).Append((char)109).Append((char)112).Append((char)111).Append((char)115).Append((char)105).Append((char)116).Append((char)101).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
            };
            /// <summary>
            /// List of structs; omitted when empty.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata TargetUsersComposite_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(20).Append((char)84).Append((char)97).Append((char)114).Append((char)103).Append((char)101).Append((char)116).Append((char)85).Append((char)115).Append((char)101).Append((char)114).Append((char)115).Append((char)67).Append((char)111).Append((char)109).Append((char)112).Append((char)111).Append((char)115).Append((char)105).Append((char)116).Append((char)101).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
            };
            /// <summary>
            /// Map of structs; omitted when empty.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata PstnNumbersComposite_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(20).Append((char)80).Append((char)115).Append((char)116).Append((char)110).Append((char)78).Append((char)117).Append((char)109).Append((char)98).Append((char)101).Append((char)114).Append((char)115).Append((char)67).Append((char)111).Append((char)109).Append((char)112).Append((char)111).Append((char)115).Append((char)105).Append((char)116).Append((char)101).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
            };
            /// <summary>
            /// The default is NotSet, converted to a long for int_value. WriteInternal compares the
            /// enum's integer value with it.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata RecordType_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(10).Append((char)82).Append((char)101).Append((char)99).Append((char)111).Append((char)114).Append((char)100).Append((char)84).Append((char)121).Append((char)112).Append((char)101).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
,                default_value =
                {
                    int_value = (long)((Microsoft.Applications.Telemetry.DataModels.RecordType)(Microsoft.Applications.Telemetry.DataModels.RecordType.NotSet)), 
                }
            };
            /// <summary>
            /// Map of 64-bit values; omitted when empty.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata ExtensionInt64_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(14).Append((char)69).Append((char)120).Append((char)116).Append((char)101).Append((char)110).Append((char)115).Append((char)105).Append((char)111).Append((char)110).Append((char)73).Append((char)110).Append((char)116).Append((char)54).Append((char)52).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
            };
            /// <summary>
            /// Map of doubles; omitted when empty.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata ExtensionDouble_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(15).Append((char)69).Append((char)120).Append((char)116).Append((char)101).Append((char)110).Append((char)115).Append((char)105).Append((char)111).Append((char)110).Append((char)68).Append((char)111).Append((char)117).Append((char)98).Append((char)108).Append((char)101).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
            };
            /// <summary>
            /// Nullable struct, written as a list of zero or one element.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata ConferenceComposite_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(20).Append((char)67).Append((char)111).Append((char)110).Append((char)102).Append((char)101).Append((char)114).Append((char)101).Append((char)110).Append((char)99).Append((char)101).Append((char)67).Append((char)111).Append((char)109).Append((char)112).Append((char)111).Append((char)115).Append((char)105).Append((char)116).Append((char)101).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
            };
            /// <summary>
            /// Nullable struct, written as a list of zero or one element.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata ExceptionInfo_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(13).Append((char)69).Append((char)120).Append((char)99).Append((char)101).Append((char)112).Append((char)116).Append((char)105).Append((char)111).Append((char)110).Append((char)73).Append((char)110).Append((char)102).Append((char)111).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
            };
            /// <summary>
            /// Map of structs. WriteInternal omits it only when the map is null, not when it is
            /// empty.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata PIIExtensions_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(13).Append((char)80).Append((char)73).Append((char)73).Append((char)69).Append((char)120).Append((char)116).Append((char)101).Append((char)110).Append((char)115).Append((char)105).Append((char)111).Append((char)110).Append((char)115).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
            };
            /// <summary>
            /// Map of bools; omitted when empty.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata TypedExtensionBoolean_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(22).Append((char)84).Append((char)121).Append((char)112).Append((char)101).Append((char)100).Append((char)69).Append((char)120).Append((char)116).Append((char)101).Append((char)110).Append((char)115).Append((char)105).Append((char)111).Append((char)110).Append((char)66).Append((char)111).Append((char)111).Append((char)108).Append((char)101).Append((char)97).Append((char)110).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
            };
            /// <summary>
            /// Map of 64-bit values; omitted when empty.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata TypedExtensionDateTime_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(24).Append((char)84).Append((char)121).Append((char)112).Append((char)101).Append((char)100).Append((char)69).Append((char)120).Append((char)116).Append((char)101).Append((char)110).Append((char)115).Append((char)105).Append((char)111).Append((char)110).Append((char)68).Append((char)97).Append((char)116).Append((char)101).Append((char)84).Append((char)105).Append((char)109).Append((char)101).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
            };
            /// <summary>
            /// Map of 64-bit values; omitted when empty.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata TypedExtensionInt64_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(22).Append((char)84).Append((char)121).Append((char)112).Append((char)101).Append((char)100).Append((char)69).Append((char)120).Append((char)116).Append((char)101).Append((char)110).Append((char)115).Append((char)105).Append((char)111).Append((char)110).Append((char)73).Append((char)110).Append((char)116).Append((char)54).Append((char)52).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
            };
            /// <summary>
            /// Map of doubles; omitted when empty.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata TypedExtensionDouble_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(23).Append((char)84).Append((char)121).Append((char)112).Append((char)101).Append((char)100).Append((char)69).Append((char)120).Append((char)116).Append((char)101).Append((char)110).Append((char)115).Append((char)105).Append((char)111).Append((char)110).Append((char)68).Append((char)111).Append((char)117).Append((char)98).Append((char)108).Append((char)101).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
            };
            /// <summary>
            /// Map of byte lists; omitted when empty.
            /// </summary>
            public static readonly global::Microsoft.Bond.Metadata TypedExtensionGuid_meta = new global::Microsoft.Bond.Metadata
            {
                name = new global::System.Text.StringBuilder(21).Append((char)84).Append((char)121).Append((char)112).Append((char)101).Append((char)100).Append((char)69).Append((char)120).Append((char)116).Append((char)101).Append((char)110).Append((char)115).Append((char)105).Append((char)111).Append((char)110).Append((char)71).Append((char)117).Append((char)105).Append((char)100).ToString(), 
                modifier = global::Microsoft.Bond.Modifier.Optional
            };
    }

    /// <summary>
    /// Field name strings used as FieldDef names in the runtime schema, together with the struct's
    /// two names taken from Schema.meta.
    /// </summary>
    private static class __internal // constants and initialized data
    {
        public const string s_Id = "Id";
        public const string s_Context = "Context";
        public const string s_Timestamp = "Timestamp";
        public const string s_ConfigurationIds = "ConfigurationIds";
        public const string s_Type = "Type";
        public const string s_EventType = "EventType";
        public const string s_ResultCode = "ResultCode";
        public const string s_ResultDetail = "ResultDetail";
        public const string s_ResultValue = "ResultValue";
        public const string s_InitiatingUser = "InitiatingUser";
        public const string s_InitiatingUserEndpoint = "InitiatingUserEndpoint";
        public const string s_TargetUsers = "TargetUsers";
        public const string s_Extension = "Extension";
        public const string s_SampleTimestamp = "SampleTimestamp";
        public const string s_SampleRate = "SampleRate";
        public const string s_SamplingData = "SamplingData";
        public const string s_InitiatingUiVersion = "InitiatingUiVersion";
        public const string s_PstnNumbers = "PstnNumbers";
        public const string s_ContextIds = "ContextIds";
        public const string s_InitiatingUserEndpointType = "InitiatingUserEndpointType";
        public const string s_InitiatingUserComposite = "InitiatingUserComposite";
        public const string s_TargetUsersComposite = "TargetUsersComposite";
        public const string s_PstnNumbersComposite = "PstnNumbersComposite";
        public const string s_RecordType = "RecordType";
        public const string s_ExtensionInt64 = "ExtensionInt64";
        public const string s_ExtensionDouble = "ExtensionDouble";
        public const string s_ConferenceComposite = "ConferenceComposite";
        public const string s_ExceptionInfo = "ExceptionInfo";
        public const string s_PIIExtensions = "PIIExtensions";
        public const string s_TypedExtensionBoolean = "TypedExtensionBoolean";
        public const string s_TypedExtensionDateTime = "TypedExtensionDateTime";
        public const string s_TypedExtensionInt64 = "TypedExtensionInt64";
        public const string s_TypedExtensionDouble = "TypedExtensionDouble";
        public const string s_TypedExtensionGuid = "TypedExtensionGuid";
        /// <summary>
        /// Read from Schema.meta, so using this field first initializes Schema's static fields.
        /// </summary>
        public static readonly string sc_structName = Schema.meta.name;
        public static readonly string sc_structQualifiedName = Schema.meta.qualified_name;
    }

    /// <summary>
    /// Field ids written to and read from the payload. Each must equal its case label in Read, and
    /// changing one breaks reading of data written with the old id.
    /// </summary>
    private static class __ordinals // every field's ordinal
    {
        public const int Id = 1;
        public const int Context = 2;
        public const int Timestamp = 3;
        public const int ConfigurationIds = 4;
        public const int Type = 5;
        public const int EventType = 6;
        public const int ResultCode = 7;
        public const int ResultDetail = 8;
        public const int ResultValue = 9;
        public const int InitiatingUser = 10;
        public const int InitiatingUserEndpoint = 11;
        public const int TargetUsers = 12;
        public const int Extension = 13;
        public const int SampleTimestamp = 14;
        public const int SampleRate = 15;
        public const int SamplingData = 16;
        public const int InitiatingUiVersion = 17;
        public const int PstnNumbers = 18;
        public const int ContextIds = 19;
        public const int InitiatingUserEndpointType = 20;
        public const int InitiatingUserComposite = 21;
        public const int TargetUsersComposite = 22;
        public const int PstnNumbersComposite = 23;
        public const int RecordType = 24;
        public const int ExtensionInt64 = 25;
        public const int ExtensionDouble = 26;
        /// <summary>
        /// The ids jump from 26 to 28; 27 is neither defined here nor handled in Read.
        /// </summary>
        public const int ConferenceComposite = 28;
        public const int ExceptionInfo = 29;
        public const int PIIExtensions = 30;
        public const int TypedExtensionBoolean = 31;
        public const int TypedExtensionDateTime = 32;
        public const int TypedExtensionInt64 = 33;
        public const int TypedExtensionDouble = 34;
        public const int TypedExtensionGuid = 35;
    }

    /// <summary>
    /// Runtime schema of this type
    /// </summary>
    public virtual global::Microsoft.Bond.IBondSerializable GetSchema()
    {
        // Instance form of GetRuntimeSchema, returned as IBondSerializable.
        return GetRuntimeSchema();
    }

    /// <summary>
    /// Builds the schema on the first call and caches it. Two threads arriving together can each
    /// build one; each is complete before it is assigned, and the later assignment is the one kept.
    /// </summary>
    public static global::Microsoft.Bond.SchemaDef GetRuntimeSchema()
    {
        if (__schema == null)
        {
            var schema = new global::Microsoft.Bond.SchemaDef();
            // root refers to Record's StructDef, which GetTypeDef adds to the new schema's struct
            // list along with the definitions added by the nested struct types.
            schema.root = GetTypeDef(schema);
            __schema = schema;
        }
        return __schema;
    }

    public static global::Microsoft.Bond.TypeDef GetTypeDef(global::Microsoft.Bond.SchemaDef schema)
    {
        // A struct TypeDef holds the index of its StructDef in schema.structs rather than the
        // definition itself.
        return new global::Microsoft.Bond.TypeDef
        {
            id = global::Microsoft.Bond.BondDataType.BT_STRUCT,
            struct_def = GetStructDef(schema)
        };
    }

    /// <summary>
    /// Returns the index of Record's StructDef in schema.structs, adding it when it is missing.
    /// Example: with an empty schema the search ends at 0, the new StructDef is added at index 0,
    /// and 0 is returned. A second call on the same schema finds the entry by qualified name and
    /// adds nothing.
    /// </summary>
    protected static ushort GetStructDef(global::Microsoft.Bond.SchemaDef schema)
    {
        ushort structIndex = 0;
        // Linear search by qualified name, so Record is defined once per schema however many times
        // this is called.
        for (; structIndex < schema.structs.Count; structIndex++)
        {
            if (schema.structs[structIndex].metadata.qualified_name == __internal.sc_structQualifiedName)
            {
                // Already present: the existing index is returned and no fields are added again.
                return structIndex;
            }
        }

        // Not found: structIndex now equals the list count, which is the index the StructDef gets
        // when it is added below.
        var structDef = new global::Microsoft.Bond.StructDef();
        structDef.metadata.name = __internal.sc_structName;
        structDef.metadata.qualified_name = __internal.sc_structQualifiedName;
        // Added before its fields are filled, so structs that nested types add during field setup
        // take later indexes and structIndex stays correct.
        schema.structs.Add(structDef);

        global::Microsoft.Bond.FieldDef field;

        // String fields pass noDefault true: their default is "nothing", matching the null that
        // Reset gives them.
        field = NewFieldDef(__ordinals.Id, __internal.s_Id, global::Microsoft.Bond.BondDataType.BT_STRING, true);
        structDef.fields.Add(field);

        // List of strings; the element type is set on the field's TypeDef.
        field = NewFieldDef(__ordinals.Context, __internal.s_Context, global::Microsoft.Bond.BondDataType.BT_LIST, false);
        field.type.element = NewTypeDef(global::Microsoft.Bond.BondDataType.BT_STRING);
        structDef.fields.Add(field);

        // The default of 0 matches both Reset and Schema.Timestamp_meta.
        field = NewFieldDef(__ordinals.Timestamp, __internal.s_Timestamp, global::Microsoft.Bond.BondDataType.BT_INT64, false);
        field.metadata.default_value.int_value = 0;
        structDef.fields.Add(field);

        // Map field; separate key and element TypeDefs describe string keys and string values.
        field = NewFieldDef(__ordinals.ConfigurationIds, __internal.s_ConfigurationIds, global::Microsoft.Bond.BondDataType.BT_MAP, false);
        field.type.key = NewTypeDef(global::Microsoft.Bond.BondDataType.BT_STRING);
        field.type.element = NewTypeDef(global::Microsoft.Bond.BondDataType.BT_STRING);
        structDef.fields.Add(field);

        field = NewFieldDef(__ordinals.Type, __internal.s_Type, global::Microsoft.Bond.BondDataType.BT_STRING, true);
        structDef.fields.Add(field);

        field = NewFieldDef(__ordinals.EventType, __internal.s_EventType, global::Microsoft.Bond.BondDataType.BT_STRING, true);
        structDef.fields.Add(field);

        // Int32 field whose default of 0 matches Reset and the write-side metadata.
        field = NewFieldDef(__ordinals.ResultCode, __internal.s_ResultCode, global::Microsoft.Bond.BondDataType.BT_INT32, false);
        field.metadata.default_value.int_value = 0;
        structDef.fields.Add(field);

        field = NewFieldDef(__ordinals.ResultDetail, __internal.s_ResultDetail, global::Microsoft.Bond.BondDataType.BT_STRING, true);
        structDef.fields.Add(field);

        field = NewFieldDef(__ordinals.ResultValue, __internal.s_ResultValue, global::Microsoft.Bond.BondDataType.BT_STRING, true);
        structDef.fields.Add(field);

        field = NewFieldDef(__ordinals.InitiatingUser, __internal.s_InitiatingUser, global::Microsoft.Bond.BondDataType.BT_STRING, true);
        structDef.fields.Add(field);

        field = NewFieldDef(__ordinals.InitiatingUserEndpoint, __internal.s_InitiatingUserEndpoint, global::Microsoft.Bond.BondDataType.BT_STRING, true);
        structDef.fields.Add(field);

        // List of strings, the same shape as Context.
        field = NewFieldDef(__ordinals.TargetUsers, __internal.s_TargetUsers, global::Microsoft.Bond.BondDataType.BT_LIST, false);
        field.type.element = NewTypeDef(global::Microsoft.Bond.BondDataType.BT_STRING);
        structDef.fields.Add(field);

        field = NewFieldDef(__ordinals.Extension, __internal.s_Extension, global::Microsoft.Bond.BondDataType.BT_MAP, false);
        field.type.key = NewTypeDef(global::Microsoft.Bond.BondDataType.BT_STRING);
        field.type.element = NewTypeDef(global::Microsoft.Bond.BondDataType.BT_STRING);
        structDef.fields.Add(field);

        // Int64 field with default 0.
        field = NewFieldDef(__ordinals.SampleTimestamp, __internal.s_SampleTimestamp, global::Microsoft.Bond.BondDataType.BT_INT64, false);
        field.metadata.default_value.int_value = 0;
        structDef.fields.Add(field);

        field = NewFieldDef(__ordinals.SampleRate, __internal.s_SampleRate, global::Microsoft.Bond.BondDataType.BT_STRING, true);
        structDef.fields.Add(field);

        // Map of string to a list of int64: the element is itself a list TypeDef with its own
        // element.
        field = NewFieldDef(__ordinals.SamplingData, __internal.s_SamplingData, global::Microsoft.Bond.BondDataType.BT_MAP, false);
        field.type.key = NewTypeDef(global::Microsoft.Bond.BondDataType.BT_STRING);
        field.type.element = NewTypeDef(global::Microsoft.Bond.BondDataType.BT_LIST);
        field.type.element.element = NewTypeDef(global::Microsoft.Bond.BondDataType.BT_INT64);
        structDef.fields.Add(field);

        field = NewFieldDef(__ordinals.InitiatingUiVersion, __internal.s_InitiatingUiVersion, global::Microsoft.Bond.BondDataType.BT_STRING, true);
        structDef.fields.Add(field);

        field = NewFieldDef(__ordinals.PstnNumbers, __internal.s_PstnNumbers, global::Microsoft.Bond.BondDataType.BT_MAP, false);
        field.type.key = NewTypeDef(global::Microsoft.Bond.BondDataType.BT_STRING);
        field.type.element = NewTypeDef(global::Microsoft.Bond.BondDataType.BT_STRING);
        structDef.fields.Add(field);

        field = NewFieldDef(__ordinals.ContextIds, __internal.s_ContextIds, global::Microsoft.Bond.BondDataType.BT_MAP, false);
        field.type.key = NewTypeDef(global::Microsoft.Bond.BondDataType.BT_STRING);
        field.type.element = NewTypeDef(global::Microsoft.Bond.BondDataType.BT_STRING);
        structDef.fields.Add(field);

        field = NewFieldDef(__ordinals.InitiatingUserEndpointType, __internal.s_InitiatingUserEndpointType, global::Microsoft.Bond.BondDataType.BT_STRING, true);
        structDef.fields.Add(field);

        // The nullable User is described as a list whose element is User's struct TypeDef.
        // User.GetTypeDef is given this same schema.
        field = NewFieldDef(__ordinals.InitiatingUserComposite, __internal.s_InitiatingUserComposite, global::Microsoft.Bond.BondDataType.BT_LIST, false);
        field.type.element = User.GetTypeDef(schema);
        structDef.fields.Add(field);

        // List of User structs, described against the same schema as the field above.
        field = NewFieldDef(__ordinals.TargetUsersComposite, __internal.s_TargetUsersComposite, global::Microsoft.Bond.BondDataType.BT_LIST, false);
        field.type.element = User.GetTypeDef(schema);
        structDef.fields.Add(field);

        // Map with string keys and Pstn struct values.
        field = NewFieldDef(__ordinals.PstnNumbersComposite, __internal.s_PstnNumbersComposite, global::Microsoft.Bond.BondDataType.BT_MAP, false);
        field.type.key = NewTypeDef(global::Microsoft.Bond.BondDataType.BT_STRING);
        field.type.element = Pstn.GetTypeDef(schema);
        structDef.fields.Add(field);

        // The enum is stored as int32, with NotSet converted to a long as its default.
        field = NewFieldDef(__ordinals.RecordType, __internal.s_RecordType, global::Microsoft.Bond.BondDataType.BT_INT32, false);
        field.metadata.default_value.int_value = global::System.Convert.ToInt64(Microsoft.Applications.Telemetry.DataModels.RecordType.NotSet);
        structDef.fields.Add(field);

        // Map of string to int64.
        field = NewFieldDef(__ordinals.ExtensionInt64, __internal.s_ExtensionInt64, global::Microsoft.Bond.BondDataType.BT_MAP, false);
        field.type.key = NewTypeDef(global::Microsoft.Bond.BondDataType.BT_STRING);
        field.type.element = NewTypeDef(global::Microsoft.Bond.BondDataType.BT_INT64);
        structDef.fields.Add(field);

        field = NewFieldDef(__ordinals.ExtensionDouble, __internal.s_ExtensionDouble, global::Microsoft.Bond.BondDataType.BT_MAP, false);
        field.type.key = NewTypeDef(global::Microsoft.Bond.BondDataType.BT_STRING);
        field.type.element = NewTypeDef(global::Microsoft.Bond.BondDataType.BT_DOUBLE);
        structDef.fields.Add(field);

        // Nullable Conference, described as a list of one struct type.
        field = NewFieldDef(__ordinals.ConferenceComposite, __internal.s_ConferenceComposite, global::Microsoft.Bond.BondDataType.BT_LIST, false);
        field.type.element = Conference.GetTypeDef(schema);
        structDef.fields.Add(field);

        // Nullable ExceptionInfo, described as a list of one struct type.
        field = NewFieldDef(__ordinals.ExceptionInfo, __internal.s_ExceptionInfo, global::Microsoft.Bond.BondDataType.BT_LIST, false);
        field.type.element = Microsoft.Applications.Telemetry.DataModels.ExceptionInfo.GetTypeDef(schema);
        structDef.fields.Add(field);

        // The only map with noDefault true, matching Reset's null for m_PIIExtensions.
        field = NewFieldDef(__ordinals.PIIExtensions, __internal.s_PIIExtensions, global::Microsoft.Bond.BondDataType.BT_MAP, true);
        field.type.key = NewTypeDef(global::Microsoft.Bond.BondDataType.BT_STRING);
        field.type.element = PII.GetTypeDef(schema);
        structDef.fields.Add(field);

        // Map of string to bool.
        field = NewFieldDef(__ordinals.TypedExtensionBoolean, __internal.s_TypedExtensionBoolean, global::Microsoft.Bond.BondDataType.BT_MAP, false);
        field.type.key = NewTypeDef(global::Microsoft.Bond.BondDataType.BT_STRING);
        field.type.element = NewTypeDef(global::Microsoft.Bond.BondDataType.BT_BOOL);
        structDef.fields.Add(field);

        // Map of string to int64, the same shape as TypedExtensionInt64.
        field = NewFieldDef(__ordinals.TypedExtensionDateTime, __internal.s_TypedExtensionDateTime, global::Microsoft.Bond.BondDataType.BT_MAP, false);
        field.type.key = NewTypeDef(global::Microsoft.Bond.BondDataType.BT_STRING);
        field.type.element = NewTypeDef(global::Microsoft.Bond.BondDataType.BT_INT64);
        structDef.fields.Add(field);

        field = NewFieldDef(__ordinals.TypedExtensionInt64, __internal.s_TypedExtensionInt64, global::Microsoft.Bond.BondDataType.BT_MAP, false);
        field.type.key = NewTypeDef(global::Microsoft.Bond.BondDataType.BT_STRING);
        field.type.element = NewTypeDef(global::Microsoft.Bond.BondDataType.BT_INT64);
        structDef.fields.Add(field);

        field = NewFieldDef(__ordinals.TypedExtensionDouble, __internal.s_TypedExtensionDouble, global::Microsoft.Bond.BondDataType.BT_MAP, false);
        field.type.key = NewTypeDef(global::Microsoft.Bond.BondDataType.BT_STRING);
        field.type.element = NewTypeDef(global::Microsoft.Bond.BondDataType.BT_DOUBLE);
        structDef.fields.Add(field);

        // Map of string to a list of uint8, mirroring how the byte lists are written.
        field = NewFieldDef(__ordinals.TypedExtensionGuid, __internal.s_TypedExtensionGuid, global::Microsoft.Bond.BondDataType.BT_MAP, false);
        field.type.key = NewTypeDef(global::Microsoft.Bond.BondDataType.BT_STRING);
        field.type.element = NewTypeDef(global::Microsoft.Bond.BondDataType.BT_LIST);
        field.type.element.element = NewTypeDef(global::Microsoft.Bond.BondDataType.BT_UINT8);
        structDef.fields.Add(field);

        // The index of the newly appended StructDef.
        return structIndex;
    }

    /// <summary>
    /// Every field is Optional. noDefault marks fields whose default is "nothing", meaning absent,
    /// rather than a value.
    /// </summary>
    private static global::Microsoft.Bond.FieldDef NewFieldDef(ushort id, string name, global::Microsoft.Bond.BondDataType type, bool noDefault)
    {
        var field = new global::Microsoft.Bond.FieldDef();
        field.id = id;
        field.metadata.name = name;
        field.metadata.modifier = global::Microsoft.Bond.Modifier.Optional;
        field.metadata.default_value.nothing = noDefault;
        field.type.id = type;
        return field;
    }

    /// <summary>
    /// Bare TypeDef for a type id; callers fill in element and key themselves.
    /// </summary>
    private static global::Microsoft.Bond.TypeDef NewTypeDef(global::Microsoft.Bond.BondDataType type)
    {
        return new global::Microsoft.Bond.TypeDef { id = type };
    }
}

} // Microsoft.Applications.Telemetry.DataModels
