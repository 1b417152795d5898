using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Dtos.Jobs;

/// <summary>
/// Response to creating scheduled jobs; TriggerType has no setter, so it cannot be changed by
/// initializers.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed class CreateScheduledJobResponseDto : RpcResponse
{
    /// <summary>IDs of created Job rows (one per scheduled repo). Empty on error.</summary>
    public IReadOnlyList<string> JobIds { get; init; } = [];

    /// <summary>Always JobTriggerType.Scheduled. Mirrors StartJobResponseDto's TriggerType for parity.</summary>
    public JobTriggerType TriggerType { get; }
        = JobTriggerType.Scheduled;

    /// <summary>
    /// Required, unlike the list members, which default to empty rather than null.
    /// </summary>
    public required MessagePriority Priority { get; init; }

    /// <summary>Repositories skipped because the same schedule is already running.</summary>
    public IReadOnlyList<string> FailedRepositories { get; init; } = [];

    /// <summary>Earliest next run across enabled repos; null when nothing is enabled.</summary>
    public DateTime? NextRunTime { get; init; }
}
