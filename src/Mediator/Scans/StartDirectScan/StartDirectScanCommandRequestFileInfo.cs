namespace Jalridex.Mddso.Api.Mediator.Scans.StartDirectScan;

/// <summary>
/// Information about the file being uploaded.
/// </summary>
public class StartDirectScanCommandRequestFileInfo
{
    /// <summary>
    /// Gets the name of the file being uploaded.
    /// </summary>
    public required string FileName { get; init; }
    /// <summary>
    /// Gets the size of the file being uploaded.
    /// </summary>
    public required long FileSize { get; init; }
    /// <summary>
    /// Gets the stream of the file being uploaded.
    /// </summary>
    public required Stream Stream { get; init; }
}
