namespace Mddso.Common.Models;

/// <summary>
/// For a blocked container file: keep it, and copy it as the copy remediation says.
/// </summary>
public sealed record ContainerBlockedActions(bool Keep, CopyRemediation Copy);
