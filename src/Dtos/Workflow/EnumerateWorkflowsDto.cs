/*
 * Holds one page of workflow DTOs with an optional overall count, both set once at initialization.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Dtos.Workflow;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public class EnumerateWorkflowsDto
{
    public IEnumerable<WorkflowDto>? Entries { get; init; }
    public long? TotalCount { get; init; }
}
