namespace Mddso.Common.Models;

/// <summary>
/// For an allowed binary: keep it, and copy it as the copy remediation says.
/// </summary>
public sealed record BinaryAllowedActions(bool Keep, CopyRemediation Copy);
