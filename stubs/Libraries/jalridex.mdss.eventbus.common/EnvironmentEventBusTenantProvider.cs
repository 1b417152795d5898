// Stand-in for the maker's event-bus library (jalridex.mdss.eventbus.common): single-deployment tenant provider.
namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Tenant provider of a single-tenant deployment: the tenant id is the TENANT_ID environment
/// variable, or null when it is not set.
/// </summary>
public sealed class EnvironmentEventBusTenantProvider : IEventBusTenantProvider
{
    public const string TenantIdEnvironmentVariable = "TENANT_ID";

    public string? TenantId { get; } =
        Environment.GetEnvironmentVariable(TenantIdEnvironmentVariable) is { Length: > 0 } tenantId ? tenantId : null;
}
