using Mddso.Core.Common.Dtos;
using Mddso.Core.Common.Models;

namespace Mddso.Core.Common.Caching;

/// <summary>
/// The top-risky repositories leaderboard, highest risk first.
/// </summary>
public interface ITopRiskyRepositoriesCache
{
    /// <summary>
    /// Across all connections, for repositories scanned within <paramref name="window"/>.
    /// A null or non-positive count returns <see cref="TopRiskyRepositoriesCache.DefaultCount"/> entries.
    /// </summary>
    Task<IReadOnlyList<TopRiskyRepositoryDto>> GetAll(DashboardWindow window, int? count, CancellationToken cancellationToken);

    /// <summary>
    /// For one connection (service id), over the default (month) window.
    /// </summary>
    Task<IReadOnlyList<TopRiskyRepositoryDto>> GetForConnection(string serviceId, int? count, CancellationToken cancellationToken);
}
