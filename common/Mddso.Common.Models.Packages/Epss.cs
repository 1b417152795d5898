namespace Mddso.Common.Models.Packages;

/// <summary>
/// Exploit Prediction Scoring System values of a CVE: probability of exploitation and its percentile (0..1).
/// </summary>
public class Epss
{
    public double? Score { get; set; }

    public double? Percentile { get; set; }

    public string? Date { get; set; }
}
