namespace Mddso.Common.Models;

/// <summary>
/// Actions for allowed and for blocked container/compressed files.
/// </summary>
public sealed record ContainerLanes(ContainerAllowedActions Allowed, ContainerBlockedActions Blocked);
