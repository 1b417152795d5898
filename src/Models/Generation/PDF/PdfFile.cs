using Mddso.Common.Models;

namespace Jalridex.Mddso.Api.Models.Generation.PDF;

/// <summary>
/// One row of the files table of the overview PDF report.
/// </summary>
public sealed class PdfFile
{
    public required string Name { get; init; }

    public required string ThreatsMessage { get; init; }

    public required string SecretsMessage { get; init; }

    public bool IsBlocked { get; init; }

    public string? Hash { get; init; }

    /// <summary>
    /// Address of the file's report in the product.
    /// </summary>
    public required string Link { get; init; }

    /// <summary>
    /// Ids of the blocked licences found in the file.
    /// </summary>
    public List<string> LicenseRisk { get; init; } = [];

    public VulnerabilityCountsRest? VulnerabilityCounts { get; init; }
}
