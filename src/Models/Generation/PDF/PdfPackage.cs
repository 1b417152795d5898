namespace Jalridex.Mddso.Api.Models.Generation.PDF;

/// <summary>
/// One package of the SBOM PDF report, with its link in the product and its labels as
/// "key: value" texts.
/// </summary>
public sealed class PdfPackage
{
    public required global::Mddso.Common.Data.Entities.Package Package { get; init; }

    public required string Link { get; init; }

    public List<string> CustomLabels { get; init; } = [];
}
