/*
 * Adds the masked connection, which stays unset when the lookup finds nothing.
 */
namespace Jalridex.Mddso.Api.Mediator.Jira.GetJiraConnection;

public class GetJiraConnectionByIdQueryResponse : HandlerResponse
{
    public global::Mddso.Common.Data.Entities.Jira Jira { get; init; }
}
