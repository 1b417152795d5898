/*
 * Fetches one Jira connection by id and returns a copy whose ApiKey is passed through
 * SettingsHelper.MaskApiKey while every other field is kept. Cancellation is checked before the
 * repository is queried. A null repository result yields NotFound with an error key and leaves
 * Jira null; otherwise the response is Success with the copied entity.
 */
using MediatR;
using Mddso.Common.Data.Repositories;
using Jalridex.Mddso.Api.Helpers;

namespace Jalridex.Mddso.Api.Mediator.Jira.GetJiraConnection;

public class GetJiraConnectionByIdQueryHandler : IRequestHandler<GetJiraConnectionByIdQueryRequest, GetJiraConnectionByIdQueryResponse>
{
    private readonly IJiraRepository _jiraRepository;

    public GetJiraConnectionByIdQueryHandler(IJiraRepository jiraRepository)
    {
        _jiraRepository = jiraRepository;
    }

    public async Task<GetJiraConnectionByIdQueryResponse> Handle(GetJiraConnectionByIdQueryRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var jira = await _jiraRepository.GetById(request.JiraId, cancellationToken);

        // Both outcomes come from one conditional expression, and only the found branch sets Jira,
        // so callers must check Result before reading it.
        return jira is not null
            ? new GetJiraConnectionByIdQueryResponse()
            {
                Jira = new global::Mddso.Common.Data.Entities.Jira
                {
                    Id = jira.Id,
                    Name = jira.Name,
                    ApiKey = SettingsHelper.MaskApiKey(jira.ApiKey),
                    BaseAddress = jira.BaseAddress,
                    ProductAddress = jira.ProductAddress,
                    Username = jira.Username,
                    TenantId = jira.TenantId,
                    CreatedAt = jira.CreatedAt,
                    LastUpdated = jira.LastUpdated
                },
                Result = HandlerResponse.ResultType.Success,
                ResponseKey = "REST_API_MSG_SUCCESS",
                ResponseMessage = "Successful request"
            }
            : new GetJiraConnectionByIdQueryResponse()
            {
                Result = HandlerResponse.ResultType.NotFound,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "Jira configuration not found."
            };
    }
}
