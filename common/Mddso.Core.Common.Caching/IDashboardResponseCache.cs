using Mddso.Core.Common.Models;

namespace Mddso.Core.Common.Caching;

/// <summary>
/// Dashboard data per window, across all connections or for one connection.
/// </summary>
public interface IDashboardResponseCache
{
    Task<DashboardCacheEntry> GetAll(DashboardWindow window, CancellationToken cancellationToken);

    Task<DashboardCacheEntry> GetForConnection(Guid connectionId, DashboardWindow window, CancellationToken cancellationToken);
}
