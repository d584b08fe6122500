namespace Microsoft.Bond
{
    using System;
    using Microsoft.Bond.Json;

    /// <summary>
    /// Generic utilities (e.g. helper methods) used by JSON Protocol resources.
    /// </summary>
    public class JsonUtils
    {
        #region Constants

        // Schema fields
        public const string SizeFieldName = "size";
        public const string ListElementTypeFieldName = "elementType";
        public const string MapKeyTypeFieldName = "keyType";
        public const string MapValueTypeFieldName = "valueType";
        public const string IdFieldName = "id";
        public const string TypeFieldName = "type";

        // Tagged JSON fields (payloads)  
        public const string ValueFieldName = "value";

        // Base struct JSON fields (payloads)
        public const string BaseStructFieldName = "__base__";      // indicates the beginning of the base struct
        /// <summary>
        /// Cached length of "__base__", which is 8.
        /// </summary>
        public static readonly int BaseStructFieldNameLen = BaseStructFieldName.Length;
        public const string BaseEndFieldName = "__end_base__";   // indicates the end of the base struct

        // Non finite floating point numbers
        public const string SignalingNaN = "1.#SNAN0";
        public const string QuietNaN = "1.#QNAN0";
        public const string NegativeInfinity = "-1.#INF00";
        public const string PositiveInfinity = "1.#INF00";
        #endregion Constants

        #region Helper methods
        /// <summary>
        /// Raises a protocol exception
        /// </summary>
        /// <param name="msg">message to include with the exception</param>
        internal static void RaiseError(string msg)
        {
            throw new ProtocolException(msg);
        }

        /// <summary>
        /// Returns string for given token value
        /// </summary>
        /// <param name="token">token whose name should be returned</param>
        /// <returns>name of token</returns>
        internal static string TokenName(TokenType token)
        {
            // Enum.ToString gives the member name, or the number for an undefined value.
            return token.ToString();
        }


        /// <summary>
        /// Attempt to convert string into BondDataType enum value
        /// </summary>
        /// <param name="type">reference to return value</param>
        /// <param name="value">string value</param>
        /// <returns>true if succssful</returns>
        internal static bool ToEnum(out BondDataType type, string value)
        {
            // On failure type stays BT_UNAVAILABLE and false is returned.
            type = BondDataType.BT_UNAVAILABLE;
            try
            {
                // Enum.Parse is case-sensitive here and accepts numeric strings even for undefined
                // values; empty, unknown or null input raises ArgumentException or its subclass
                // ArgumentNullException, both caught below.
                type = (BondDataType)Enum.Parse(typeof(BondDataType), value);
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        #endregion Helper methods
    }
}
