namespace Mddso.Common.Models;

/// <summary>
/// The engine's data-loss-prevention findings ("dlp_info"): hits grouped by the engine's rule key
/// (credit_card_*, ssn_*, ...). CategoryCounts is not sent by the engine; the API fills it from Hits.
/// </summary>
public class DlpInfo
{
    public Dictionary<string, DlpInfoHit>? Hits { get; set; }

    public int? Verdict { get; set; }

    public DlpCategoryCounts? CategoryCounts { get; set; }

    /// <summary>
    /// Number of hit entries over all rules.
    /// </summary>
    public int TotalHits() => this.Hits?.Values.Sum(h => h?.Hits?.Count ?? 0) ?? 0;
}
