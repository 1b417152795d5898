/*
 * Resolves the caller's user profile from an access token. The token is turned into a claims
 * principal, and a token that fails validation is logged and returned as an error response instead
 * of an exception. The name-identifier claim then drives a GetById RPC over the event bus for the
 * current tenant, and a missing user again yields an error response. On success the RPC user
 * supplies the profile fields. The local repository record, looked up by the same id, supplies
 * only the tutorial flag.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Repositories;
using Jalridex.Mddso.Api.Dtos.Users;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.User;
using Jalridex.Mddso.Api.EventBus.Events.User.RpcResponses;
using Jalridex.Mddso.Api.Helpers.Authentication;
using Jalridex.Mddso.Api.Models.Users;
using System.Security.Claims;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.Users.GetCurrentUser;

public class GetCurrentUserQueryHandler(IUserRepository userRepository, IAuthTokenHelper authTokenHelper, IEventBusService eventBusService, IEventBusTenantProvider tenantProvider, ILogger<GetCurrentUserQueryHandler> logger) : IRequestHandler<GetCurrentUserQueryRequest, GetCurrentUserQueryResponse>
{
    public async Task<GetCurrentUserQueryResponse> Handle(GetCurrentUserQueryRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var accessTokenDto = new AccessTokenDto() { AccessToken = request.AccessToken };

        ClaimsPrincipal claimsPrincipal;
        try
        {
            // Only SecurityTokenException is caught here; any other failure while reading the
            // token propagates to the caller.
            claimsPrincipal = await authTokenHelper.GetPrincipalFromAccessTokenAsync(accessTokenDto.AccessToken);
        }
        catch (Microsoft.IdentityModel.Tokens.SecurityTokenException e)
        {
            logger.LogError(e, "Unable to validate JWT token");
            return new GetCurrentUserQueryResponse()
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "Unable to perform this action because your login session has expired. Please try to login again",
            };
        }

        // Reads the standard name-identifier claim type. If that claim is absent, userId is null
        // and is still sent as the RPC input.
        var userId = claimsPrincipal.FindFirstValue("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier");

        var getUserRequest = new GetUserQueryRpcEvent
        {
            TenantId = tenantProvider.TenantId,
            Input = userId,
            QueryToCall = UserQueryToCall.GetById,
        };

        var getUserResponse = await eventBusService.PublishRpc<GetUserQueryRpcEvent, GetUserQueryRpcResponse>(getUserRequest, cancellationToken);

        // A null User is the only not-found test; the RPC's own result type is not consulted.
        if (getUserResponse.User == null)
        {
            logger.LogError("Unable to find the user");
            return new GetCurrentUserQueryResponse()
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "User not found",
            };
        }

        // The local record may be absent, for example for a user known remotely but never stored
        // locally; ShowTutorial then falls back to false.
        var user = await userRepository.GetById(getUserResponse.User.Id, cancellationToken);

        return new GetCurrentUserQueryResponse()
        {
            Result = HandlerResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request",
            UserDto = new UserDto
            {
                FullName = getUserResponse.User.FullName,
                Username = getUserResponse.User.UserName,
                Email = getUserResponse.User.Email,
                Role = getUserResponse.User.Role,
                UserId = getUserResponse.User.Id,
                ShowTutorial = user?.ShowTutorial ?? false,
            },
        };
    }
}
