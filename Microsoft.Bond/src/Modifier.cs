namespace Microsoft.Bond
{
    /// <summary>
    /// Field modifier in the runtime schema. Optional is the default that Metadata omits.
    /// </summary>
    public enum Modifier
    {
        Optional = 0,
    }
}
