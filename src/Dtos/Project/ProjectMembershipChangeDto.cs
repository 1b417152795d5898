/*
 * Request body listing the string ids for a project membership change, checked by data-annotation
 * validation.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Dtos.Project;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed record ProjectMembershipChangeDto
{
    /// <summary>
    /// Validation fails when the list is missing or empty.
    /// </summary>
    [Required]
    [MinLength(1)]
    public required IEnumerable<string> Ids { get; init; }
}
