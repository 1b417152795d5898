namespace Jalridex.Mddso.Api.Models.Export.Spdx.V3;

/// <summary>
/// The SPDX 3 software SBOM: the elements it contains and its root element (the first package).
/// </summary>
public record SbomV3 : SbomElementV3
{
    public override string Type => "software_Sbom";

    public required List<string> Element { get; init; }

    public required List<string> RootElement { get; init; }
}
