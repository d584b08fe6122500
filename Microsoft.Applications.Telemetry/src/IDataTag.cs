namespace Microsoft.Applications.Telemetry
{
    using Microsoft.Applications.Telemetry.DataModels;

    /// <summary>
    /// Additional info attached to a record.
    /// </summary>
    public interface IDataTag
    {
        void ApplyTo(Record record);
    }
}
