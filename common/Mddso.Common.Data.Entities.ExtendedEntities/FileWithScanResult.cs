using jalridex.mdss.core.infrastructure;
using Mddso.Common.Models;

namespace Mddso.Common.Data.Entities.ExtendedEntities;

/// <summary>
/// A file of a scan with the scanning engine's result for it (null until scanned).
/// </summary>
[Serializable]
public class FileWithScanResult : FileBase
{
    /// <summary>
    /// The engine's id of the result (its data id), null until scanned.
    /// </summary>
    public string? ScanResultId { get; set; }

    public CoreScanResultRest? CoreResult { get; set; }
}
