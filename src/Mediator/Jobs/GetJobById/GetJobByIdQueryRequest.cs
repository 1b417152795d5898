/*
 * MediatR query carrying the id of a job, either a scan or a schedule.
 */
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Jobs.GetJobById;

public sealed class GetJobByIdQueryRequest : IRequest<GetJobByIdQueryResponse>
{
	public required string JobId { get; init; }
}
