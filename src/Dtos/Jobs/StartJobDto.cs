using Jalridex.Mddso.Api.Enums;
using jalridex.mdcs.common;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Jalridex.Mddso.Api.Dtos.Jobs;

/// <summary>
/// Represents a dataflow job start request
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed record StartJobDto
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
    /// As of Dataflow version 26.02, the workflow id is per source.
    /// Therefore when scanning multiple sources, the workflow id should only be specified for those sources
    /// that you want to be affected by it. And empty workflow id will use the default one.
    /// </summary>
    public string? WorkflowId { get; init; }

    /// <summary>
    /// Reference selection mode for the job.
    /// </summary>
    [JsonConverter(typeof(NullableReferenceSelectionModeConverter))]
    public ReferenceSelectionMode? ReferenceSelectionMode { get; init; }

    /// <summary>
    /// Targets (sources) as proto <see cref="JobTargetDto"/>
    /// </summary>
    public required IReadOnlyList<JobTargetDto> Targets { get; init; }
}
