namespace Microsoft.Applications.Telemetry
{
    using System.Collections.Generic;
    using System.Reflection;

    /// <summary>
    /// Library information
    /// </summary>
    static class LibraryInfo
    {
        private static string _libraryName = "AST";

        /// <summary>
        /// Stays "Unknown" until ToIdentifiers first runs; the properties return whatever the last
        /// call cached.
        /// </summary>
        private static string _libraryVersion = "Unknown";

        /// <summary>
        /// Gets an instance of IdentifierList containing only values for "LibraryName" and "LibraryVersion"
        /// </summary>
        public static Dictionary<string, string> ToIdentifiers()
        {
            string callingAssembly = Assembly.GetCallingAssembly().GetName().Name;
            // Rebuilt on every call from the last dotted segment of the calling assembly's name,
            // so an assembly named A.B.Client gives "AST-Client-C#". A name with no dot is used
            // whole, because LastIndexOf returns -1.
            _libraryName = "AST-" + callingAssembly.Substring(callingAssembly.LastIndexOf('.') + 1) + "-C#";
            _libraryVersion = Assembly.GetCallingAssembly().GetName().Version.ToString();
            return new Dictionary<string, string>
            {
                { "LibraryName", LibraryName },
                { "LibraryVersion", LibraryVersion }
            };
        }

        /// <summary>
        /// Gets the library version
        /// </summary>
        public static string LibraryVersion
        {
            get
            {
                return _libraryVersion;
            }
        }

        /// <summary>
        /// Gets the library name
        /// </summary>
        public static string LibraryName
        {
            get
            {
                return _libraryName;
            }
        }
    }
}
