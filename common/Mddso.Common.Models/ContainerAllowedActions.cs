namespace Mddso.Common.Models;

/// <summary>
/// What happens to an allowed container or archive: kept, and copied by <see cref="Copy"/>.
/// </summary>
public sealed record ContainerAllowedActions(bool Keep, CopyRemediation Copy);
