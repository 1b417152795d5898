using jalridex.mdcs.common;
using Jalridex.Mddso.Api.Dtos.Jobs;

namespace Jalridex.Mddso.Api.Mediator.Jobs.StartRtpJob;

/// <summary>
/// Represents the result of the start RTP job operation.
/// </summary>
public sealed class StartRtpJobCommandResponse : HandlerResponse
{
    public MessagePriority Priority { get; init; }
    /// <summary>
    /// Empty by default so that error responses never return null collections.
    /// </summary>
    public IReadOnlyList<string> JobIds { get; init; } = [];
    public IReadOnlyList<string> EnabledRepositories { get; init; } = [];
    /// <summary>
    /// Defaults to RealTime, and the handler also sets it explicitly on every response.
    /// </summary>
    public JobTriggerType TriggerType { get; init; } = JobTriggerType.RealTime;
}
