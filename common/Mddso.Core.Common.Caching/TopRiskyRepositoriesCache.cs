/*
 * Ranks repositories by the findings of each one's latest scan in a window, either across all
 * connections or for one service id over a month. The whole ranked list is cached per window and
 * scope. Each call then cuts its own count from that list, so callers asking for different counts
 * share one entry.
 */
using Mddso.Core.Common.Dashboard;
using Mddso.Core.Common.Dtos;
using Mddso.Core.Common.Models;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;

namespace Mddso.Core.Common.Caching;

/// <summary>
/// Ranks repositories by the findings of their latest completed scan in the window and keeps each
/// leaderboard in memory for <see cref="DashboardCacheOptions.EntryLifetime"/>.
/// </summary>
public sealed class TopRiskyRepositoriesCache(
    DashboardScanPointsReader reader,
    IMemoryCache memoryCache,
    IOptions<DashboardCacheOptions> options) : ITopRiskyRepositoriesCache
{
    public const int DefaultCount = 10;

    public Task<IReadOnlyList<TopRiskyRepositoryDto>> GetAll(DashboardWindow window, int? count, CancellationToken cancellationToken)
        => this.Get(window, null, count, cancellationToken);

    public Task<IReadOnlyList<TopRiskyRepositoryDto>> GetForConnection(string serviceId, int? count, CancellationToken cancellationToken)
        => this.Get(DashboardWindow.Month, serviceId, count, cancellationToken);

    private async Task<IReadOnlyList<TopRiskyRepositoryDto>> Get(
        DashboardWindow window, string? serviceId, int? count, CancellationToken cancellationToken)
    {
        // The "top-risky:" prefix keeps these entries apart from the dashboard entries in the
        // shared memory cache.
        var key = $"top-risky:{window}:{serviceId ?? "*"}";
        if (!memoryCache.TryGetValue(key, out IReadOnlyList<TopRiskyRepositoryDto>? ranked) || ranked is null)
        {
            var points = await reader.Read(window, serviceId, cancellationToken);
            ranked = Rank(points);
            // The entry holds the full ranked list and expires a fixed time after this write.
            memoryCache.Set(key, ranked, options.Value.EntryLifetime);
        }

        // A null, zero or negative count gives 10 entries. A count of 3 gives the first three, and
        // a count above the list length gives the whole list.
        var take = count is > 0 ? count.Value : DefaultCount;
        return ranked.Take(take).ToList();
    }

    /// <summary>
    /// Latest scan per (service, repository); repositories without findings are left out.
    /// </summary>
    public static IReadOnlyList<TopRiskyRepositoryDto> Rank(IEnumerable<TrendScanPoint> points)
    {
        // Only points with a repository id get this far, so RepositoryId is non-null here. A
        // repository stays in the list if it has vulnerabilities, a positive risk score, infected
        // files or secrets; blocked licences alone do not keep it. A missing score ranks as 0. For
        // example, two repositories with score 50 are then ordered by Critical, so one with 2
        // critical comes first. Full ties fall back to name, ignoring case.
        return DashboardResponseBuilder.LatestPerRepository(points)
            .Where(p => p.TotalVulnerabilities > 0 || p.RiskScore is > 0 || p.InfectedFiles > 0 || p.FilesWithSecrets > 0)
            .Select(p => new TopRiskyRepositoryDto
            {
                RepositoryId = p.RepositoryId!,
                RepositoryName = p.RepositoryName,
                ServiceId = p.ServiceId,
                ServiceName = p.ServiceName,
                ProtocolType = p.ProtocolType,
                RiskScore = p.RiskScore ?? 0,
                TotalVulnerabilities = p.TotalVulnerabilities,
                Critical = p.Critical,
                High = p.High,
                Medium = p.Medium,
                Low = p.Low,
                Unknown = p.Unknown,
                LastScanId = p.ScanId,
                LastScanTime = p.StartTime
            })
            .OrderByDescending(r => r.RiskScore)
            .ThenByDescending(r => r.Critical)
            .ThenByDescending(r => r.High)
            .ThenByDescending(r => r.Medium)
            .ThenByDescending(r => r.Low)
            .ThenByDescending(r => r.TotalVulnerabilities)
            .ThenBy(r => r.RepositoryName, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }
}
