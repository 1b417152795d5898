/*
 * Gives any entity keyed by a string Id generic create, read, update, delete and paged reads. Each
 * public method opens its own context from the factory and disposes it before returning, so
 * returned entities are detached and no tracking carries over between calls. Reads go through
 * GetByPredicate, which applies the search hook and then hands the query to ToPage for sorting,
 * counting and slicing.
 */
using System.Linq.Expressions;
using Mddso.Common.Data.Contexts;
using Microsoft.EntityFrameworkCore;

namespace Mddso.Common.Data.Repositories.Generics;

/// <summary>
/// <see cref="IRepository{T}"/> on <see cref="CommonDbContext"/>, one short-lived context per call.
/// The entity needs a string property named Id as its key. Sorting goes by SortBy when it names a
/// property of T, else by Id; Search is not applied here (derived classes may override
/// <see cref="ApplySearch"/>).
/// </summary>
public abstract class EfRepository<T>(IDbContextFactory<CommonDbContext> contextFactory) : IRepository<T>
    where T : class
{
    protected IDbContextFactory<CommonDbContext> ContextFactory { get; } = contextFactory;

    public virtual async Task<T?> GetById(string id, CancellationToken cancellationToken = default)
    {
        // EF.Property reaches the Id column by name, because T is not constrained to a type that
        // exposes Id.
        await using var context = await ContextFactory.CreateDbContextAsync(cancellationToken);
        return await context.Set<T>().AsNoTracking()
            .FirstOrDefaultAsync(e => EF.Property<string>(e, "Id") == id, cancellationToken);
    }

    public virtual Task<PaginatedResult<T>> GetAll(QueryOptions? options = null, CancellationToken cancellationToken = default) =>
        GetByPredicate(_ => true, options, cancellationToken);

    public virtual async Task<PaginatedResult<T>> GetByPredicate(Expression<Func<T, bool>> predicate,
        QueryOptions? options = null, CancellationToken cancellationToken = default)
    {
        await using var context = await ContextFactory.CreateDbContextAsync(cancellationToken);
        var query = context.Set<T>().AsNoTracking().Where(predicate);
        query = ApplySearch(query, options?.Search);
        return await ToPage(query, options, cancellationToken);
    }

    public virtual async Task<bool> Create(T entity, CancellationToken cancellationToken = default)
    {
        await using var context = await ContextFactory.CreateDbContextAsync(cancellationToken);
        context.Set<T>().Add(entity);
        // True when SaveChangesAsync reports at least one affected row.
        return await context.SaveChangesAsync(cancellationToken) > 0;
    }

    public virtual async Task<bool> Update(T entity, CancellationToken cancellationToken = default)
    {
        await using var context = await ContextFactory.CreateDbContextAsync(cancellationToken);
        // Entry on the detached entity only reads its key. The existence check must come before
        // Update, because saving an update to a missing row throws a concurrency exception instead
        // of returning false.
        var id = (string)context.Entry(entity).Property("Id").CurrentValue!;
        if (!await context.Set<T>().AnyAsync(e => EF.Property<string>(e, "Id") == id, cancellationToken))
        {
            return false;
        }

        // Update marks every property modified, so all columns are overwritten with the passed
        // values.
        context.Set<T>().Update(entity);
        await context.SaveChangesAsync(cancellationToken);
        return true;
    }

    public virtual async Task<bool> Delete(string id, CancellationToken cancellationToken = default)
    {
        await using var context = await ContextFactory.CreateDbContextAsync(cancellationToken);
        // ExecuteDeleteAsync runs a single DELETE without loading the row, and the affected-row
        // count gives the result.
        return await context.Set<T>().Where(e => EF.Property<string>(e, "Id") == id)
            .ExecuteDeleteAsync(cancellationToken) > 0;
    }

    protected virtual IQueryable<T> ApplySearch(IQueryable<T> query, string? search) => query;

    /// <summary>
    /// Sorts, counts and cuts one page (every row when options is null).
    /// </summary>
    protected static async Task<PaginatedResult<T>> ToPage(IQueryable<T> query, QueryOptions? options,
        CancellationToken cancellationToken)
    {
        var sortBy = options?.SortBy;
        // The name is matched case-insensitively, so SortBy "name" sorts by Name. An unknown name
        // such as "foo" falls back to Id, which keeps the order defined before Skip and Take.
        var property = sortBy is null
            ? null
            : typeof(T).GetProperties().FirstOrDefault(p => string.Equals(p.Name, sortBy, StringComparison.OrdinalIgnoreCase));
        var sortName = property?.Name ?? "Id";
        query = options?.SortOrder == SortOrder.Descending
            ? query.OrderByDescending(e => EF.Property<object>(e, sortName))
            : query.OrderBy(e => EF.Property<object>(e, sortName));

        // The count runs before paging, so TotalCount is the number of all matches.
        var total = await query.CountAsync(cancellationToken);
        if (options is null)
        {
            var all = await query.ToListAsync(cancellationToken);
            return new PaginatedResult<T> { Items = all, TotalCount = total, HasMoreItems = false };
        }

        // For example, page 2 of size 10 skips 20 rows. With 25 matches it returns 5 items, and
        // HasMoreItems is 20 + 5 < 25, which is false.
        var skip = options.EffectivePage * options.EffectivePageSize;
        var items = await query.Skip(skip).Take(options.EffectivePageSize).ToListAsync(cancellationToken);
        return new PaginatedResult<T>
        {
            Items = items,
            TotalCount = total,
            HasMoreItems = skip + items.Count < total
        };
    }
}
