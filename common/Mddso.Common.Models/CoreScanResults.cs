namespace Mddso.Common.Models;

/// <summary>
/// The engine's multi-scanning verdict of a file ("scan_results"). ScanAllResultI is the engine's overall
/// result code (0 no threat, 1 infected, 2 suspicious, ...), ScanAllResultA its text.
/// </summary>
public class CoreScanResults
{
    public int ScanAllResultI { get; set; }

    public string? ScanAllResultA { get; set; }

    public int? TotalAvs { get; set; }

    public int? TotalDetectedAvs { get; set; }

    public int? ProgressPercentage { get; set; }
}
