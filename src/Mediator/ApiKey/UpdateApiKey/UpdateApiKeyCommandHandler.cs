/*
 * Replaces the stored value of an existing API key. The input is validated, and an event-bus RPC
 * confirms that a key with the given id exists in the current tenant. The new plain-text key is
 * then encrypted with an AES instance from the factory, and a second RPC asks whether that
 * encrypted value is already stored. Only when none is found is the update RPC sent with the
 * encrypted value. Each RPC is awaited before the next starts, and the update's RPC result decides
 * between Success and FailedToUpdateApiKey.
 */
using MediatR;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.ApiKey;
using Jalridex.Mddso.Api.EventBus.Events.ApiKey.RpcResponses;

namespace Jalridex.Mddso.Api.Mediator.ApiKey.UpdateApiKey
{
	public class UpdateApiKeyCommandHandler : IRequestHandler<UpdateApiKeyCommandRequest, UpdateApiKeyCommandResponse>
    {
        private readonly IEventBusService _eventBusService;
        private readonly IEventBusTenantProvider _tenantProvider;
        private readonly IManagedAesFactory _managedAesFactory;

		public UpdateApiKeyCommandHandler(IEventBusService eventBusService, IEventBusTenantProvider tenantProvider, IManagedAesFactory managedAesFactory)
		{
			_eventBusService = eventBusService;
            _tenantProvider = tenantProvider;
            _managedAesFactory = managedAesFactory;
		}

		public async Task<UpdateApiKeyCommandResponse> Handle(UpdateApiKeyCommandRequest request, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

            // A null or empty id or key returns before any RPC is sent; the result is
            // FailedApiKeyNotFound, but with the invalid-config key and message.
            if (string.IsNullOrEmpty(request.Id) || string.IsNullOrEmpty(request.ApiKey))
            {
                return new UpdateApiKeyCommandResponse
                {
                    Result = UpdateApiKeyCommandResponse.ResultType.FailedApiKeyNotFound,
                    ResponseKey = "REST_API_MSG_INVALID_CONFIG",
                    ResponseMessage = "The provided ApiKey was invalid."
                };
            }

            var existingResponse = await _eventBusService.PublishRpc<GetApiKeyRpcEvent, GetApiKeyRpcResponse>(new GetApiKeyRpcEvent
            {
                TenantId = _tenantProvider.TenantId,
                QueryType = global::Mddso.Common.Events.ApiKey.ApiKeyQueryType.Id,
                Value = request.Id,
            }, cancellationToken);

            // A non-success RPC result and a success without an ApiKey are both reported as not
            // found.
            if (existingResponse.Result != RpcResponse.ResultType.Success || existingResponse.ApiKey == null)
            {
                return new UpdateApiKeyCommandResponse
                {
                    Result = UpdateApiKeyCommandResponse.ResultType.FailedApiKeyNotFound,
                    ResponseKey = "REST_API_MSG_FAILED_API_KEY_NOT_FOUND",
                    ResponseMessage = "The API Key could not be found."
                };
            }

            var managedAes = _managedAesFactory.CreateManagedAes();
            // The encrypted Base64 string, not the plain key, is used both as the lookup value in
            // the duplicate check and as the value sent in the update.
            var encryptedApiKey = managedAes.EncryptUtf8ToBase64(request.ApiKey);

            var secondExistingResponse = await _eventBusService.PublishRpc<GetApiKeyRpcEvent, GetApiKeyRpcResponse>(new GetApiKeyRpcEvent
            {
                TenantId = _tenantProvider.TenantId,
                QueryType = global::Mddso.Common.Events.ApiKey.ApiKeyQueryType.Value,
                Value = encryptedApiKey,
            }, cancellationToken);

            // Only whether an ApiKey came back is checked here. Any key found with this value
            // rejects the request, including the key that is being updated, because ids are not
            // compared.
            if (secondExistingResponse.ApiKey != null)
            {
                return new UpdateApiKeyCommandResponse
                {
                    Result = UpdateApiKeyCommandResponse.ResultType.FailedApiKeyAlreadyExists,
                    ResponseKey = "REST_API_MSG_FAILED_API_KEY_EXISTS",
                    ResponseMessage = "The API Key already exists."
                };
            }

            // Only Value is set on the DTO; the key id travels separately in ApiKeyId on the
            // event.
            UpdateApiKeyDto dto = new()
            {
                Value = encryptedApiKey
            };
            var result = await _eventBusService.PublishRpc<UpdateApiKeyRpcEvent, UpdateApiKeyRpcResponse>(new UpdateApiKeyRpcEvent
            {
                TenantId = _tenantProvider.TenantId,
                ApiKeyId = request.Id,
                ApiKey = dto
            }, cancellationToken);

            // Any RPC result other than Success maps to FailedToUpdateApiKey.
            return result.Result == RpcResponse.ResultType.Success 
                ? new UpdateApiKeyCommandResponse { Result = UpdateApiKeyCommandResponse.ResultType.Success, ResponseKey = "REST_API_MSG_SUCCESS", ResponseMessage = "API Key was updated succesfully." }
                : new UpdateApiKeyCommandResponse { Result = UpdateApiKeyCommandResponse.ResultType.FailedToUpdateApiKey, ResponseKey = "REST_API_MSG_FAILED_TO_UPDATE_API_KEY", ResponseMessage = "We were unable to update the requested API Key." };
        }
    }
}
