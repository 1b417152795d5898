using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Jalridex.Mddso.Api.Dtos.MdCore;

/// <summary>
/// A scan rule as listed by a scan instance's <c>file/rules</c> endpoint, which gives names only.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
[Serializable]
public sealed record MdCoreRuleWithNameDto
{
    [JsonPropertyName("name")]
    public string Name { get; init; } = string.Empty;
}
