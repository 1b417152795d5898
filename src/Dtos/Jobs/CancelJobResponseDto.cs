using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Dtos.Jobs;

/// <summary>
/// Response to cancelling a job or schedule; all three members are required, so no instance exists
/// without them.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed class CancelJobResponseDto : RpcResponse
{
    /// <summary>
    /// The job that was cancelled. May differ from the requested id when
    /// the request was repo-keyed.
    /// </summary>
    public required string JobId { get; init; }

    /// <summary>Original trigger type of the matching job or schedule.</summary>
    public required JobTriggerType TriggerType { get; init; }

    /// <summary>"cancelling" or "disabling" — describes what the API did so Central can show the right copy.</summary>
    public required string Status { get; init; }
}
