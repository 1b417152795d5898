/*
 * Serves dashboard data per window, either across all connections or for one connection id,
 * keeping one in-memory entry per window and scope. On a miss it reads the window's scan points,
 * builds the summary from them and stores both, so callers get the same points for their trend
 * series until the entry expires.
 */
using Mddso.Core.Common.Dashboard;
using Mddso.Core.Common.Models;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;

namespace Mddso.Core.Common.Caching;

/// <summary>
/// Computes dashboard entries from the scans table and keeps each for
/// <see cref="DashboardCacheOptions.EntryLifetime"/> in memory.
/// </summary>
public sealed class DashboardResponseCache(
    DashboardScanPointsReader reader,
    IDashboardResponseBuilder builder,
    IMemoryCache memoryCache,
    IOptions<DashboardCacheOptions> options) : IDashboardResponseCache
{
    public Task<DashboardCacheEntry> GetAll(DashboardWindow window, CancellationToken cancellationToken)
        => this.Get(window, null, cancellationToken);

    public Task<DashboardCacheEntry> GetForConnection(Guid connectionId, DashboardWindow window, CancellationToken cancellationToken)
        => this.Get(window, connectionId.ToString(), cancellationToken);

    private async Task<DashboardCacheEntry> Get(DashboardWindow window, string? serviceId, CancellationToken cancellationToken)
    {
        // The key for Month across all connections is "dashboard:Month:*". A connection adds its
        // Guid in the default lowercase hyphenated form, which the reader compares exactly with
        // each scan's storage id.
        var key = $"dashboard:{window}:{serviceId ?? "*"}";
        if (memoryCache.TryGetValue(key, out DashboardCacheEntry? cached) && cached is not null)
        {
            return cached;
        }

        var points = await reader.Read(window, serviceId, cancellationToken);
        var nowUtc = DateTime.UtcNow;
        var entry = new DashboardCacheEntry
        {
            Summary = builder.BuildSummary(points, DashboardWindows.GetStartUtc(window, nowUtc), nowUtc),
            TrendScanPoints = points
        };
        // The entry expires a fixed time after this write, not after its last access.
        memoryCache.Set(key, entry, options.Value.EntryLifetime);
        return entry;
    }
}
