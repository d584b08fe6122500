/*
 * Captures a conference's URI, domain and scheme once at construction and writes that Conference
 * object onto a record that has no conference yet.
 */
namespace Microsoft.Applications.Telemetry.DataTags
{
    using Microsoft.Applications.Telemetry.External;
    using Microsoft.Applications.Telemetry.DataModels;

    /// <summary>
    /// Tag to describe a conference corresponding to the data that is tagged.
    /// </summary>
    public class ConferenceTag : IDataTag
    {
        private readonly Conference _conference;

        public ConferenceTag(string conferenceUri, string domainName, string uriScheme)
        {
            // All three parts are checked before the Conference is built.
            Preconditions.IsNotNullOrEmpty(conferenceUri, "conferenceUri mustn't be neither null nor empty!");
            Preconditions.IsNotNullOrEmpty(domainName, "domainName mustn't be neither null nor empty!");
            Preconditions.IsNotNullOrEmpty(uriScheme, "uriScheme mustn't be neither null nor empty!");

            _conference = new Conference
            {
                ConferenceUri = conferenceUri,
                DomainName = domainName,
                UriScheme = uriScheme
            };
        }

        public void ApplyTo(Record record)
        {
            // The record must not already carry a conference, and the same Conference instance is
            // shared by every record this tag is applied to.
            Preconditions.IsNull(record.ConferenceComposite, "ConferenceComposite has been already specified");
            record.ConferenceComposite = _conference;
        }

        public override string ToString()
        {
            // The URI is replaced by the Tag.PiiText placeholder so it never appears in the
            // string; domain and scheme are printed as given.
            return string.Format("Conference(uri->{0}, domain->{1}, scheme->{2})", Tag.PiiText, _conference.DomainName, _conference.UriScheme);
        }
    }
}
