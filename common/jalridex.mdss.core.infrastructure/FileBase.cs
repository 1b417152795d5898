// Stand-in for the maker's file base type (jalridex.mdss.core.infrastructure). It lives in common, not in
// stubs/Libraries, because its ProcessingState is this product's Mddso.Common.Models.ProcessingState (a
// maker type needing a product type would make a reference cycle).
using Mddso.Common.Models;

namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// What every file view of a scan shares: identity, place, content facts and processing state.
/// </summary>
[Serializable]
public class FileBase
{
    public string Id { get; set; } = string.Empty;

    public string ScanId { get; set; } = string.Empty;

    /// <summary>
    /// The archive this file was extracted from, null for a top-level file.
    /// </summary>
    public string? ParentId { get; set; }

    public string? Name { get; set; }

    public string? Path { get; set; }

    public string? Hash { get; set; }

    public long? Size { get; set; }

    public bool? IsArchive { get; set; }

    public ProcessingState ProcessingState { get; set; }

    /// <summary>
    /// When scanning of the file started; DateTime.MaxValue for a file indexed but not scanned.
    /// </summary>
    public DateTime? StartTime { get; set; }
}
