namespace Mddso.Common.Data.Entities;

/// <summary>
/// A scan instance (a scanning engine's REST address in a scan pool), table <c>scan_instances</c>,
/// kept by the workflow manager. ScanInstanceType holds the name of the instance's kind.
/// </summary>
public class ScanInstance
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public string ScanPoolId { get; set; } = string.Empty;

    public string Url { get; set; } = string.Empty;

    public string? ApiKey { get; set; }

    public TimeSpan Timeout { get; set; }

    public string ScanInstanceType { get; set; } = string.Empty;

    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
}
