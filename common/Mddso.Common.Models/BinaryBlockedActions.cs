namespace Mddso.Common.Models;

/// <summary>
/// What happens to a blocked binary: kept, copied by <see cref="Copy"/>, and its package version
/// deleted by <see cref="PackageDelete"/>.
/// </summary>
public sealed record BinaryBlockedActions(bool Keep, CopyRemediation Copy, PackageDeleteRemediation PackageDelete);
