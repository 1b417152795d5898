using System.Text.Json.Serialization;

namespace Jalridex.Mddso.Api.Models.Export.Spdx.V3;

/// <summary>
/// An SPDX 3 licence text that is not on the SPDX licence list.
/// </summary>
public record SimpleLicensingTextV3 : SbomElementV3
{
    public override string Type => "simplelicensing_SimpleLicensingText";

    [JsonPropertyName("simplelicensing_licenseText")]
    public required string LicenseText { get; init; }
}
