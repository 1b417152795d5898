/*
 * Loads the finished, non-real-time scans that started between the window start and now,
 * optionally for one storage id. Each row and its statistics become a trend point. The query
 * projects only the columns the points need, and the conversion afterwards fills missing
 * statistics with zeros. Both caches call it on a miss.
 */
using jalridex.mdss.core.infrastructure;
using Mddso.Common.Data.Contexts;
using Mddso.Core.Common.Dashboard;
using Mddso.Core.Common.Models;
using Microsoft.EntityFrameworkCore;

namespace Mddso.Core.Common.Caching;

/// <summary>
/// Reads the completed, non-real-time scans of a dashboard window from the "scans" table, with
/// their statistics, as <see cref="TrendScanPoint"/>s (oldest first).
/// </summary>
public sealed class DashboardScanPointsReader(IDbContextFactory<CommonDbContext> contextFactory)
{
    public async Task<IReadOnlyList<TrendScanPoint>> Read(
        DashboardWindow window, string? serviceId, CancellationToken cancellationToken)
    {
        var nowUtc = DateTime.UtcNow;
        var startUtc = DashboardWindows.GetStartUtc(window, nowUtc);

        // A fresh context is created per call and disposed on return, so the singleton reader
        // keeps no context between calls.
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Both time bounds are inclusive. The query is read-only, so its entities are not tracked.
        var query = context.Scans.AsNoTracking()
            .Where(s => s.StartTime >= startUtc
                        && s.StartTime <= nowUtc
                        && s.ScanningState == ScanningState.Completed
                        && s.ScanType != ScanType.RealTime);
        if (serviceId is not null)
        {
            query = query.Where(s => s.StorageId == serviceId);
        }

        // Ordering by start time keeps the list oldest first. AdditionalProperties fields are read
        // conditionally because a scan may have none, which leaves those fields null.
        var rows = await query
            .OrderBy(s => s.StartTime)
            .Select(s => new
            {
                s.Id,
                s.StorageId,
                s.StartTime,
                ServiceName = s.AdditionalProperties != null ? s.AdditionalProperties.ServiceName : null,
                RepositoryId = s.AdditionalProperties != null ? s.AdditionalProperties.RepositoryId : null,
                RepositoryName = s.AdditionalProperties != null ? s.AdditionalProperties.RepositoryName : null,
                ProtocolType = s.AdditionalProperties != null ? s.AdditionalProperties.ProtocolType : null,
                s.ScanStatistics
            })
            .ToListAsync(cancellationToken);

        // Stored start times are marked as UTC for the later time-zone conversion. Missing
        // statistics give zero counts, but RiskScore stays null so averages skip that scan.
        // BlockedLicenses becomes the number of listed licences.
        return rows.Select(r => new TrendScanPoint
        {
            ScanId = r.Id,
            ServiceId = r.StorageId,
            ServiceName = r.ServiceName,
            RepositoryId = r.RepositoryId,
            RepositoryName = r.RepositoryName,
            ProtocolType = r.ProtocolType,
            StartTime = DateTime.SpecifyKind(r.StartTime, DateTimeKind.Utc),
            Critical = r.ScanStatistics?.Critical ?? 0,
            High = r.ScanStatistics?.High ?? 0,
            Medium = r.ScanStatistics?.Medium ?? 0,
            Low = r.ScanStatistics?.Low ?? 0,
            Unknown = r.ScanStatistics?.Unknown ?? 0,
            InfectedFiles = r.ScanStatistics?.InfectedFiles ?? 0,
            FilesWithSecrets = r.ScanStatistics?.FilesWithSecrets ?? 0,
            BlockedLicenses = r.ScanStatistics?.BlockedLicenses?.Count ?? 0,
            RiskScore = r.ScanStatistics?.RiskScore
        }).ToList();
    }
}
