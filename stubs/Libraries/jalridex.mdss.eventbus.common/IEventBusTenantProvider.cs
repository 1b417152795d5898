// Stand-in for the maker's event-bus library (jalridex.mdss.eventbus.common): the tenant stamped on messages.
namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Supplies the tenant id every published message carries.
/// </summary>
public interface IEventBusTenantProvider
{
    string? TenantId { get; }
}
