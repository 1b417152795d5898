/*
 * Adds the copied connection entries, with masked keys, to the common result fields.
 */
namespace Jalridex.Mddso.Api.Mediator.Jira.GetAllJiraConnections;

public class GetAllJiraConnectionsQueryResponse : HandlerResponse
{
    public IEnumerable<global::Mddso.Common.Data.Entities.Jira> JiraEntries { get; init; }
}
