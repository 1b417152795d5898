using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Dtos.Project;

/// <summary>
/// A project with the ids of the workflows and storages attached to it.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed record ProjectDto
{
    public required string Id { get; init; }

    public required string Name { get; init; }

    public IEnumerable<string> WorkflowIds { get; init; } = [];

    public IEnumerable<string> StorageIds { get; init; } = [];
}
