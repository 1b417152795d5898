/*
 * Handles a create-user command by sending a CreateUserEvent over the event bus as an RPC and
 * awaiting the remote reply. The event carries the current tenant and the acting user's id. The
 * created user is mirrored into the local user repository only when that reply reports success.
 * Whatever the outcome, the reply's result, key, message and user fields are then mapped into the
 * mediator response.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.User;
using Jalridex.Mddso.Api.EventBus.Events.User.RpcResponses;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.Users.CreateUser;

public class CreateUserCommandHandler(
    IUserRepository userRepository,
    IEventBusService eventBusService,
    IEventBusTenantProvider tenantProvider) : IRequestHandler<CreateUserCommandRequest, CreateUserCommandResponse>
{
    public async Task<CreateUserCommandResponse> Handle(CreateUserCommandRequest request, CancellationToken cancellationToken)
    {
        // Stops an already-cancelled request before any message is published.
        cancellationToken.ThrowIfCancellationRequested();

        CreateUserResponse createUserResponse = await eventBusService.PublishRpc<CreateUserEvent, CreateUserResponse>(
            new CreateUserEvent
            {
                TenantId = tenantProvider.TenantId,
                CreateParameters = request.CreateUserParameters,
                CurrentUserId = request.CurrentUserId
            }, cancellationToken).ConfigureAwait(false);

        if (createUserResponse.Result == RpcResponse.ResultType.Success)
        {
            var user = createUserResponse.CreatedUser;
            // The local write uses CancellationToken.None, so cancelling the request does not
            // abort the local copy once the remote creation has succeeded.
            await userRepository.CreateExt(new User
            {
                Id = user.Id,
                UserName = user.UserName,
                Email = user.Email,
                FullName = user.FullName,
            }, true, CancellationToken.None);
        }

        // The null-conditional reads mean a reply without a created user yields a UserDto whose
        // fields are all null, instead of throwing.
        return new CreateUserCommandResponse
        {
            Result = createUserResponse.Result.ToHandlerResultType(),
            ResponseKey = createUserResponse.ResponseKey,
            ResponseMessage = createUserResponse.ResponseMessage,
            UserDto = new()
            {
                UserId = createUserResponse.CreatedUser?.Id,
                Username = createUserResponse.CreatedUser?.UserName,
                FullName = createUserResponse.CreatedUser?.FullName,
                Email = createUserResponse.CreatedUser?.Email,
                Role = createUserResponse.CreatedUser?.Role,
                ShowTutorial = createUserResponse.CreatedUser?.ShowTutorial,
            }
        };
    }
}
