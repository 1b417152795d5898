// Stand-in for the maker's licence-client library (jalridex.mdcs.license.client), a gRPC client of the licence server.
using jalridex.mdcs.common;

namespace jalridex.mdcs.license.client;

/// <summary>
/// The installed licence as the licence server reports it. <see cref="HandlerResponse.ResultType.BadRequest"/>
/// means no licence key is set.
/// </summary>
public sealed class GetLicenseQueryResponse : HandlerResponse
{
    public LicenseValidationDto? LicenseValidation { get; init; }

    public string? ActivationKey { get; init; }

    public string? LicenseContent { get; init; }

    public string? DeploymentId { get; init; }

    public string? CurrentDeploymentId { get; init; }

    /// <summary>
    /// Expiry in Unix milliseconds; 0 when unknown.
    /// </summary>
    public long Expiration { get; init; }

    public string? ProductId { get; init; }

    public string? ProductName { get; init; }
}
