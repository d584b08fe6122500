using Microsoft.Applications.Telemetry.Diagnostics;
using Microsoft.Applications.Telemetry.External;
using Microsoft.Applications.Telemetry.Settings;

namespace Microsoft.Applications.Telemetry
{
    using System;
    using System.Linq;

    /// <summary>
    /// This class is used to pass contextual data for a set of telemetry events.
    /// </summary>
    internal class SemanticContext : ISemanticContext
    {
        /// <summary>
        /// Holds the context named CorrelationContext
        /// </summary>
        private ICorrelationInfoContext _correlationInfoContext = new CorrelationInfoContext();

        /// <summary>
        /// Poco object that has all necessary functionality for settings store and validation.
        /// </summary>
        private readonly TelemetryManagerSettings _settings;

        /// <summary>
        /// Determines wheteher or not SemanticContext created at LogManager level(test constant) or a Logger level.
        /// </summary>
        private readonly bool _isAtLogManagerLevel;

        /// <summary>
        /// Holds the Cloud service information set by the developer.
        /// </summary>
        internal CloudServiceData CloudServiceInfo;

        /// <summary>
        /// Gets or sets the correlation context. Only available at the LogManager level.
        /// </summary>
        public ICorrelationInfoContext CorrelationInfoContext
        {
            get
            {
                // Both accessors throw for a context created at the Logger level. Only the
                // LogManager-level context exposes correlation.
                if (!_isAtLogManagerLevel)
                {
                    throw new NotImplementedException("CorrelationInfoContext not implemented at the Logger level.");
                }

                return _correlationInfoContext;
            }

            set
            {
                if (!_isAtLogManagerLevel)
                {
                    throw new NotImplementedException("CorrelationInfoContext not implemented at the Logger level.");
                }

                // A null replacement is rejected, so at LogManager level the getter never returns
                // null.
                Preconditions.IsNotNull(value, "CorrelationInfoContext cannot be null.");
                _correlationInfoContext = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SemanticContext"/> class with 
        /// k-v pairs from TelemetryManagerSettings.
        /// </summary>
        /// <param name="settings">The settings that have sanitized user input.</param>
        /// <param name="isAtLogManagerLevel">True when the context is created at the LogManager level.</param>
        internal SemanticContext(TelemetryManagerSettings settings, bool isAtLogManagerLevel = false)
        {
            _settings = Preconditions.IsNotNull(settings, "Settings parameter must not be null.");
            _isAtLogManagerLevel = isAtLogManagerLevel;
        }

        /// <summary>
        /// This method is used to fill in the Cloud Service information.
        /// </summary>
        /// <param name="cloudServiceData">Additional values like role, deployment Id etc. that have to be populated.</param>
        public void SetCloudServiceInformation(CloudServiceData cloudServiceData)
        {
            // A second call throws once CloudServiceInfo is set.
            Preconditions.IsNull(CloudServiceInfo, "SetCloudServiceInformation should only be called once");

            // Auto-filled values are written into the caller's object before Validate, so they
            // count toward validation.
            PopulateAutoObtainedValuesFromAzureIfNeeded(cloudServiceData);

            cloudServiceData.Validate();

            // This is assigned last. If Validate throws, CloudServiceInfo stays null and the
            // method can be called again.
            CloudServiceInfo = cloudServiceData;
        }

        /// <summary>
        /// Fills the role name, role instance name and deployment id from the identifiers in the settings,
        /// if they are not set explicitly.
        /// </summary>
        /// <param name="cloudServiceData">The cloud service data to complete.</param>
        private void PopulateAutoObtainedValuesFromAzureIfNeeded(CloudServiceData cloudServiceData)
        {
            // Only empty fields are filled, so values the caller set explicitly win. When an
            // identifier key is missing, TryGetValue yields null and the field becomes null.
            if (string.IsNullOrEmpty(cloudServiceData.RoleName))
            {
                string roleNameAutoObtained;
                _settings.Identifiers.TryGetValue("RoleName", out roleNameAutoObtained);
                cloudServiceData.RoleName = roleNameAutoObtained;
            }

            if (string.IsNullOrEmpty(cloudServiceData.RoleInstanceName))
            {
                string roleInstanceNameAutoObtained;
                _settings.Identifiers.TryGetValue("RoleId", out roleInstanceNameAutoObtained);
                cloudServiceData.RoleInstanceName = roleInstanceNameAutoObtained;
            }

            if (string.IsNullOrEmpty(cloudServiceData.DeploymentId))
            {
                string deploymentIdAutoObtained;
                _settings.Identifiers.TryGetValue("DeploymentId", out deploymentIdAutoObtained);
                cloudServiceData.DeploymentId = deploymentIdAutoObtained;
            }
        }
    }
}
