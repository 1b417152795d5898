using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Models.Labels;

/// <summary>
/// Body of the add and update global label key requests.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
[Serializable]
public sealed record GlobalLabelKeyRequest
{
    /// <summary>
    /// Key name, unique among the global label keys.
    /// </summary>
    [Required(AllowEmptyStrings = false)]
    public required string Name { get; init; }

    public string? Description { get; init; }

    /// <summary>
    /// One of "Text", "Date", "Dropdown" (any case).
    /// </summary>
    [Required(AllowEmptyStrings = false)]
    public required string ValueType { get; init; }

    /// <summary>
    /// Choices offered for a "Dropdown" key.
    /// </summary>
    public List<string>? Options { get; init; }
}
