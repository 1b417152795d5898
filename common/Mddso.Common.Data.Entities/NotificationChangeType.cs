namespace Mddso.Common.Data.Entities;

/// <summary>
/// What a pending cross-domain notification announces about a lowside storage.
/// </summary>
public enum NotificationChangeType
{
    Added = 0,
    Updated = 1,
    Deleted = 2,
    Moved = 3
}
