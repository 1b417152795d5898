using Microsoft.Extensions.Logging;
using MediatR;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Jalridex.Mddso.Api.Helpers;

namespace Jalridex.Mddso.Api.Mediator.Teams.GetTeamsConnections;

/// <summary>
/// Handles the retrieval of all Teams connections.
/// </summary>
public class GetTeamsConnectionsQueryHandler : IRequestHandler<GetTeamsConnectionsQueryRequest, GetTeamsConnectionsQueryResponse>
{
    private readonly ITeamsRepository _teamsRepository;

    /// <summary>
    /// Initializes a new instance of the <see cref="GetTeamsConnectionsQueryHandler"/> class.
    /// </summary>
    public GetTeamsConnectionsQueryHandler(ITeamsRepository teamsRepository)
    {
        _teamsRepository = teamsRepository;
    }

    /// <summary>
    /// Handles the retrieval of all Teams connections.
    /// </summary>
    /// <param name="request">The query request parameters.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The response containing the list of Teams connections.</returns>
    public async Task<GetTeamsConnectionsQueryResponse> Handle(GetTeamsConnectionsQueryRequest request, CancellationToken cancellationToken)
    {
        // Cancellation is checked only before the query; the repository call receives the same
        // token.
        cancellationToken.ThrowIfCancellationRequested();

        var result = await _teamsRepository.GetAll(cancellationToken: cancellationToken);

        return new GetTeamsConnectionsQueryResponse()
        {
            TeamsConnections = result.Items.Select(connection => new global::Mddso.Common.Data.Entities.Teams
            {
                Id = connection.Id,
                Name = connection.Name,
                ApiKey = !string.IsNullOrEmpty(connection.ApiKey) ? SettingsHelper.MaskApiKey(connection.ApiKey) : string.Empty,
                WebhookUrl = SettingsHelper.MaskApiKey(connection.WebhookUrl),
                ProductAddress = connection.ProductAddress,
                TenantId = connection.TenantId,
                CreatedAt = connection.CreatedAt,
                LastUpdated = connection.LastUpdated
            }),
            Result = HandlerResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request"
        };
    }
}
