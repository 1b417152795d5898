using Mddso.Common.Models;
using Mddso.Common.Models.HighSide;

namespace Mddso.Common.Services.Classes;

/// <summary>
/// Highside store of lowside storages announced by the peer and not mapped yet.
/// </summary>
public interface ICrossDomainNotificationService
{
    /// <summary>
    /// All notifications, newest first.
    /// </summary>
    Task<IEnumerable<CrossDomainNotification>> GetAll(CancellationToken cancellationToken = default);

    Task<CrossDomainNotification?> GetById(string notificationId, CancellationToken cancellationToken = default);

    /// <summary>
    /// False when no notification has that id.
    /// </summary>
    Task<bool> Delete(string notificationId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Removes every notification of a lowside storage name; returns how many were removed.
    /// </summary>
    Task<int> DeleteNotificationsForStorage(string storageName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Records that the lowside storage was added: creates its notification, or refreshes the
    /// existing one (protocol, received time, not acknowledged).
    /// </summary>
    Task<CrossDomainNotification> UpsertPendingNotification(string storageName, ProtocolType protocolType, CancellationToken cancellationToken = default);
}
