/*
 * Forwards a delete-user command over the event bus as an RPC and awaits the reply. The event is
 * stamped with the current tenant, the id of the user to delete and the acting user's id. No local
 * repository is touched. The reply's result type is converted with ToHandlerResultType and
 * returned with its key and message.
 */
using MediatR;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.User;
using Jalridex.Mddso.Api.EventBus.Events.User.RpcResponses;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.Users.DeleteUser;

public class DeleteUserCommandHandler(IEventBusService eventBusService, IEventBusTenantProvider tenantProvider) : IRequestHandler<DeleteUserCommandRequest, DeleteUserCommandResponse>
{
    public async Task<DeleteUserCommandResponse> Handle(
        DeleteUserCommandRequest request,
        CancellationToken cancellationToken)
    {
        // Stops an already-cancelled request before any message is published.
        cancellationToken.ThrowIfCancellationRequested();

        var deleteUserResponse = await eventBusService.PublishRpc<DeleteUserEvent, DeleteUserRpcResponse>(new DeleteUserEvent
        {
            TenantId = tenantProvider.TenantId,
            ToDeleteUserId = request.ToDeleteUserId,
            CurrentUserId = request.CurrentUserId
        }, cancellationToken).ConfigureAwait(false);

        return new DeleteUserCommandResponse
        {
            Result = deleteUserResponse.Result.ToHandlerResultType(),
            ResponseKey = deleteUserResponse.ResponseKey,
            ResponseMessage = deleteUserResponse.ResponseMessage
        };
    }
}
