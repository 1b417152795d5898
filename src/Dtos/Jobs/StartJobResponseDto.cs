/*
 * Carries the reply to an on-demand job start: created job ids, trigger type, priority and enabled
 * repositories, added to the shared RPC response fields.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Dtos.Jobs;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed class StartJobResponseDto : RpcResponse
{
    /// <summary>
    /// Defaults to an empty list, so it is never null when unset.
    /// </summary>
    public IReadOnlyList<string> JobIds { get; init; } = [];

    public required JobTriggerType TriggerType { get; init; }

    public required MessagePriority Priority { get; init; }

    /// <summary>
    /// Repositories enabled for this on-demand sync.
    /// </summary>
    public required IReadOnlyList<string> EnabledRepositories { get; init; }
}
