// Stand-in for the maker's licence-client library (jalridex.mdcs.license.client), a gRPC client of the licence server.
namespace jalridex.mdcs.license.client;

/// <summary>
/// Supplies the tenant id that licence requests are made for (null: no tenant).
/// </summary>
public interface ILicenseTenantIdProvider
{
    Task<string?> GetTenantIdForLicensingAsync(CancellationToken cancellationToken = default);
}
