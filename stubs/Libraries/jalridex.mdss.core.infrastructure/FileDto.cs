// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// A scanned file as cached by the file cache.
/// </summary>
[Serializable]
public class FileDto
{
    public string Id { get; set; }
    public string? ScanId { get; set; }
    public string? FileName { get; set; }
}
