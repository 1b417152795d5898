/*
 * Carries the required id of the connection whose projects are listed.
 */
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Jira.GetJiraProjects;

public class GetJiraProjectsQueryRequest : IRequest<GetJiraProjectsQueryResponse>
{
    public required string JiraId { get; init; }
}
