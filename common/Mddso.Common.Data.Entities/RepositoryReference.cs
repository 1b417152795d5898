namespace Mddso.Common.Data.Entities;

/// <summary>
/// Where a package was seen: the scan, storage and repository that contained it.
/// </summary>
public class RepositoryReference
{
    public string? ScanId { get; set; }

    public string? StorageId { get; set; }

    public string? RepositoryId { get; set; }

    public string? RepositoryName { get; set; }

    public string? Reference { get; set; }

    public DateTime? LastSeen { get; set; }
}
