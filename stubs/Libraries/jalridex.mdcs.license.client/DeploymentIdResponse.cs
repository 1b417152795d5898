// Stand-in for the maker's licence-client library (jalridex.mdcs.license.client), a gRPC client of the licence server.
namespace jalridex.mdcs.license.client;

/// <summary>
/// The deployment id the licence server knows this installation by.
/// </summary>
public sealed class DeploymentIdResponse
{
    public string DeploymentId { get; set; } = string.Empty;
}
