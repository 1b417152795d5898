using System.Text.Json.Serialization;

namespace Jalridex.Mddso.Api.Models.Export.Spdx.V3;

/// <summary>
/// Base of the SPDX 3 licence elements: a licence with its full text.
/// </summary>
public abstract record LicenseV3 : SbomElementV3
{
    [JsonPropertyName("simplelicensing_licenseText")]
    public string? LicenseText { get; init; }
}
