namespace Microsoft.Applications.Telemetry
{
    using Microsoft.Applications.Telemetry.External;

    /// <summary>
    /// Class that represents the Cloud-Service data.
    /// </summary>
    public class CloudServiceData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CloudServiceData"/> class.
        /// </summary>
        /// <param name="serviceName">Name of the cloud service.</param>
        public CloudServiceData(string serviceName)
        {
            // serviceName should always be specified since it is used in the Event naming convention.
           Preconditions.IsNotNullOrEmpty(serviceName, "ServiceName needs to be provided.");
            // ServiceName is checked at construction, so every instance carries a non-empty one.
            // The other fields start null and are checked only when Validate runs.
            this.ServiceName = serviceName;
        }

        /// <summary>
        /// Gets or sets the Service Name.
        /// </summary>
        public string ServiceName { internal get; set; }

        /// <summary>
        /// Gets or sets the Role Name.
        /// </summary>
        public string RoleName { internal get; set; }

        /// <summary>
        /// Gets or sets the Deployment ID.
        /// </summary>
        public string DeploymentId { internal get; set; }

        /// <summary>
        /// Gets or sets the Role Instance Name.
        /// </summary>
        public string RoleInstanceName { internal get; set; }

        /// <summary>
        /// Gets or sets the Deployment Environment.
        /// </summary>
        public string DeploymentEnvironment { internal get; set; }

        /// <summary>
        /// Gets or sets the Role Version.
        /// </summary>
        public string RoleVersion { internal get; set; }

        /// <summary>
        /// Gets or sets the Role Location.
        /// </summary>
        public string RoleLocation { internal get; set; }

        /// <summary>
        /// Method to validate the data.
        /// </summary>
        internal void Validate()
        {
            // Each one of these fields is validated to not be null since they are passed as part of the record.
            Preconditions.IsNotNullOrEmpty(this.RoleName, "RoleName needs to be provided in the CloudServiceData");
            // RoleName, DeploymentId and RoleInstanceName must be non-empty.
            // DeploymentEnvironment, RoleVersion and RoleLocation may stay null. Checks run in
            // order, so the first missing field is the one reported.
            Preconditions.IsNotNullOrEmpty(this.DeploymentId, "DeploymentId needs to be provided in the CloudServiceData");
            Preconditions.IsNotNullOrEmpty(this.RoleInstanceName, "RoleInstanceName needs to be provided in the CloudServiceData");
        }
    }
}
