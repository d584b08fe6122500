namespace Microsoft.Bond.Json
{
    /// <summary>
    /// Kinds of JSON token. None (0) means no token has been read yet.
    /// </summary>
    public enum TokenType
    {
        None = 0,
        EndOfData,
        ObjectStart,
        ObjectEnd,
        ArrayStart,
        ArrayEnd,
        Colon,
        Comma,
        String,
    }
}
