using Microsoft.Applications.Telemetry.DataModels;
using System;

namespace Microsoft.Applications.Telemetry
{
    /// <summary>
    /// Internal record with all the metadata used internally by the library
    /// </summary>
    internal class RecordWithMetadata
    {
        /// <summary>
        /// SizeBytes and TimeAdded stay null until set.
        /// </summary>
        public RecordWithMetadata(Record record)
        {
            Record = record;
        }

        internal RecordWithMetadata(Record record, string tenantToken)
            : this(record)
        {
            TenantToken = tenantToken;
        }

        /// <summary>
        /// The wrapped record is fixed after construction. Only the metadata below changes, e.g.
        /// TimeAdded is reset on requeue.
        /// </summary>
        public Record Record { get; private set; }

        /// <summary>
        /// Size of the record after bond encoding it
        /// </summary>
        public long? SizeBytes { get; set; }

        /// <summary>
        /// Time of the event when it was added to the preprocessing or post reject queue
        /// </summary>
        public DateTime? TimeAdded { get; set; }

        /// <summary>
        /// Tenant Token to be used. If not present, no tenant token override will be used
        /// </summary>
        internal string TenantToken { get; set; }
    }
}
