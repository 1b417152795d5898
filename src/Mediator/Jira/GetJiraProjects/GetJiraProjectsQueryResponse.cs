/*
 * Adds the fetched projects, which stay null unless the fetch returned at least one.
 */
using Jalridex.Mddso.Api.Models;

namespace Jalridex.Mddso.Api.Mediator.Jira.GetJiraProjects;

public class GetJiraProjectsQueryResponse : HandlerResponse
{
    public List<JiraProject>? Projects { get; init; }
}
