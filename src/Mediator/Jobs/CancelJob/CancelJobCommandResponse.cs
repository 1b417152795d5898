/*
 * Adds the job id, trigger type and status text; Status stays null on failures and is Cancelling
 * or Cancelled on success.
 */
using Jalridex.Mddso.Api.Dtos.Jobs;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.Jobs.CancelJob;

public sealed class CancelJobCommandResponse : HandlerResponse
{
    public string? JobId { get; init; }

    public JobTriggerType TriggerType { get; init; }

    public string? Status { get; init; }
}
