/*
 * MediatR request wrapping the paging, sorting and filter options for the job list.
 */
using MediatR;
using Jalridex.Mddso.Api.Dtos.Jobs;

namespace Jalridex.Mddso.Api.Mediator.Jobs.GetJobs;

public sealed class GetJobsQueryRequest : IRequest<GetJobsQueryResponse>
{
	public required GetJobsQueryDto Query { get; init; }
}
