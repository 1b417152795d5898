// Stand-in for the maker's licence-client library (jalridex.mdcs.license.client), a gRPC client of the licence server.
// The licence server cannot be had here. This client stands in for it and always refuses:
// no licence is ever installed, and activation and deactivation answer BadRequest with a message.
// The deployment id (what an offline activation file is made for) names this machine. Nothing here
// makes a key or lets a setting or date pass.
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Logging;

namespace jalridex.mdcs.license.client;

/// <summary>
/// Licence client that refuses every request, as a licence server without any licence would.
/// </summary>
public sealed class LicenseClient(ILicenseTenantIdProvider tenantIdProvider, ILogger<LicenseClient> logger) : ILicenseClient
{
    private const string MachineIdFile = "/etc/machine-id";

    /// <inheritdoc/>
    public async Task<LicenseResponse> GetLicense(GetLicenseRequest request, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var tenantId = request.TenantId ?? await tenantIdProvider.GetTenantIdForLicensingAsync(cancellationToken);
        logger.LogInformation("Licence lookup for tenant {TenantId}: no licence is installed", tenantId ?? "<none>");

        // Empty key and content: the server has no licence for this deployment.
        return new LicenseResponse();
    }

    /// <inheritdoc/>
    public async Task<ActivationResponse> ActivateOnline(OnlineActivationRequest request, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var tenantId = await tenantIdProvider.GetTenantIdForLicensingAsync(cancellationToken);
        var message = string.IsNullOrWhiteSpace(request.ActivationKey)
            ? "Activation refused: no activation key was given."
            : "Activation refused: the licence server does not accept this activation key.";
        logger.LogWarning("Online activation by {UserName} for tenant {TenantId} refused", request.UserInfo?.UserName, tenantId ?? "<none>");

        return new ActivationResponse
        {
            ActivationResult = ActivationResponse.Types.ActivationResult.BadRequest,
            ResponseMessage = message
        };
    }

    /// <inheritdoc/>
    public async Task<ActivationResponse> ActivateOffline(OfflineActivationRequest request, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var tenantId = await tenantIdProvider.GetTenantIdForLicensingAsync(cancellationToken);
        var message = string.IsNullOrWhiteSpace(request.LicenseContent)
            ? "Activation refused: the licence file is empty."
            : "Activation refused: the licence server does not accept this licence file.";
        logger.LogWarning("Offline activation by {UserName} for tenant {TenantId} refused", request.UserInfo?.UserName, tenantId ?? "<none>");

        return new ActivationResponse
        {
            ActivationResult = ActivationResponse.Types.ActivationResult.BadRequest,
            ResponseMessage = message
        };
    }

    /// <inheritdoc/>
    public Task<DeactivationResponse> Deactivate(DeactivationRequest request, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        logger.LogWarning("Deactivation by {UserName} refused: no licence is active", request.UserInfo?.UserName);

        return Task.FromResult(new DeactivationResponse
        {
            DeactivationResult = DeactivationResponse.Types.DeactivationResult.BadRequest,
            ResponseMessage = "Deactivation refused: no licence is active."
        });
    }

    /// <inheritdoc/>
    /// <remarks>
    /// The id of this installation, derived from the machine's id (/etc/machine-id, else the host
    /// name), so it stays the same across restarts.
    /// </remarks>
    public async Task<DeploymentIdResponse> GetCurrentDeploymentId(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var machineId = File.Exists(MachineIdFile)
            ? (await File.ReadAllTextAsync(MachineIdFile, cancellationToken)).Trim()
            : Environment.MachineName;
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes("deployment:" + machineId));
        return new DeploymentIdResponse { DeploymentId = new Guid(hash.AsSpan(0, 16)).ToString() };
    }
}
