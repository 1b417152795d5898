namespace Mddso.Common.Models;

/// <summary>
/// The engine's software-bill-of-materials findings ("sbom_info"): the report of packages found and the
/// verdict with vulnerability counts.
/// </summary>
public class SbomInfo
{
    public OverviewReport? OverviewReport { get; set; }

    public SbomFinalVerdict? FinalVerdict { get; set; }
}
