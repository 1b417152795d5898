using System.Text.Json.Serialization;

namespace Jalridex.Mddso.Api.Models.Export.Spdx.V3;

/// <summary>
/// An SPDX 3 software package: name, version, package URL, supplier, release time and purpose.
/// </summary>
public record PackageV3 : SbomElementV3
{
    public override string Type => "software_Package";

    [JsonPropertyName("software_packageUrl")]
    public string? PackageUrl { get; init; }

    [JsonPropertyName("software_packageVersion")]
    public string? PackageVersion { get; init; }

    /// <summary>
    /// SPDX id of the supplying agent.
    /// </summary>
    public string? SuppliedBy { get; init; }

    public DateTime? ReleaseTime { get; init; }

    [JsonPropertyName("software_primaryPurpose")]
    public SoftwarePurposeV3? PrimaryPurpose { get; init; }
}
