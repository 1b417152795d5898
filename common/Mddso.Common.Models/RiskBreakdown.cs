namespace Mddso.Common.Models;

/// <summary>
/// How a scan's risk score was reached.
/// </summary>
public class RiskBreakdown
{
    public int Floor { get; set; }

    public string FloorReason { get; set; } = string.Empty;

    public Dictionary<string, decimal> Extras { get; set; } = [];

    public int FinalScore { get; set; }
}
