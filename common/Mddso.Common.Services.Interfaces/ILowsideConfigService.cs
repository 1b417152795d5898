using Mddso.Common.Data.Entities;

namespace Mddso.Common.Services.Interfaces;

/// <summary>
/// Stored lowside (sender) setup: the global highside address and token, and the storages whose
/// content may be transferred to the highside.
/// </summary>
/// <remarks>
/// Every call uses its own database context, so returned entities are always detached;
/// <c>asNoTracking</c> is accepted for callers that pass it and changes nothing.
/// </remarks>
public interface ILowsideConfigService
{
    /// <summary>
    /// The global configuration with its token decrypted, or null when none was ever set.
    /// </summary>
    Task<GlobalLowsideConfiguration?> GetGlobalLowsideConfig(CancellationToken cancellationToken = default);

    /// <summary>
    /// Replaces the global configuration (address, token, enabled). False when it could not be stored.
    /// </summary>
    Task<bool> SetGlobalLowsideConfig(GlobalLowsideConfiguration configuration, CancellationToken cancellationToken = default);

    /// <summary>
    /// Turns the global configuration off, keeping address and token. False when none is stored.
    /// </summary>
    Task<bool> DisableGlobalLowsideConfig(CancellationToken cancellationToken = default);

    /// <summary>
    /// Stores a new configuration; null when it could not be stored (for example when the storage
    /// already has one).
    /// </summary>
    Task<LowsideConfiguration?> CreateLowsideConfig(LowsideConfiguration configuration, CancellationToken cancellationToken = default);

    /// <summary>
    /// Overwrites the stored configuration with the same id. False when it does not exist or could
    /// not be stored.
    /// </summary>
    Task<bool> UpdateLowsideConfig(LowsideConfiguration configuration, CancellationToken cancellationToken = default);

    /// <summary>
    /// False when no configuration has that id.
    /// </summary>
    Task<bool> DeleteLowsideConfig(string configurationId, CancellationToken cancellationToken = default);

    Task<LowsideConfiguration?> GetLowsideConfigById(string configurationId, bool asNoTracking = true, CancellationToken cancellationToken = default);

    Task<LowsideConfiguration?> GetLowsideConfigByStorageId(string storageId, bool asNoTracking = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// Marks a configuration valid or invalid. False when no configuration has that id.
    /// </summary>
    Task<bool> SetLowsideConfigValidity(string configurationId, bool valid, CancellationToken cancellationToken = default);

    /// <summary>
    /// All configurations ordered by storage name; invalid ones only when <paramref name="includeInvalid"/>.
    /// </summary>
    Task<IEnumerable<LowsideConfiguration>> GetAllLowsideConfigs(bool includeInvalid = true, CancellationToken cancellationToken = default);
}
