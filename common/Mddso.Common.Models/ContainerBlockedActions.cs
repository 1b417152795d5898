namespace Mddso.Common.Models;

/// <summary>
/// What happens to a blocked container or archive: kept, and copied by <see cref="Copy"/>.
/// </summary>
public sealed record ContainerBlockedActions(bool Keep, CopyRemediation Copy);
