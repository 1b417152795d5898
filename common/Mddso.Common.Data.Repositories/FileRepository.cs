/*
 * Loads one file row by id, untracked, in a fresh context that is disposed afterwards, and returns
 * null when no row matches.
 */
using Mddso.Common.Data.Contexts;
using Microsoft.EntityFrameworkCore;
using jalridex.mdss.database.common;
using File = jalridex.mdss.database.common.File;

namespace Mddso.Common.Data.Repositories;

/// <summary>
/// EF Core implementation of the maker's IFileRepository on the "files" table.
/// </summary>
public sealed class FileRepository(IDbContextFactory<CommonDbContext> contextFactory) : IFileRepository
{
    public async Task<File?> GetById(string id, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.Files.AsNoTracking().FirstOrDefaultAsync(f => f.Id == id, cancellationToken);
    }
}
