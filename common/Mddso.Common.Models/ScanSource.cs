namespace Mddso.Common.Models;

/// <summary>
/// A connection (service) and the repositories of it a scheduled job scans.
/// </summary>
public sealed class ScanSource
{
    public string ServiceId { get; set; } = string.Empty;

    public IEnumerable<RepositoryInfo> Repositories { get; set; } = [];
}
