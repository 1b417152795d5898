using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Repositories;

/// <summary>
/// Global label keys.
/// </summary>
public interface IGlobalLabelKeysRepository
{
    /// <summary>
    /// Every key, ordered by name.
    /// </summary>
    Task<List<GlobalLabelKey>> GetAllGlobalLabelKeys(CancellationToken cancellationToken = default);

    Task<GlobalLabelKey?> GetGlobalLabelKeyById(string id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Exact name match, or null.
    /// </summary>
    Task<GlobalLabelKey?> GetGlobalLabelKeyByName(string name, CancellationToken cancellationToken = default);

    Task<bool> CreateGlobalLabelKey(GlobalLabelKey key, CancellationToken cancellationToken = default);

    /// <summary>
    /// Replaces the key with the same Id; false when there is none.
    /// </summary>
    Task<bool> UpdateGlobalLabelKey(GlobalLabelKey key, CancellationToken cancellationToken = default);

    Task<bool> DeleteGlobalLabelKey(string id, CancellationToken cancellationToken = default);
}
