namespace Mddso.Common.Data.Entities;

/// <summary>
/// A scan configuration (the scanning engine's rules and user agent a scan uses in a pool), table
/// <c>scan_configurations</c>, kept by the workflow manager. ScanProcessFlow holds the flow's name.
/// </summary>
public class ScanConfigurationEntry
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public string Name { get; set; } = string.Empty;

    public string ScanPoolId { get; set; } = string.Empty;

    public List<string> Rules { get; set; } = [];

    public string? UserAgent { get; set; }

    public string? FailOverScanPoolId { get; set; }

    public string ScanProcessFlow { get; set; } = string.Empty;

    public bool IsIdentityScanningEnabled { get; set; }

    public int ScanIntervalDays { get; set; }

    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
}
