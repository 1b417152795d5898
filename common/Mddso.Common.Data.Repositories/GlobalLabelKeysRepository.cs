/*
 * Global label keys on top of the generic EfRepository. Id lookup, create, update and delete
 * forward to the base class's methods. The full list and the name lookup are written here and open
 * their own contexts through the base's ContextFactory.
 */
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories.Generics;
using Microsoft.EntityFrameworkCore;

namespace Mddso.Common.Data.Repositories;

/// <inheritdoc cref="IGlobalLabelKeysRepository" />
public class GlobalLabelKeysRepository(IDbContextFactory<CommonDbContext> contextFactory)
    : EfRepository<GlobalLabelKey>(contextFactory), IGlobalLabelKeysRepository
{
    public async Task<List<GlobalLabelKey>> GetAllGlobalLabelKeys(CancellationToken cancellationToken = default)
    {
        await using var context = await ContextFactory.CreateDbContextAsync(cancellationToken);
        // Sorted by Name so callers get a stable order; rows are untracked.
        return await context.Set<GlobalLabelKey>().AsNoTracking().OrderBy(k => k.Name).ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Forwards to the base class's GetById.
    /// </summary>
    public Task<GlobalLabelKey?> GetGlobalLabelKeyById(string id, CancellationToken cancellationToken = default) =>
        GetById(id, cancellationToken);

    public async Task<GlobalLabelKey?> GetGlobalLabelKeyByName(string name, CancellationToken cancellationToken = default)
    {
        await using var context = await ContextFactory.CreateDbContextAsync(cancellationToken);
        // Equality on Name is translated into the SQL query, so case handling follows the
        // database.
        return await context.Set<GlobalLabelKey>().AsNoTracking().FirstOrDefaultAsync(k => k.Name == name, cancellationToken);
    }

    public Task<bool> CreateGlobalLabelKey(GlobalLabelKey key, CancellationToken cancellationToken = default) =>
        Create(key, cancellationToken);

    public Task<bool> UpdateGlobalLabelKey(GlobalLabelKey key, CancellationToken cancellationToken = default) =>
        Update(key, cancellationToken);

    public Task<bool> DeleteGlobalLabelKey(string id, CancellationToken cancellationToken = default) =>
        Delete(id, cancellationToken);
}
