/*
 * Adds construction, validation, pooling and event-type escaping around a Record. The two-argument
 * constructor resets through the default constructor, then Init sets a new GUID Id, the current
 * UTC time as Timestamp and RecordType Event, and both names are stored lower-cased. IsValid
 * checks Id, Type, EventType and Timestamp in that order and reports the first failure.
 * EscapeEventType trims and rewrites a raw event type so that it is closer to the shape IsValid
 * checks for.
 */
namespace Microsoft.Applications.Telemetry.DataModels {
using System.Linq;
using Microsoft.Bond;
using Microsoft.Bond.Internal;

using proto = global::Microsoft.Bond.Protocol;

#pragma warning disable 168
#pragma warning disable 162

[global::System.CodeDom.Compiler.GeneratedCodeAttribute("bondc.exe", null)]
public partial class Record : global::Microsoft.Bond.IBondSerializable, global::Microsoft.Bond.IGenericSerializer
{
    /// <summary>
    /// The longest span EscapeEventType keeps after trimming.
    /// </summary>
    internal const int EventNameMaxLength = 100;
    /// <summary>
    /// Replaces each character EscapeEventType finds that is not a letter or digit.
    /// </summary>
    internal const char EscapeCharacter = '_';
    
    /// <summary>
    /// Reset and CopyTo leave this untouched; Init sets it to 0.
    /// </summary>
    internal int DequeueCount { get; set; }
    
    public Record(string type, string eventType) : this()
    {
        if (string.IsNullOrWhiteSpace(type)) throw new System.ArgumentException("String value cannot be null or whitespace", "type");
        if (string.IsNullOrWhiteSpace(eventType)) throw new System.ArgumentException("String value cannot be null or whitespace", "eventType");

        Init();
        // Lower-cased with the invariant culture, so the stored value does not depend on the
        // current culture.
        Type = type.ToLowerInvariant();
        EventType = eventType.ToLowerInvariant();
    }
    /// <summary>
    /// Runs IsValid and discards the reason.
    /// </summary>
    public bool Valid
    {
        get
        {
            string reason;
            return IsValid(out reason);
        }
    }
    /// <summary>
    /// Checks run in order, and the first failure sets reason and returns false; on success reason
    /// stays empty. Id is also rejected when it is whitespace only, while Type and EventType are
    /// rejected only when null or empty.
    /// </summary>
    public bool IsValid(out string reason)
    {
        reason = string.Empty;
        if (string.IsNullOrWhiteSpace(Id))
        {
            reason = string.Format("Guid was empty or white space only: {0}", Id);
            return false;
        }
        if (string.IsNullOrEmpty(Type))
        {
            reason = string.Format("Type was null or empty!");
            return false;
        }
        if (string.IsNullOrEmpty(EventType))
        {
            reason = string.Format("EventType was null or empty!");
            return false;
        }
        if (!Microsoft.Applications.Telemetry.External.Preconditions.EventTypeAndNameRules.IsMatch(EventType))
        {
            reason = "EventType does not conform to regular expression ^[a-zA-Z0-9]([a-zA-Z0-9]|_){2,98}[a-zA-Z0-9]$";
            return false;
        }
        
        // Timestamp is read as epoch milliseconds through FromEpochMillis and compared with
        // LastValidDate.
        var time = Timestamp.FromEpochMillis();
        if (LastValidDate > time)
        {
            reason = string.Format("Timestamp was older than {0}, it was: {1}", LastValidDate, time);
            return false;
        }

        return true;
    }

    internal void Dispose()
    {
        // Only TraceLog records are reset and returned to the Records pool; records of any other
        // type are left unchanged.
        if (RecordType == Microsoft.Applications.Telemetry.DataModels.RecordType.TraceLog)
        {
            Reset();
            BufferPoolInstances.Records.ReturnItem(this);
        }
    }

    internal void Init()
    {
        // A new GUID string, which passes the whitespace check in IsValid.
        Id = System.Guid.NewGuid().ToString();
        Timestamp = System.DateTime.UtcNow.ToEpochMillis();
        RecordType = Microsoft.Applications.Telemetry.DataModels.RecordType.Event;
        DequeueCount = 0;
    }
    
    /// <summary>
    /// Keeps the span from the first to the last letter or digit, truncates it to
    /// EventNameMaxLength characters, and replaces every remaining character that is not a letter
    /// or digit with '_'. Example: "__ab.cd__" gives start 2, end 6 and len 5, so the substring is
    /// "ab.cd" and the result is "ab_cd".
    /// </summary>
    internal static string EscapeEventType(string eventType)
    {
        int? startIdx = null;
        for (var idx = 0; idx < eventType.Length; idx++)
        {
            if (char.IsLetterOrDigit(eventType[idx]))
            {
                startIdx = idx;
                break;
            }
        }

        int? endIdx = null;
        for (var idx = (eventType.Length - 1); idx >= 0; idx--)
        {
            if (char.IsLetterOrDigit(eventType[idx]))
            {
                endIdx = idx;
                break;
            }
        }

        var invalidEventTypeMessage = "EventType [{0}] consists of illegal characters only and it can't be escaped to match [{1}]";

        // Both indexes stay null only when the string has no letter or digit at all;
        // Preconditions.IsNotNull is then given the message naming the event type.
        Microsoft.Applications.Telemetry.External.Preconditions.IsNotNull(startIdx, invalidEventTypeMessage, eventType, Microsoft.Applications.Telemetry.External.Preconditions.EventTypeAndNameRules.ToString());
        Microsoft.Applications.Telemetry.External.Preconditions.IsNotNull(endIdx, invalidEventTypeMessage, eventType, Microsoft.Applications.Telemetry.External.Preconditions.EventTypeAndNameRules.ToString());

        var len = endIdx.Value - startIdx.Value + 1;

        // A span shorter than 4 characters is passed to Preconditions.IsTrue as false; for example
        // "_a_b_" has len 3.
        Microsoft.Applications.Telemetry.External.Preconditions.IsTrue((len >= 4), "After truncating illegal characters from the beginning and end EventType [{0}] is too short to match [{1}], it has {2} characters", eventType, Microsoft.Applications.Telemetry.External.Preconditions.EventTypeAndNameRules.ToString(), len);

        // Truncation keeps the first 100 characters of the span, so the last kept character may be
        // one that is then replaced with '_'.
        var eventTypeSubStr = eventType.Substring(startIdx.Value, System.Math.Min(EventNameMaxLength, len));
        var eventTypeSubChars = eventTypeSubStr.ToCharArray();

        for (var idx = 0; idx < eventTypeSubChars.Length; idx++)
        {
            if (!char.IsLetterOrDigit(eventTypeSubChars[idx]))
            {
                eventTypeSubChars[idx] = EscapeCharacter;
            }
        }

        return new string(eventTypeSubChars);
    }
}

} // Microsoft.Applications.Telemetry.DataModels
