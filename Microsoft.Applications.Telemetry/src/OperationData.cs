using System;
using System.Linq;
using Microsoft.Applications.Telemetry.External;

namespace Microsoft.Applications.Telemetry
{
    /// <summary>
    /// This class represents OperationData in CXV4.
    /// </summary>
    public class OperationData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OperationData"/> class with the 
        /// information about a call to a dependency.
        /// </summary>
        /// <param name="name">The name of the operation.</param>
        /// <param name="duration">The time it took for the dependency to complete the operation in ticks.</param>
        /// <param name="result">The result of the operation completed by the dependency.</param>
        public OperationData(string name, long duration, ResultType result)
        {
            // Only the constructor enforces these rules: the name must be non-empty and the
            // duration zero or more. The property setters accept any value afterwards.
            Preconditions.IsNotNullOrEmpty(name, nameof(name));
            // Duration is a tick count, and zero is accepted.
            Preconditions.IsNotNegative(duration, nameof(duration));

            this.Name = name;
            this.Duration = duration;
            // ApiType keeps its zero value, and the string and nullable fields stay null until the
            // caller sets them.
            this.Result = result;
        }

        /// <summary>
        /// Gets or sets the wrapper name of the datastore being accessed. Example: wrapper name would be "ObjectStore" while 
        /// the service name would be "AriaObjectStore".
        /// </summary>
        public String ObjectClass { get; set; }

        /// <summary>
        /// Gets or sets the identifier for the object being accessed.
        /// </summary>
        public String ObjectId { get; set; }

        /// <summary>
        /// Gets or sets the name of the operation being performed.
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Gets or sets the ApiType (SDK or Web).
        /// </summary>
        public ApiType ApiType { get; set; }

        /// <summary>
        /// The time it took for the dependency to complete the operation.
        /// </summary>
        public long Duration { get; set; }

        /// <summary>
        /// Gets or sets the result of the operation completed by the dependency.
        /// </summary>
        public ResultType Result { get; set; }

        /// <summary>
        /// Gets or sets the numerical result of the operation completed by the dependency if applicable.
        /// </summary>
        /// <remarks>Examples are httpStatus code or SQL error code.</remarks>
        public string ResultSignature { get; set; }

        /// <summary>
        /// Gets or sets the string response received from the dependency. Example, error response received from the dependency.
        /// </summary>
        public String ResultDetail { get; set; }

        /// <summary>
        /// Gets or sets a value indicating at this is the nth attempt to call the dependency.
        /// </summary>
        public uint? RetryAttempt { get; set; }

        /// <summary>
        /// Gets or sets the size of the request sent in bytes.
        /// </summary>
        public long? InputSize { get; set; }

        /// <summary>
        /// Gets or sets the size of the response in bytes.
        /// </summary>
        public long? OutputSize { get; set; }

        /// <summary>
        /// Gets or sets the URI used to make SDK call.
        /// </summary> 
        public String Uri { get; set; }
    }
}
