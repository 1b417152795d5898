using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Repositories;

/// <summary>
/// Jira connections.
/// </summary>
public interface IJiraRepository
{
    Task<Jira?> GetById(string id, CancellationToken cancellationToken = default);

    Task<List<Jira>> GetAll(CancellationToken cancellationToken = default);

    /// <summary>
    /// Exact name match, or null.
    /// </summary>
    Task<Jira?> GetByName(string name, CancellationToken cancellationToken = default);

    /// <summary>
    /// Another connection (Id other than <paramref name="excludedId"/>) with the same name (ignoring
    /// case) or the same base or product address (ignoring case and a trailing '/'), or null.
    /// </summary>
    Task<Jira?> GetDuplicate(string excludedId, string name, string baseAddress, string productAddress,
        CancellationToken cancellationToken = default);

    Task<bool> Create(Jira jira, CancellationToken cancellationToken = default);

    /// <summary>
    /// Replaces the connection with the same Id; false when there is none.
    /// </summary>
    Task<bool> Update(Jira jira, CancellationToken cancellationToken = default);

    Task<bool> Delete(string id, CancellationToken cancellationToken = default);
}
