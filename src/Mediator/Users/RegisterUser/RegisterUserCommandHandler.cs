/*
 * Registers a user by sending a RegisterUserEvent for the current tenant over the event bus and
 * awaiting its RPC reply. On a non-success reply, the reply's result, key and message are passed
 * straight back. On success, a local user record holding only Id, UserName, Email and FullName is
 * created first, and then the same fields, plus Role and ShowTutorial, are returned in a UserDto.
 */
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.User;
using Jalridex.Mddso.Api.EventBus.Events.User.RpcResponses;

namespace Jalridex.Mddso.Api.Mediator.Users.RegisterUser;

public class RegisterUserCommandHandler(
    IUserRepository userRepository,
    IEventBusService eventBusService,
    IEventBusTenantProvider tenantProvider
)
    : IRequestHandler<RegisterUserCommandRequest, RegisterUserCommandResponse>
{
    public async Task<RegisterUserCommandResponse> Handle(
        RegisterUserCommandRequest request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        RegisterUserResponse registerResponse;
        // The RPC must complete before anything is stored locally, because the local record takes
        // its Id from the reply.
        registerResponse = await eventBusService.PublishRpc<RegisterUserEvent, RegisterUserResponse>(
            new RegisterUserEvent
            {
                TenantId = tenantProvider.TenantId,
                RegisterParameters = request.RegisterUserParameters
            }, cancellationToken).ConfigureAwait(false);

        // On failure RegisteredUser may be null, so each DTO field is read with ?. and can come
        // back null.
        if (registerResponse.Result != RpcResponse.ResultType.Success)
        {
            return new RegisterUserCommandResponse
            {
                Result = registerResponse.Result.ToHandlerResultType(),
                ResponseKey = registerResponse.ResponseKey,
                ResponseMessage = registerResponse.ResponseMessage,
                UserDto = new()
                {
                    UserId = registerResponse.RegisteredUser?.Id,
                    Username = registerResponse.RegisteredUser?.UserName,
                    FullName = registerResponse.RegisteredUser?.FullName,
                    Email = registerResponse.RegisteredUser?.Email,
                    Role = registerResponse.RegisteredUser?.Role,
                    ShowTutorial = registerResponse.RegisteredUser?.ShowTutorial
                }
            };
        }

        var registerUser = registerResponse.RegisteredUser;

        // Role and ShowTutorial are not stored in the local record; they appear only in the
        // returned DTO.
        await userRepository.CreateExt(
            new User
            {
                Id = registerUser.Id,
                UserName = registerUser.UserName,
                Email = registerUser.Email,
                FullName = registerUser.FullName
            });

        // The result is mapped through ToHandlerResultType even here, so the success value comes
        // from the RPC reply rather than being set directly.
        return new RegisterUserCommandResponse
        {
            Result = registerResponse.Result.ToHandlerResultType(),
            ResponseKey = registerResponse.ResponseKey,
            ResponseMessage = registerResponse.ResponseMessage,
            UserDto = new()
            {
                UserId = registerResponse.RegisteredUser?.Id,
                Username = registerResponse.RegisteredUser?.UserName,
                FullName = registerResponse.RegisteredUser?.FullName,
                Email = registerResponse.RegisteredUser?.Email,
                Role = registerResponse.RegisteredUser?.Role,
                ShowTutorial = registerResponse.RegisteredUser?.ShowTutorial
            }
        };
    }
}
