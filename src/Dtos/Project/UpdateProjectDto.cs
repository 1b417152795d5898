/*
 * Request body for updating a project that carries only a name.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Dtos.Project;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed record UpdateProjectDto
{
    /// <summary>
    /// There is no Required attribute, so a null name passes validation.
    /// </summary>
    [MaxLength(50)]
    public string Name { get; init; }
}
