namespace Mddso.Common.Models;

/// <summary>
/// What happens to a source-code item: kept in place, and/or soft-deleted instead of deleted.
/// </summary>
public sealed record SourceCodeActions(bool Keep, bool SoftDelete);
