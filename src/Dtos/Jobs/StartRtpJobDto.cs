using jalridex.mdcs.common;
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Dtos.Jobs;

/// <summary>
/// Represents a dataflow job start request for the Real Time Protection module
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed record StartRtpJobDto
{
    /// <summary>
    /// Job name/description
    /// </summary>
    public string? Name { get; init; }

    /// <summary>
    /// Job scheduling priority. The job priority is only considered if the Dataflow priority job queue feature
    /// has been enabled. Otherwise the jobs are simply put in a regular FIFO queue waiting for being scheduled.
    /// </summary>
    public MessagePriority? Priority { get; init; }

    /// <summary>
    /// Workflow branch to use with this dataflow job. 
    /// If empty, the default workflow will be used.
    /// As of Dataflow version 26.02, the workflow id is per job.
    /// </summary>
    public string? WorkflowId { get; init; }

    /// <summary>
    /// Targets (sources) as proto <see cref="JobTargetDto"/>
    /// </summary>
    public required IReadOnlyList<JobTargetDto> Targets { get; init; }
}
