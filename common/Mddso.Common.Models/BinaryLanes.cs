namespace Mddso.Common.Models;

/// <summary>
/// Actions for allowed and for blocked binaries.
/// </summary>
public sealed record BinaryLanes(BinaryAllowedActions Allowed, BinaryBlockedActions Blocked);
