/*
 * Carries the required id of the Jira connection that the delete handler removes.
 */
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Jira.DeleteJiraConnection;

public class DeleteJiraConnectionByIdCommandRequest : IRequest<DeleteJiraConnectionByIdCommandResponse>
{
    public required string JiraId { get; init; }
}
