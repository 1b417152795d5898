/*
 * Delete outcome, listing which requested job ids were deleted and which failed; both lists
 * default to empty.
 */
namespace Jalridex.Mddso.Api.Mediator.Jobs.DeleteJobs;

public sealed class DeleteJobsCommandResponse : HandlerResponse
{
    public IReadOnlyList<string> DeletedJobIds { get; init; } = [];

    public IReadOnlyList<string> FailedJobIds { get; init; } = [];

}
