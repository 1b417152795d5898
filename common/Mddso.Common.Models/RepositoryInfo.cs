namespace Mddso.Common.Models;

/// <summary>
/// A repository of a scan source; ReferencesToScan names the branches/tags to scan (null or empty:
/// the default reference).
/// </summary>
public sealed class RepositoryInfo
{
    public string RepositoryId { get; set; } = string.Empty;

    public string? RepositoryName { get; set; }

    public IEnumerable<string>? ReferencesToScan { get; set; }
}
