namespace Microsoft.Applications.Telemetry
{
    /// <summary>
    /// An object that carries a data tag.
    /// </summary>
    public interface IDataTagWrapper
    {
        IDataTag DataTag { get; }
    }
}
