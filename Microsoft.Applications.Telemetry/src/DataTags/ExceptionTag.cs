/*
 * Snapshots an exception's type name, message and full ToString text at construction and attaches
 * that snapshot to a record, with a short or verbose text form.
 */
namespace Microsoft.Applications.Telemetry.DataTags
{
    using System;
    using Microsoft.Applications.Telemetry.DataModels;
    using Microsoft.Applications.Telemetry.External;

    /// <summary>
    /// Tag to describe an exception corresponding to the data that is tagged.
    /// </summary>
    public class ExceptionTag : IDataTag
    {
        private readonly ExceptionInfo _exceptionInfo;

        private readonly bool _forceVerboseToString;

        public ExceptionTag(Exception exception, bool forceVerboseToString = false)
        {
            Preconditions.IsNotNull(exception, "exception mustn't be null!");
            // Copying the strings now means the exception object itself is not retained, and later
            // changes to it are not reflected.
            _exceptionInfo = new ExceptionInfo()
            {
                Type = exception.GetType().ToString(),
                Message = exception.Message,
                FullInfo = exception.ToString()
            };
            _forceVerboseToString = forceVerboseToString;
        }

        public void ApplyTo(Record record)
        {
            // A record holds one exception, and this check guards against replacing one already
            // set by an earlier tag.
            Preconditions.IsNull(record.ExceptionInfo, "ExceptionInfo has been already specified");
            record.ExceptionInfo = _exceptionInfo;
        }

        public override string ToString()
        {
            // The verbose form prints FullInfo, which includes the stack trace from
            // Exception.ToString; the default form shows only the type and message.
            return _forceVerboseToString
                       ? string.Format("ExpInfo(fullInfo->{0})", _exceptionInfo.FullInfo)
                       : string.Format("ExpInfo(type->{0}, message->{1})", _exceptionInfo.Type, _exceptionInfo.Message);
        }
    }
}
