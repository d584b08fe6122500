namespace Microsoft.Bond
{
    using System;

    /// <summary>
    /// Exception reflecting a fatal condition in protocol.
    /// </summary>
    [Serializable]
    public class ProtocolException : BondException
    {
        public ProtocolException()
        {}

        /// <summary>
        /// Thrown by JsonUtils.RaiseError; all constructors only pass their arguments to
        /// BondException.
        /// </summary>
        public ProtocolException(string message)
            : base(message)
        {}

        public ProtocolException(string message, Exception exception)
            : base(message, exception)
        {}
    }
}
