using Mddso.Common.Data.Entities;
using Mddso.Common.Models;

namespace Mddso.Common.Models.HighSide;

/// <summary>
/// A lowside storage announced by the lowside peer that has no highside mapping yet (table
/// <c>cross_domain_notifications</c>, at most one per lowside storage name). It stays listed until
/// an administrator maps it or deletes it.
/// </summary>
public class CrossDomainNotification
{
    public string Id { get; set; } = Guid.CreateVersion7().ToString();

    /// <summary>
    /// Name of the storage on the lowside.
    /// </summary>
    public string StorageName { get; set; } = string.Empty;

    public ProtocolType ProtocolType { get; set; }

    public NotificationChangeType ChangeType { get; set; }

    /// <summary>
    /// When the last notice for this storage arrived (UTC).
    /// </summary>
    public DateTime ReceivedAt { get; set; } = DateTime.UtcNow;

    public bool Acknowledged { get; set; }

    public string? TenantId { get; set; }
}
