using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.license.client;

namespace Jalridex.Mddso.Api.Licensing;

/// <summary>
/// Provides tenant id for licensing requests.
/// </summary>
public class LicenseTenantIdProvider : ILicenseTenantIdProvider
{
    /// <inheritdoc/>
    public Task<string?> GetTenantIdForLicensingAsync(CancellationToken cancellationToken = default)
    {
        // Always null, so licensing requests from this node carry no tenant id.
        return Task.FromResult<string?>(null);
    }
}
