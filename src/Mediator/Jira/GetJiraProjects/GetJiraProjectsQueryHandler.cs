/*
 * Lists the projects reachable through a stored Jira connection. It loads the connection and
 * passes its base address, username and stored API key to IJiraApiHelper.GetProjects. A missing
 * connection, a null result and an empty list are each reported as Error, so Success always comes
 * with at least one project in Projects.
 */
using MediatR;
using Mddso.Common.Data.Repositories;
using Jalridex.Mddso.Api.Helpers;

namespace Jalridex.Mddso.Api.Mediator.Jira.GetJiraProjects;

public class GetJiraProjectsQueryHandler : IRequestHandler<GetJiraProjectsQueryRequest, GetJiraProjectsQueryResponse>
{
    private readonly IJiraRepository _jiraRepository;
    private readonly IJiraApiHelper _jiraApiHelper;

    public GetJiraProjectsQueryHandler(
        IJiraRepository jiraRepository,
        IJiraApiHelper jiraApiHelper)
    {
        _jiraRepository = jiraRepository;
        _jiraApiHelper = jiraApiHelper;
    }

    public async Task<GetJiraProjectsQueryResponse> Handle(GetJiraProjectsQueryRequest request, CancellationToken cancellationToken)
    {
        var jira = await _jiraRepository.GetById(request.JiraId, cancellationToken);
        if (jira == null)
        {
            // Unlike the delete, read and update handlers, this handler reports a missing
            // connection as Error, not NotFound.
            return new GetJiraProjectsQueryResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Jira connection not found."
            };
        }

        var projects = await _jiraApiHelper.GetProjects(jira.BaseAddress, jira.Username, jira.ApiKey, cancellationToken);

        // Null and an empty list get one shared message, which names bad settings, token problems
        // and no accessible projects as possible causes.
        if (projects == null || projects.Count == 0)
        {
            return new GetJiraProjectsQueryResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Failed to fetch Jira projects. This could be due to invalid connection settings, API token issues, or no accessible projects.",
            };
        }

        return new GetJiraProjectsQueryResponse
        {
            Result = HandlerResponse.ResultType.Success,
            Projects = projects,
            ResponseMessage = "Successfully fetched Jira projects."
        };
    }
}
