namespace Jalridex.Mddso.Api.Configuration;

/// <summary>
/// Configuration options for the stuck-file recovery background service.
/// </summary>
public class StuckFileRecoveryOptions
{
    /// <summary>
    /// Configuration section these options bind from; renaming it silently leaves every setting at
    /// its default.
    /// </summary>
    public const string SectionName = "StuckFileRecovery";

    /// <summary>
    /// Defaults match the property initialisers below, so a missing section still gives a working
    /// 15-minute sweep, 1-hour running threshold and 15-minute quiet period.
    /// </summary>
    private const int DefaultSweepIntervalMinutes = 15;
    private const int DefaultScanRunningThresholdHours = 1;
    private const int DefaultFileQuietPeriodMinutes = 15;

    /// <summary>
    /// Whether the background service is enabled.
    /// </summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// How often the background service checks for stuck files.
    /// </summary>
    public TimeSpan SweepInterval { get; set; } = TimeSpan.FromMinutes(DefaultSweepIntervalMinutes);

    /// <summary>
    /// How long a scan must be in Running state before its submitted-but-undelivered files
    /// are considered stuck (e.g. Redis was down when the scan completed).
    /// </summary>
    public TimeSpan ScanRunningThreshold { get; set; } = TimeSpan.FromHours(DefaultScanRunningThresholdHours);

    /// <summary>
    /// How long a file must be inactive before being considered stuck.
    /// Acts as a safety net for any stuck file regardless of cause (webhook failures, abandoned scans, etc.).
    /// </summary>
    public TimeSpan FileQuietPeriod { get; set; } = TimeSpan.FromMinutes(DefaultFileQuietPeriodMinutes);
}
