using Microsoft.Applications.Telemetry.External;
using Microsoft.Applications.Telemetry.Settings;

namespace Microsoft.Applications.Telemetry
{
    public class AuthenticationConfiguration
    {
        /// <summary>
        /// This is one shared instance. LogConfiguration also applies it whenever uploader mode is
        /// enabled.
        /// </summary>
        internal static readonly AuthenticationSettings HmacDisabledAuthenticationSettings =
            new AuthenticationSettings("NO_AUTH", "NO_AUTH");

        /// <summary>
        /// Tenant Id is required part of each <see cref="LogConfiguration"/>. Your team will have the Tenant Token
        /// assigned to you in Aria Portal: https://www.aria.microsoft.com/portal
        /// </summary>
        private string _tenantToken = string.Empty;

        /// <summary>
        /// Authentication information is typically provided by the testing team
        /// to be able to publish (collect) analytics to the ARIA Collector endpoint.
        /// Note, none of the APIs will throw for invalid client Id and key. 
        /// Track() and Export() will schedule sending the record on the background. 
        /// Any errors encountered during sending will be recorded in 
        /// <see cref="PerformanceCounterConfiguration"/> if they are enabled.
        /// </summary>
        private AuthenticationSettings _authenticationSettings;

        /// <summary>
        /// Disable Hmac Authentication. 
        /// </summary>
        /// <remarks>This should be called only when Telemetry Uploader Mode is enabled.</remarks>
        public void DisableHmacAuthentication()
        {
            // The shared NO_AUTH settings pass the null check in the setter.
            this.AuthenticationSettings = HmacDisabledAuthenticationSettings;
        }

        /// <summary>
        /// Tenant Id is required part of each <see cref="LogConfiguration"/>. Your team will have the Tenant Token
        /// assigned to you in Aria Portal: https://www.aria.microsoft.com/portal
        /// </summary>
        internal string TenantToken
        {
            get { return _tenantToken; }
            set
            {
                // The token is stored lower-cased, so "AbC" and "abc" give the same token. A null
                // value throws at ToLower.
                _tenantToken = value.ToLower();
            }
        }

        /// <summary>
        /// Authentication information is typically provided by the testing team
        /// to be able to publish (collect) analytics to the ARIA Collector endpoint.
        /// Note, none of the APIs will throw for invalid client Id and key. 
        /// Track() and Export() will schedule sending the record on the background. 
        /// Any errors encountered during sending will be recorded in 
        /// <see cref="PerformanceCounterConfiguration"/> if they are enabled.
        /// </summary>
        internal AuthenticationSettings AuthenticationSettings
        {
            get
            {
                return _authenticationSettings;
            }
            set
            {
                // The field starts out null and cannot be set back to null. GetTMBuilderFromConfig
                // reads ClientId and ClientKey from it, so set it or call
                // DisableHmacAuthentication first.
                _authenticationSettings = Preconditions.IsNotNull(value, nameof(AuthenticationSettings));
            }
        }
    }
}
