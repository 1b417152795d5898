namespace Mddso.Common.Models;

/// <summary>
/// For a blocked binary: keep it, copy it, and delete its package as the remediations say.
/// </summary>
public sealed record BinaryBlockedActions(bool Keep, CopyRemediation Copy, PackageDeleteRemediation PackageDelete);
