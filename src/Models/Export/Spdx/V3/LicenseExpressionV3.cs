using System.Text.Json.Serialization;

namespace Jalridex.Mddso.Api.Models.Export.Spdx.V3;

/// <summary>
/// An SPDX 3 licence expression such as "MIT OR Apache-2.0".
/// </summary>
public record LicenseExpressionV3 : SbomElementV3
{
    public override string Type => "simplelicensing_LicenseExpression";

    [JsonPropertyName("simplelicensing_licenseExpression")]
    public required string LicenseExpression { get; init; }
}
