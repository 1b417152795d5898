namespace Mddso.Common.Data.Entities.ExtendedEntities;

/// <summary>
/// What the end-of-scan statistics read of one top-level file of a scan: its outcome, its own verdicts and
/// vulnerabilities, and the vulnerabilities of the files extracted from it.
/// </summary>
public class FileStatisticsProjection
{
    /// <summary>
    /// <see cref="ProcessingState"/> of a file not finished yet (pending or being scanned).
    /// </summary>
    public const int Unfinished = 0;

    /// <summary>
    /// <see cref="ProcessingState"/> of a file whose scan or remediation failed.
    /// </summary>
    public const int Failed = 1;

    /// <summary>
    /// <see cref="ProcessingState"/> of a file scanned to the end (clean or with findings).
    /// </summary>
    public const int Completed = 2;

    /// <summary>
    /// <see cref="ProcessingState"/> of a file whose scan was stopped or cancelled.
    /// </summary>
    public const int Stopped = 3;

    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// The file's outcome: <see cref="Unfinished"/>, <see cref="Failed"/>, <see cref="Completed"/> or
    /// <see cref="Stopped"/>.
    /// </summary>
    public int ProcessingState { get; set; }

    public bool HasCoreResult { get; set; }

    public bool IsMalware { get; set; }

    public bool HasSecrets { get; set; }

    /// <summary>
    /// The vulnerabilities of the file's own result (empty without a result).
    /// </summary>
    public List<FileStatisticsVulnerability> Vulnerabilities { get; set; } = [];

    public List<FileStatisticsExtractedFile> ExtractedFiles { get; set; } = [];
}
