using System;
using System.Collections.Generic;
using Microsoft.Applications.Telemetry.DataModels;

namespace Microsoft.Applications.Telemetry.Events
{
    /// <summary>
    /// Base Event Args which carry the records a telemetry manager callback is about.
    /// </summary>
    public class RecordsArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RecordsArgs"/> class.
        /// </summary>
        /// <param name="records">The records concerned.</param>
        public RecordsArgs(IEnumerable<Record> records)
        {
            // The sequence is kept as given, not copied; a lazy query is evaluated again each time
            // a handler enumerates it.
            Records = records;
        }

        /// <summary>
        /// Gets the records.
        /// </summary>
        public IEnumerable<Record> Records { get; private set; }
    }
}
