/*
 * Holds a client id and a client key, and each must pass Preconditions.IsNotNullOrEmpty before it
 * is stored. The id is public, while the key can be read only inside the assembly.
 */
using Microsoft.Applications.Telemetry.External;
using System.Text;

namespace Microsoft.Applications.Telemetry.Settings
{
    public class AuthenticationSettings

    {
        public AuthenticationSettings(string clientId, string clientKey)
        {
            this.ClientId = Preconditions.IsNotNullOrEmpty(clientId, "ClientId mustn't be null or empty");
            this.ClientKey = Preconditions.IsNotNullOrEmpty(clientKey, "ClientKey mustn't be null or empty");
            Encoding.ASCII.GetBytes(this.ClientKey);
        }

        public string ClientId { get; private set; }

        internal string ClientKey { get; private set; }
    }
}
