using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Models.Labels;

/// <summary>
/// Body of the update package label request; the key comes from the route.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
[Serializable]
public sealed record UpdateLabelRequest
{
    [Required]
    public required string Value { get; init; }

    /// <summary>
    /// Null keeps the value type configured for the key.
    /// </summary>
    public string? ValueType { get; init; }
}
