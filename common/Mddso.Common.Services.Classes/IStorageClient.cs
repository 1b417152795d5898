using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Services.Classes;

/// <summary>
/// Reads storages (connections) from the storage service.
/// </summary>
public interface IStorageClient
{
    /// <summary>
    /// The storage with this id, or null when there is none.
    /// </summary>
    Task<NewStorage?> GetStorageInfo(string storageId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Every storage, or null when the storage service could not be asked.
    /// </summary>
    Task<IEnumerable<GenericStorage?>?> GetStoragesInfo(CancellationToken cancellationToken = default);

    /// <summary>
    /// The credentials (JSON text) of the storage's account, or null when there are none.
    /// </summary>
    Task<string?> GetStorageCredentials(string storageId, CancellationToken cancellationToken = default);
}
