using jalridex.mdss.database.common;

namespace Mddso.Common.Data.Entities;

/// <summary>
/// One remediation action taken on a file for one scan completion of it (table object_remediation_actions).
/// </summary>
public class FileRemediationAction
{
    public string Id { get; set; } = string.Empty;

    public string FileId { get; set; } = string.Empty;

    /// <summary>
    /// The files."ScanCompletedTime" this action belongs to; actions of older completions do not count.
    /// </summary>
    public DateTime FileScanCompletedTime { get; set; }

    public string ActionName { get; set; } = string.Empty;

    public ObjectActionState ObjectActionState { get; set; }

    public string? ErrorMessage { get; set; }

    public DateTime LastUpdated { get; set; } = DateTime.UtcNow;
}
