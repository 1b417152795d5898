/*
 * Lists every stored Jira connection, copying each one with its ApiKey replaced by the output of
 * SettingsHelper.MaskApiKey. Cancellation is checked once before the repository call. The response
 * is Success whenever GetAll returns, and an empty repository result gives an empty JiraEntries
 * sequence.
 */
using MediatR;
using Mddso.Common.Data.Repositories;
using Jalridex.Mddso.Api.Helpers;

namespace Jalridex.Mddso.Api.Mediator.Jira.GetAllJiraConnections;

public class GetAllJiraConnectionsQueryHandler : IRequestHandler<GetAllJiraConnectionsQueryRequest, GetAllJiraConnectionsQueryResponse>
{
    private readonly IJiraRepository _jiraRepository;

    public GetAllJiraConnectionsQueryHandler(IJiraRepository jiraRepository)
    {
        _jiraRepository = jiraRepository;
    }

    public async Task<GetAllJiraConnectionsQueryResponse> Handle(GetAllJiraConnectionsQueryRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var jiraEntries = await _jiraRepository.GetAll(cancellationToken);

        // Select is lazy, so the copying and masking run when JiraEntries is enumerated, not when
        // this method returns.
        var jiraConnections = jiraEntries.Select(entry =>
        {
            var maskedApiKey = SettingsHelper.MaskApiKey(entry.ApiKey);
            // global:: makes the name resolve from the root; without it, Mddso and Jira would bind
            // first to the enclosing Jalridex.Mddso namespaces.
            return new global::Mddso.Common.Data.Entities.Jira
            {
                Id = entry.Id,
                Name = entry.Name,
                ApiKey = maskedApiKey,
                BaseAddress = entry.BaseAddress,
                ProductAddress = entry.ProductAddress,
                Username = entry.Username,
                TenantId = entry.TenantId,
                CreatedAt = entry.CreatedAt,
                LastUpdated = entry.LastUpdated
            };
        });

        return new GetAllJiraConnectionsQueryResponse()
        {
            JiraEntries = jiraConnections,
            Result = HandlerResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request"
        };
    }
}
