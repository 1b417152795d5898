// Stand-in for the maker's licence-client library (jalridex.mdcs.license.client), a gRPC client of the licence server.
namespace jalridex.mdcs.license.client;

/// <summary>
/// Client of the licence server: reads, activates and deactivates the product licence.
/// Failures of the transport arrive as <see cref="Grpc.Core.RpcException"/>.
/// </summary>
public interface ILicenseClient
{
    Task<LicenseResponse> GetLicense(GetLicenseRequest request, CancellationToken cancellationToken = default);

    Task<ActivationResponse> ActivateOnline(OnlineActivationRequest request, CancellationToken cancellationToken = default);

    Task<ActivationResponse> ActivateOffline(OfflineActivationRequest request, CancellationToken cancellationToken = default);

    Task<DeactivationResponse> Deactivate(DeactivationRequest request, CancellationToken cancellationToken = default);

    Task<DeploymentIdResponse> GetCurrentDeploymentId(CancellationToken cancellationToken = default);
}
