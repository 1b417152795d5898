/*
 * Adds the required connection id to the common handler result fields.
 */
namespace Jalridex.Mddso.Api.Mediator.Jira.DeleteJiraConnection;

public class DeleteJiraConnectionByIdCommandResponse : HandlerResponse
{
    public required string JiraId { get; init; }
}
