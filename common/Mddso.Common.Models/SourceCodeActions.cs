namespace Mddso.Common.Models;

/// <summary>
/// Keep the file, or remove it; SoftDelete moves it to a deleted-records location instead of deleting it.
/// </summary>
public sealed record SourceCodeActions(bool Keep, bool SoftDelete);
