namespace Mddso.Common.Data.Entities.ExtendedEntities;

/// <summary>
/// A top-level file with its scan result and, when it is an archive, the files extracted from it
/// that have a result.
/// </summary>
[Serializable]
public class ArchiveFileWithScanResult : FileWithScanResult
{
    public List<FileWithScanResult>? ExtractedFiles { get; set; }
}
