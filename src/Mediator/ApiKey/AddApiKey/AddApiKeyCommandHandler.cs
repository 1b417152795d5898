/*
 * Adds an API key for a user to the current tenant through event-bus RPC calls. Handle rejects a
 * null user id, checks that the user exists through the user query factory, and encrypts the raw
 * key to Base64. It then asks the bus whether a key with that encrypted value already exists, and
 * only if none does it publishes an add event built from the same encrypted value. Each failed
 * step returns early with its own result type and message key, so later RPCs are never sent.
 */
using MediatR;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.ApiKey;
using Jalridex.Mddso.Api.EventBus.Events.ApiKey.RpcResponses;
using Jalridex.Mddso.Api.Factories.Interfaces.UserQueries;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using Mddso.Common.Events.ApiKey;

namespace Jalridex.Mddso.Api.Mediator.ApiKey.AddApiKey;

public class AddApiKeyCommandHandler : IRequestHandler<AddApiKeyCommandRequest, AddApiKeyCommandResponse>
{
    /// <summary>
    /// The collaborators are injected and kept read-only. The tenant provider supplies the TenantId
    /// stamped on both RPC events.
    /// </summary>
    private readonly IUserQueryFactory _userQueryFactory;
    private readonly IManagedAesFactory _managedAesFactory;
    private readonly IEventBusService _eventBusService;
    private readonly IEventBusTenantProvider _tenantProvider;
    public AddApiKeyCommandHandler(
        IUserQueryFactory userQueryFactory, 
        IManagedAesFactory managedAesFactory,  
        IEventBusService eventBusService, 
        IEventBusTenantProvider tenantProvider)
    {
        _userQueryFactory = userQueryFactory;
        _managedAesFactory = managedAesFactory;
        _eventBusService = eventBusService;
        _tenantProvider = tenantProvider;
    }
    
    public async Task<AddApiKeyCommandResponse> Handle(AddApiKeyCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // This check runs before any query or encryption, so a missing id costs no database or bus
        // traffic. This path returns FailedToAddApiKey, while an unknown user below returns
        // FailedUserNotFound.
        if (request.UserId == null)
            return new AddApiKeyCommandResponse
            {
                Result = AddApiKeyCommandResponse.ResultType.FailedToAddApiKey,
                ResponseKey = "REST_API_MSG_FAILED_USER_NOT_FOUND",
                ResponseMessage = "UserId cannot be null or empty!"
            };

        var user = await _userQueryFactory.CreateGetUserQuery().GetUserById(request.UserId, cancellationToken);
        if (user == null)
            return new AddApiKeyCommandResponse
                {
                    Result = AddApiKeyCommandResponse.ResultType.FailedUserNotFound,
                    ResponseKey = "REST_API_MSG_FAILED_USER_NOT_FOUND",
                    ResponseMessage = "The user could not be found."
                };
        
        var manageAesHandler = _managedAesFactory.CreateManagedAes();
        // The encrypted Base64 text is both the lookup value for the duplicate check and the
        // stored Value, so the check compares keys in the same form they are saved in.
        var encodedApiKeyValue = manageAesHandler.EncryptUtf8ToBase64(request.ApiKey);
       
        var getApiKeyRpcEvent = new GetApiKeyRpcEvent()
        {
            TenantId = _tenantProvider.TenantId,
            QueryType = ApiKeyQueryType.ApiKey,
            Value = encodedApiKeyValue
        };

        var getApiKeyRpcResponse = await _eventBusService.PublishRpc<GetApiKeyRpcEvent, GetApiKeyRpcResponse>(
            getApiKeyRpcEvent, cancellationToken);

        // Any non-null key from the lookup counts as a duplicate. The add RPC is published only
        // when the lookup finds nothing.
        if (getApiKeyRpcResponse.ApiKey != null)
            return new AddApiKeyCommandResponse
                {
                    Result = AddApiKeyCommandResponse.ResultType.FailedApiKeyAlreadyExists,
                    ResponseKey = "REST_API_MSG_FAILED_API_KEY_EXISTS",
                    ResponseMessage = "The API Key already exists."
                };
        
        // New keys are recorded as tenant-scoped user keys, timestamped in UTC at the moment the
        // request is handled.
        var apiKey = new AddApiKeyDto()
        {
            Value = encodedApiKeyValue,
            CreatedAt = DateTime.UtcNow,
            Scope = ApiKeyScope.Tenant,
            Type = ApiKeyType.User,
            UserId = request.UserId,
        };

        var addApiKeyRpcEvent = new AddApiKeyRpcEvent
        {
            TenantId = _tenantProvider.TenantId,
            ApiKey = apiKey
        };

        var addApiKeyRpcResponse = await _eventBusService
            .PublishRpc<AddApiKeyRpcEvent, AddApiKeyRpcResponse>(addApiKeyRpcEvent, cancellationToken);

        // Every RPC result other than Success, not only an explicit failure, maps to
        // FailedToAddApiKey.
        return addApiKeyRpcResponse.Result != jalridex.mdss.eventbus.common.RpcResponse.ResultType.Success
            ? new AddApiKeyCommandResponse
                {
                    Result = AddApiKeyCommandResponse.ResultType.FailedToAddApiKey,
                    ResponseKey = "REST_API_MSG_FAILED_TO_ADD_API_KEY",
                    ResponseMessage = "We were unable to add the requested API Key."
                }
            : new AddApiKeyCommandResponse
                {
                    Result = AddApiKeyCommandResponse.ResultType.Success,
                    ResponseKey = "REST_API_MSG_SUCCESS",
                    ResponseMessage = "API Key was saved succesfully."
                };
    }
}
