namespace Mddso.Common.Models;

/// <summary>
/// Actions for allowed and for blocked containers and archives.
/// </summary>
public sealed record ContainerLanes(ContainerAllowedActions Allowed, ContainerBlockedActions Blocked);
