/*
 * Deletes an API key by id in two event-bus RPC steps. Handle first looks up the key by its id
 * within the current tenant. HandleDelete then either returns a not-found response or calls
 * DeleteApiKey, which publishes a delete event for the found key and maps the RPC result to
 * success or failure. The static factory methods build the three fixed responses.
 */
using MediatR;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.ApiKey;
using Jalridex.Mddso.Api.EventBus.Events.ApiKey.RpcResponses;
using Mddso.Common.Events.ApiKey;
namespace Jalridex.Mddso.Api.Mediator.ApiKey.DeleteApiKey;

public class DeleteApiKeyCommandHandler: IRequestHandler<DeleteApiKeyCommandRequest, DeleteApiKeyCommandResponse>
{
    private readonly IEventBusService _eventBusService;
    private readonly IEventBusTenantProvider _tenantProvider;

    public DeleteApiKeyCommandHandler(IEventBusService eventBusService, IEventBusTenantProvider tenantProvider)
    {
        _eventBusService = eventBusService;
        _tenantProvider = tenantProvider;
    }

    public async Task<DeleteApiKeyCommandResponse> Handle(DeleteApiKeyCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        var rpcEvent = new GetApiKeyRpcEvent
        {
            TenantId = _tenantProvider.TenantId,
            QueryType = ApiKeyQueryType.Id,
            Value = request.Id
        };

        var rpcResponse = await _eventBusService
            .PublishRpc<GetApiKeyRpcEvent, GetApiKeyRpcResponse>(rpcEvent, cancellationToken);

        // A null RPC response is tolerated here and treated the same as a missing key.
        return await HandleDelete(rpcResponse?.ApiKey, cancellationToken);
    }

    private async Task<DeleteApiKeyCommandResponse> HandleDelete(
        jalridex.mdss.core.infrastructure.ApiKeyDto? apiKey, 
        CancellationToken cancellationToken)
    {
        // The lookup result picks the branch: null leads straight to the not-found response, and
        // no delete RPC is sent.
        return apiKey is null
            ? CreateNotFoundResponse()
            : await DeleteApiKey(apiKey, cancellationToken);
    }

    private async Task<DeleteApiKeyCommandResponse> DeleteApiKey(
        jalridex.mdss.core.infrastructure.ApiKeyDto apiKey, 
        CancellationToken cancellationToken)
    {
        // The delete uses the Id of the key the lookup returned rather than the request's id, so
        // it targets only a key that was actually found.
        var rpcEvent = new DeleteApiKeyRpcEvent
        {
            TenantId = _tenantProvider.TenantId,
            ApiKeyId = apiKey.Id
        };

        var rpcResponse = await _eventBusService
            .PublishRpc<DeleteApiKeyRpcEvent, DeleteApiKeyRpcResponse>(rpcEvent, cancellationToken);

        // Any result other than Success is reported as FailedToDeleteApiKey.
        return rpcResponse.Result == RpcResponse.ResultType.Success
            ? CreateSuccessResponse()
            : CreateFailedDeletionResponse();
    }

    /// <summary>
    /// Used when the lookup returns no key, including when the RPC response itself is null.
    /// </summary>
    private static DeleteApiKeyCommandResponse CreateNotFoundResponse() =>
        new()
        {
            Result = DeleteApiKeyCommandResponse.ResultType.FailedApiKeyNotFound,
            ResponseKey = "REST_API_MSG_FAILED_API_KEY_NOT_FOUND",
            ResponseMessage = "We were unable to retrieve an Api Key with the given id."
        };
    
    private static DeleteApiKeyCommandResponse CreateFailedDeletionResponse() =>
        new()
        {
            Result = DeleteApiKeyCommandResponse.ResultType.FailedToDeleteApiKey,
            ResponseKey = "REST_API_MSG_FAILED_TO_DELETE_API_KEY",
            ResponseMessage = "We were unable to delete the requested API Key."
        };
    
    private static DeleteApiKeyCommandResponse CreateSuccessResponse() =>
        new()
        {
            Result = DeleteApiKeyCommandResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "API Key was deleted succesfully."
        };
}
