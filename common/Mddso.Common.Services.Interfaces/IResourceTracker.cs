namespace Mddso.Common.Services.Interfaces;

/// <summary>
/// Remembers files and folders staged on disk for a scan and deletes them once the scan is over.
/// The list is kept in the database, so any replica can clean up after a restart.
/// </summary>
public interface IResourceTracker
{
    /// <summary>
    /// Deletes <paramref name="path"/> (a file) when the scan is over.
    /// </summary>
    void TrackFile(string scanId, string path);

    /// <summary>
    /// Deletes <paramref name="path"/> (a folder, with its content) when the scan is over.
    /// </summary>
    void TrackFolder(string scanId, string path);

    /// <summary>
    /// Deletes everything tracked for the scan now and forgets it.
    /// </summary>
    Task Remove(string scanId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes what is tracked for scans that have ended (completed, failed, aborted or stopped) and
    /// for scans that never appeared in the scans table within a day; returns the number of scans
    /// cleaned up.
    /// </summary>
    Task<int> CleanupLeftovers(CancellationToken cancellationToken = default);
}
