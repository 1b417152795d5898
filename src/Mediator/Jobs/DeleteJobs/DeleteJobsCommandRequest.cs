/*
 * MediatR request carrying the job ids to delete and the acting user for DeleteJobsCommandHandler.
 */
using MediatR;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.Jobs.DeleteJobs;

public sealed class DeleteJobsCommandRequest : IRequest<DeleteJobsCommandResponse>
{
    public required IReadOnlyList<string> JobIds { get; init; }
    public required UserInfo UserInfo { get; init; }
}
