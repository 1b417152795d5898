/*
 * Reads back the decrypted API key of a user in the current tenant. Handle rejects a null user id,
 * optionally checks that the user exists, then requests the user's keys over the event bus. It
 * takes the first key and decrypts its stored Base64 value. Every failure goes through Error,
 * which uses one message key and text and differs only in the result type.
 */
using MediatR;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.Factories.Interfaces.UserQueries;
using Jalridex.Mddso.Api.EventBus.Events.ApiKey;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using Mddso.Common.Events.ApiKey;

namespace Jalridex.Mddso.Api.Mediator.ApiKey.GetApiKey;

public class GetApiKeyCommandHandler : IRequestHandler<GetApiKeyCommandRequest, GetApiKeyCommandResponse>
{
    private readonly IManagedAesFactory _managedAesFactory;
    private readonly IEventBusService _eventBusService;
    private readonly IUserQueryFactory _userQueryFactory;
    private readonly IEventBusTenantProvider _tenantProvider;

    public GetApiKeyCommandHandler(
        IManagedAesFactory managedAesFactory,
        IEventBusService eventBusService,
        IUserQueryFactory userQueryFactory,
        IEventBusTenantProvider tenantProvider)
    {
        _managedAesFactory = managedAesFactory;
        _eventBusService = eventBusService;
        _userQueryFactory = userQueryFactory;
        _tenantProvider = tenantProvider;
    }

    public async Task<GetApiKeyCommandResponse> Handle(GetApiKeyCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The required modifier only forces UserId to be set, not to be non-null, so a null value
        // can still reach this check.
        if (request.UserId is null)
            return Error(GetApiKeyCommandResponse.ResultType.InvalidUserId);

        // User validation is opt-in. When ValidateUser is false, the key lookup runs on the raw id
        // without a user query.
        if (request.ValidateUser)
        {
            var user = await _userQueryFactory.CreateGetUserQuery().GetUserById(request.UserId, cancellationToken);

            if (user?.Id is null)
                return Error(GetApiKeyCommandResponse.ResultType.InvalidUserId);
        }

        var rpcEvent = new GetApiKeysRpcEvent
        {
            TenantId = _tenantProvider.TenantId,
            QueryType = ApiKeyQueryType.UserId,
            Value = request.UserId
        };
        var response = await _eventBusService.PublishRpc<GetApiKeysRpcEvent, GetApiKeysRpcResponse>(rpcEvent, cancellationToken);
        // Because of the null-conditional access, a null response, a null list, an empty list or a
        // first key with a null value all end as ApiKeyNotFound. When the user has several keys,
        // only the first is returned.
        var apiKey = response?.ApiKeys?.FirstOrDefault()?.Value;

        return apiKey is not null
            ? new GetApiKeyCommandResponse
                {
                    DecryptedApiKey = _managedAesFactory.CreateManagedAes().DecryptUtf8FromBase64(apiKey),
                    Result = GetApiKeyCommandResponse.ResultType.Success,
                    ResponseKey = "REST_API_MSG_SUCCESS",
                    ResponseMessage = "Successful request"
                }
            : Error(GetApiKeyCommandResponse.ResultType.ApiKeyNotFound);
    }

    private static GetApiKeyCommandResponse Error(GetApiKeyCommandResponse.ResultType resultType) =>
        new()
        {
            Result = resultType,
            ResponseKey = "REST_API_MSG_FAILED_TO_GET_API_KEY",
            ResponseMessage = "We were unable to retrieve the Api Key for the given id."
        };
}
