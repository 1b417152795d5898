namespace Mddso.Common.Models;

/// <summary>
/// What happens to an allowed binary: kept, and copied by <see cref="Copy"/>.
/// </summary>
public sealed record BinaryAllowedActions(bool Keep, CopyRemediation Copy);
