// Stand-in for the maker's licence-client library (jalridex.mdcs.license.client), a gRPC client of the licence server.
namespace jalridex.mdcs.license.client;

/// <summary>
/// Asks the licence server for the licence installed on this deployment.
/// </summary>
public sealed class GetLicenseRequest
{
    public string? TenantId { get; set; }
}
