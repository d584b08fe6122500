namespace Microsoft.Applications.Telemetry
{
    using System.Collections.Generic;

    /// <summary>
    /// Helper methods operating on dictionaries.
    /// </summary>
    internal static class DictionaryExtension
    {
        /// <summary>
        /// Takes two dictionaries and returns a dictionary that contains keys 
        /// of both dictionaries (merges them). Assumes that value sets 
        /// associated to a given key are the same type.
        /// Overrides the key value pair of the first dictionary with the one
        /// from the second one.
        /// </summary>
        /// <typeparam name="TK">Key data type.</typeparam>
        /// <typeparam name="TVp">Value data type from lower priority dictionary.</typeparam>
        /// <typeparam name="TVsub">Derived value type for higher priority dictionary.</typeparam>
        /// <param name="dlowpri">Lower priority dictionary.</param>
        /// <param name="dhighpri">Higher priority dictionary.</param>
        /// <returns>The resulting dictionary.</returns>
        public static IDictionary<TK, TVp> Merge<TK, TVp, TVsub>(this IDictionary<TK, TVp> dlowpri, IDictionary<TK, TVsub> dhighpri)
            where TVsub : TVp
        {
            // dlowpri itself is modified and returned, not a copy, which lets calls chain. On a
            // shared key the last merged dictionary wins: {"a": "x"} merged with {"a": 1L} leaves
            // "a" mapped to 1L. A null dhighpri throws from the foreach.
            foreach (KeyValuePair<TK, TVsub> pair in dhighpri)
            {
                dlowpri[pair.Key] = pair.Value;
            }

            return dlowpri;
        }
    }
}
