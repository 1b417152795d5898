using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Dtos.Project;

/// <summary>
/// Body of a project creation: its name and, optionally, the workflows and storages to attach.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed record CreateProjectDto
{
    [Required]
    [MaxLength(50)]
    public required string Name { get; init; }

    /// <summary>
    /// Workflows to attach; null or empty attaches none.
    /// </summary>
    public IEnumerable<string>? WorkflowIds { get; init; }

    /// <summary>
    /// Storages to attach; null or empty attaches none.
    /// </summary>
    public IEnumerable<string>? StorageIds { get; init; }
}
