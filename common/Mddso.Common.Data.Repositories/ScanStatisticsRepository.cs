/*
 * Stores and reads scan statistics rows, each call on its own context. Create and Update first
 * pass StartTime through ToUtc, because the column accepts UTC only.
 */
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace Mddso.Common.Data.Repositories;

/// <summary>
/// EF Core implementation of IScanStatisticsRepository.
/// </summary>
public sealed class ScanStatisticsRepository(IDbContextFactory<CommonDbContext> contextFactory) : IScanStatisticsRepository
{
    public async Task<ScanStatistics?> GetById(string id, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.ScanStatistics.AsNoTracking().FirstOrDefaultAsync(s => s.Id == id, cancellationToken);
    }

    public async Task<ScanStatistics?> Create(ScanStatistics statistics, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Changes the caller's object. An Unspecified 10:00 becomes 10:00 marked UTC with the
        // clock unchanged, a Local time is converted, and DateTime.MinValue stays as it is.
        statistics.StartTime = ToUtc(statistics.StartTime);
        context.ScanStatistics.Add(statistics);
        // Returns the same instance when a row was written, and null otherwise.
        return await context.SaveChangesAsync(cancellationToken) > 0 ? statistics : null;
    }

    public async Task<bool> Update(ScanStatistics statistics, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        statistics.StartTime = ToUtc(statistics.StartTime);
        // Update marks the entity modified without checking that the row exists; the result is
        // true only if SaveChanges wrote rows.
        context.ScanStatistics.Update(statistics);
        return await context.SaveChangesAsync(cancellationToken) > 0;
    }

    public async Task<bool> Delete(string id, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // ExecuteDeleteAsync runs the DELETE directly without loading the row; it returns false
        // when no row has this id.
        return await context.ScanStatistics.Where(s => s.Id == id).ExecuteDeleteAsync(cancellationToken) > 0;
    }

    /// <summary>
    /// PostgreSQL timestamptz takes UTC only; DateTime.MinValue is kept as is ('-infinity').
    /// </summary>
    private static DateTime ToUtc(DateTime value) =>
        value == DateTime.MinValue || value.Kind == DateTimeKind.Utc
            ? value
            : DateTime.SpecifyKind(value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : value, DateTimeKind.Utc);
}
