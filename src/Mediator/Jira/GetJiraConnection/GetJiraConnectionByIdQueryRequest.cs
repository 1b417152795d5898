/*
 * Carries the connection id, which defaults to empty rather than null.
 */
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Jira.GetJiraConnection;

public class GetJiraConnectionByIdQueryRequest : IRequest<GetJiraConnectionByIdQueryResponse>
{
    public string JiraId { get; init; } = string.Empty;
}
