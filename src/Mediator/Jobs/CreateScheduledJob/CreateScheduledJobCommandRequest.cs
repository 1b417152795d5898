/*
 * Carries the required scheduled-job settings and the caller's UserInfo, both of which must be set
 * when the request is constructed.
 */
using MediatR;
using Jalridex.Mddso.Api.Dtos.Jobs;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.Jobs.CreateScheduledJob;

public sealed class CreateScheduledJobCommandRequest : IRequest<CreateScheduledJobCommandResponse>
{
    public required CreateScheduledJobDto Dto { get; init; }

    public required UserInfo UserInfo { get; init; }
}
