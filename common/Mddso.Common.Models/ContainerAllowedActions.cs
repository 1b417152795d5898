namespace Mddso.Common.Models;

/// <summary>
/// For an allowed container file: keep it, and copy it as the copy remediation says.
/// </summary>
public sealed record ContainerAllowedActions(bool Keep, CopyRemediation Copy);
