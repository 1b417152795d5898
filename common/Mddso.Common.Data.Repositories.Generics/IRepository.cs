using System.Linq.Expressions;

namespace Mddso.Common.Data.Repositories.Generics;

/// <summary>
/// Basic access to one table whose key is a string Id.
/// </summary>
public interface IRepository<T> where T : class
{
    Task<T?> GetById(string id, CancellationToken cancellationToken = default);

    /// <summary>
    /// A page of all rows; null options means every row.
    /// </summary>
    Task<PaginatedResult<T>> GetAll(QueryOptions? options = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// A page of the matching rows; null options means every match.
    /// </summary>
    Task<PaginatedResult<T>> GetByPredicate(Expression<Func<T, bool>> predicate, QueryOptions? options = null,
        CancellationToken cancellationToken = default);

    Task<bool> Create(T entity, CancellationToken cancellationToken = default);

    /// <summary>
    /// Replaces the row with the same Id; false when there is none.
    /// </summary>
    Task<bool> Update(T entity, CancellationToken cancellationToken = default);

    /// <summary>
    /// False when no row has this Id.
    /// </summary>
    Task<bool> Delete(string id, CancellationToken cancellationToken = default);
}
