/*
 * Looks up the id of the API key that belongs to a user. The user id is first checked through the
 * user query, then an event-bus RPC asks for the current tenant's API keys that match that user
 * id, and the id of the first key is returned. Every failure goes through the shared Error helper,
 * so an unknown user and a user with no key differ only in the result code.
 */
using Mddso.Common.Data.Composites;
using Mddso.Common.Events.ApiKey;
using MediatR;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.Factories.Interfaces.UserQueries;

namespace Jalridex.Mddso.Api.Mediator.ApiKey.GetApiKeyId
{
	public class GetApiKeyCommandHandler : IRequestHandler<GetApiKeyIdCommandRequest, GetApiKeyIdCommandResponse>
    {
        private readonly IEventBusService _eventBusService;
        private readonly IUserQueryFactory _userQueryFactory;
        private readonly IEventBusTenantProvider _tenantProvider;

        public GetApiKeyCommandHandler(IEventBusService eventBusService, IUserQueryFactory userQueryFactory, IEventBusTenantProvider tenantProvider)
		{
			_eventBusService = eventBusService;
            _userQueryFactory = userQueryFactory;
            _tenantProvider = tenantProvider;
        }

		public async Task<GetApiKeyIdCommandResponse> Handle(GetApiKeyIdCommandRequest request, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			if(request.UserId == null)
			{
				return Error(GetApiKeyIdCommandResponse.ResultType.InvalidUserId);
			}

            UserComposite? user = await _userQueryFactory.CreateGetUserQuery().GetUserById(request.UserId, cancellationToken);

            // A null user and a user whose Id is null both count as an invalid user id, so the key
            // lookup only runs for users the query recognises.
            if (user?.Id == null)
            {
                return Error(GetApiKeyIdCommandResponse.ResultType.InvalidUserId);
            }

            // The query is scoped to the tenant from the tenant provider, and QueryType UserId
            // makes Value be read as a user id.
            var response = await _eventBusService.PublishRpc<GetApiKeysRpcEvent, GetApiKeysRpcResponse>(new GetApiKeysRpcEvent
            {
                TenantId = _tenantProvider.TenantId,
                QueryType = ApiKeyQueryType.UserId,
                Value = request.UserId,
            }, cancellationToken);

			// The null-conditional chain sends a null response, a null key list, an empty list or
			// a first key with a null Id to ApiKeyIdNotFound; when several keys match, only the
			// first is used.
			string? apiKeyId = response?.ApiKeys?.FirstOrDefault()?.Id;

			if (apiKeyId != null)
			{
				return new GetApiKeyIdCommandResponse
				{
					ApiKeyId = apiKeyId,
					Result = GetApiKeyIdCommandResponse.ResultType.Success,
					ResponseKey = "REST_API_MSG_SUCCESS",
					ResponseMessage = "Successful request"
				};
			}

            return Error(GetApiKeyIdCommandResponse.ResultType.ApiKeyIdNotFound);
        }

        /// <summary>
        /// Builds a failure with a fixed key and message for every result type; ApiKeyId stays
        /// unset.
        /// </summary>
        private static GetApiKeyIdCommandResponse Error(GetApiKeyIdCommandResponse.ResultType resultType)
        {
            return new GetApiKeyIdCommandResponse
            {
                Result = resultType,
                ResponseKey = "REST_API_MSG_FAILED_TO_GET_API_KEY_ID",
                ResponseMessage = "We were unable to retrieve an Api Key with the given id.",
            };
        }
    }
}
