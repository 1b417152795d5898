namespace Mddso.Common.Data.Entities;

/// <summary>
/// Where a package was seen: the connection (storage name; "DefaultStorage" for files scanned directly),
/// repository and reference, with the scans that found it there and when it was last scanned.
/// </summary>
public class RepositoryReference
{
    /// <summary>
    /// Name of the storage connection the scan read from.
    /// </summary>
    public string? Connection { get; set; }

    /// <summary>
    /// Name of the repository (or the scan target when there is none).
    /// </summary>
    public string? Repository { get; set; }

    public string? Reference { get; set; }

    public string? StorageId { get; set; }

    public string? RepositoryId { get; set; }

    /// <summary>
    /// The scans that found the package here, oldest first, without repeats.
    /// </summary>
    public List<string> ScanIds { get; set; } = [];

    /// <summary>
    /// When the latest of those scans started.
    /// </summary>
    public DateTime Scanned { get; set; }
}
