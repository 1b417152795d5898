/*
 * Response for a single job; Job is set only on the two success paths.
 */
using Jalridex.Mddso.Api.Dtos.Jobs;

namespace Jalridex.Mddso.Api.Mediator.Jobs.GetJobById;

public sealed class GetJobByIdQueryResponse : HandlerResponse
{
	public JobDto? Job { get; init; }
}
