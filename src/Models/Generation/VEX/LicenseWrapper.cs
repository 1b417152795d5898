using System.Text.Json.Serialization;

namespace Jalridex.Mddso.Api.Models.Generation.VEX;

/// <summary>
/// One entry of a component's CycloneDX "licenses" list.
/// </summary>
public sealed class LicenseWrapper
{
    [JsonPropertyName("license")]
    public VexLicense? License { get; init; }
}
