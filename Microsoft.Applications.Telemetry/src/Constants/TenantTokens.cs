/*
 * Gathers the six tenant token constants, production and integration for each of Azure, Server and
 * Desktop, into one static set, which the static constructor fills before the set is first read.
 */
namespace Microsoft.Applications.Telemetry.Constants
{
    using System.Collections.Generic;

    /// <summary>
    /// Tenant Tokens - Created and owned by ACT Service
    /// </summary>
    internal static class TenantTokens
    {
        /// <summary>
        /// Filled only by the static constructor; a HashSet gives average constant-time membership
        /// checks when a token is tested against the group.
        /// </summary>
        internal static HashSet<string> ASTTenantTokensSet;
        internal const string AzureASTProdTenantToken = "<AZURE_AST_PROD_TENANT_TOKEN>";
        internal const string ServerASTProdTenantToken = "<SERVER_AST_PROD_TENANT_TOKEN>";
        internal const string DesktopASTProdTenantToken = "<DESKTOP_AST_PROD_TENANT_TOKEN>";
        internal const string AzureASTIntTenantToken = "<AZURE_AST_INT_TENANT_TOKEN>";
        internal const string ServerASTIntTenantToken = "<SERVER_AST_INT_TENANT_TOKEN>";
        internal const string DesktopASTIntTenantToken = "<DESKTOP_AST_INT_TENANT_TOKEN>";

        /// <summary>
        /// HashSet.Add ignores a value already present, so if two of these tokens were equal the
        /// set would hold fewer than six entries.
        /// </summary>
        static TenantTokens()
        {
            ASTTenantTokensSet = new HashSet<string>();
            ASTTenantTokensSet.Add(AzureASTProdTenantToken);
            ASTTenantTokensSet.Add(ServerASTProdTenantToken);
            ASTTenantTokensSet.Add(DesktopASTProdTenantToken);
            ASTTenantTokensSet.Add(AzureASTIntTenantToken);
            ASTTenantTokensSet.Add(ServerASTIntTenantToken);
            ASTTenantTokensSet.Add(DesktopASTIntTenantToken);
        }
    }
}
