/*
 * Hub route prefix, the access-token query parameter name, and hub paths built from that prefix.
 */
namespace Jalridex.Mddso.Api.Constants;

internal static class HubConstants
{
    public const string HubsPathPrefix = "/api/v1/hubs";

    public const string AccessTokenQueryParam = "access_token";

    public static class Paths
    {
        /// <summary>
        /// Resolves to "/api/v1/hubs/cross-domain-transfer".
        /// </summary>
        public const string CrossDomainTransfer = $"{HubsPathPrefix}/cross-domain-transfer";
    }
}
