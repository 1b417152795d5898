/*
 * Reads Jira connections on top of the generic EF repository. Each query opens its own context
 * from the factory and reads without change tracking. The duplicate check loads every connection,
 * then compares names and addresses in memory.
 */
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories.Generics;
using Microsoft.EntityFrameworkCore;

namespace Mddso.Common.Data.Repositories;

/// <inheritdoc cref="IJiraRepository" />
public class JiraRepository(IDbContextFactory<CommonDbContext> contextFactory)
    : EfRepository<Jira>(contextFactory), IJiraRepository
{
    public async Task<List<Jira>> GetAll(CancellationToken cancellationToken = default)
    {
        await using var context = await ContextFactory.CreateDbContextAsync(cancellationToken);
        // Ordered by CreatedAt ascending, and rows with equal CreatedAt come back in no defined
        // order.
        return await context.Set<Jira>().AsNoTracking().OrderBy(j => j.CreatedAt).ToListAsync(cancellationToken);
    }

    public async Task<Jira?> GetByName(string name, CancellationToken cancellationToken = default)
    {
        await using var context = await ContextFactory.CreateDbContextAsync(cancellationToken);
        // The comparison runs in the database, unlike GetDuplicate, which compares in memory and
        // ignores case.
        return await context.Set<Jira>().AsNoTracking().FirstOrDefaultAsync(j => j.Name == name, cancellationToken);
    }

    public async Task<Jira?> GetDuplicate(string excludedId, string name, string baseAddress, string productAddress,
        CancellationToken cancellationToken = default)
    {
        // The connection whose id is excludedId is dropped, so a row is never reported as its own
        // duplicate. Any one of three matches is enough: the same name ignoring case, or the same
        // base address, or the same product address.
        var others = (await GetAll(cancellationToken)).Where(j => j.Id != excludedId);
        return others.FirstOrDefault(j =>
            string.Equals(j.Name, name, StringComparison.OrdinalIgnoreCase)
            || SameAddress(j.BaseAddress, baseAddress)
            || SameAddress(j.ProductAddress, productAddress));
    }

    /// <summary>
    /// Addresses are equal after trimming whitespace and trailing slashes and ignoring case, so "
    /// a/b/ " equals "A/B". A null or blank address never matches, so two connections without a
    /// product address are not duplicates on that field.
    /// </summary>
    private static bool SameAddress(string? a, string? b) =>
        !string.IsNullOrWhiteSpace(a) && !string.IsNullOrWhiteSpace(b)
        && string.Equals(a.Trim().TrimEnd('/'), b.Trim().TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
}
