using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Dtos.Jobs;

/// <summary>
/// Response to a bulk delete; both lists default to empty, so a request that deletes nothing still
/// yields non-null collections.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed class DeleteJobsResponseDto : RpcResponse
{
    /// <summary>Ids of the Job rows actually deleted. Empty when nothing was deletable.</summary>
    public IReadOnlyList<string> DeletedJobIds { get; init; } = [];

    /// <summary>
    /// Ids that were requested but could not be deleted (PROCESSING, unknown id, etc.).
    /// Reported back so Central can surface a per-row error in the UI.
    /// </summary>
    public IReadOnlyList<string> FailedJobIds { get; init; } = [];
}
