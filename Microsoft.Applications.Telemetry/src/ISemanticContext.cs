namespace Microsoft.Applications.Telemetry
{
    /// <summary>
    /// Contextual data shared by a set of telemetry events.
    /// </summary>
    public interface ISemanticContext
    {
        ICorrelationInfoContext CorrelationInfoContext { get; set; }

        void SetCloudServiceInformation(CloudServiceData cloudServiceData);
    }
}
