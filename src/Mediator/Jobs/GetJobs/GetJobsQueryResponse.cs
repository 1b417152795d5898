/*
 * Page defaults to an empty JobsPageDto, which the error response leaves in place.
 */
using Jalridex.Mddso.Api.Dtos.Jobs;

namespace Jalridex.Mddso.Api.Mediator.Jobs.GetJobs;

public sealed class GetJobsQueryResponse : HandlerResponse
{
	public JobsPageDto Page { get; init; } = new();
}
