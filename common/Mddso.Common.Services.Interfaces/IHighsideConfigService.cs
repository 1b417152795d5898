using Mddso.Common.Data.Entities;

namespace Mddso.Common.Services.Interfaces;

/// <summary>
/// Stored highside (receiver) setup: the global switch and push behaviour, and the mapping of
/// lowside storages (by name) to highside storages.
/// </summary>
/// <remarks>
/// Every call uses its own database context, so returned entities are always detached;
/// <c>asNoTracking</c> is accepted for callers that pass it and changes nothing.
/// </remarks>
public interface IHighsideConfigService
{
    /// <summary>
    /// The global configuration, or null when none was ever set.
    /// </summary>
    Task<GlobalHighsideConfiguration?> GetGlobalHighsideConfig(CancellationToken cancellationToken = default);

    /// <summary>
    /// Replaces the global configuration. False when it could not be stored.
    /// </summary>
    Task<bool> SetGlobalHighsideConfig(GlobalHighsideConfiguration configuration, CancellationToken cancellationToken = default);

    /// <summary>
    /// Turns the global configuration off. False when none is stored.
    /// </summary>
    Task<bool> DisableGlobalHighsideConfig(CancellationToken cancellationToken = default);

    /// <summary>
    /// Stores a new mapping; null when it could not be stored (for example when the highside
    /// storage already has one).
    /// </summary>
    Task<HighsideConfiguration?> CreateHighsideConfig(HighsideConfiguration configuration, CancellationToken cancellationToken = default);

    /// <summary>
    /// Overwrites the stored mapping with the same id. False when it does not exist or could not be stored.
    /// </summary>
    Task<bool> UpdateHighsideConfig(HighsideConfiguration configuration, CancellationToken cancellationToken = default);

    /// <summary>
    /// False when no mapping has that id.
    /// </summary>
    Task<bool> DeleteHighsideConfig(string configurationId, CancellationToken cancellationToken = default);

    Task<HighsideConfiguration?> GetHighsideConfigById(string configurationId, bool asNoTracking = true, CancellationToken cancellationToken = default);

    Task<HighsideConfiguration?> GetHighsideConfigByStorageId(string storageId, bool asNoTracking = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// The mapping for a lowside storage name; a valid one is preferred, an invalid one is returned
    /// only when <paramref name="includeInvalid"/>.
    /// </summary>
    Task<HighsideConfiguration?> GetHighsideConfigByLowsideStorageName(string lowsideStorageName, bool includeInvalid = false, CancellationToken cancellationToken = default);

    /// <summary>
    /// Marks every mapping of that lowside storage name invalid; returns how many changed.
    /// </summary>
    Task<int> InvalidateHighsideConfigByLowsideStorageName(string lowsideStorageName, CancellationToken cancellationToken = default);

    /// <summary>
    /// All mappings ordered by storage name; invalid ones only when <paramref name="includeInvalid"/>.
    /// </summary>
    Task<IEnumerable<HighsideConfiguration>> GetAllHighsideConfigs(bool includeInvalid = true, CancellationToken cancellationToken = default);
}
