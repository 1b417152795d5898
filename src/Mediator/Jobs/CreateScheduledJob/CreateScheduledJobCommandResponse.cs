/*
 * Adds the created job ids, priority, trigger type, next run time and failed repositories to the
 * common result fields; both lists default to empty arrays rather than null, and the trigger type
 * defaults to Scheduled.
 */
using Jalridex.Mddso.Api.Dtos.Jobs;
using jalridex.mdcs.common;

namespace Jalridex.Mddso.Api.Mediator.Jobs.CreateScheduledJob;

public sealed class CreateScheduledJobCommandResponse : HandlerResponse
{
    public IReadOnlyList<string> JobIds { get; init; } = Array.Empty<string>();

    public MessagePriority Priority { get; init; }

    public JobTriggerType TriggerType { get; init; } = JobTriggerType.Scheduled;

    public DateTime? NextRunTime { get; init; }

    public IReadOnlyList<string> FailedRepositories { get; init; } = Array.Empty<string>();
}
