namespace Mddso.Common.Data.Entities.ExtendedEntities;

/// <summary>
/// A file extracted from an archive, as the scan statistics need it: its vulnerabilities (null when it
/// has no scan result).
/// </summary>
public class FileStatisticsExtractedFile
{
    public string Id { get; set; } = string.Empty;

    public List<FileStatisticsVulnerability>? Vulnerabilities { get; set; }
}
