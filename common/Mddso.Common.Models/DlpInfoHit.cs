namespace Mddso.Common.Models;

/// <summary>
/// The hits of one DLP rule.
/// </summary>
public class DlpInfoHit
{
    public string? DisplayName { get; set; }

    public List<HitEntry>? Hits { get; set; }
}
