/*
 * Updates a user's data or role through the event bus and, when asked, the show-tutorial flag in
 * the local user repository. The user is first fetched by id over RPC so that the stored username
 * can be copied into the request's update parameters. The update event is then published with an
 * update type chosen by whether a role was supplied. A non-success update result ends the call.
 * Otherwise the tutorial flag is written only when ShowTutorial has a value. Every path past the
 * update returns the bus update's result, key and message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.User;
using Jalridex.Mddso.Api.Models.Users;
using Jalridex.Mddso.Api.EventBus.Events.User.RpcResponses;
using Mddso.Common.Data.Repositories;
using Microsoft.Extensions.Logging;
using MediatR;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.Users.UpdateUser;

public class UpdateUserCommandHandler(IUserRepository userRepository, IEventBusService eventBusService, IEventBusTenantProvider tenantProvider)
    : IRequestHandler<UpdateUserCommandRequest, UpdateUserCommandResponse>
{
    private IUserRepository _userRepository = userRepository;
    private IEventBusService _eventBusService = eventBusService;
    private IEventBusTenantProvider _tenantProvider = tenantProvider;

    public async Task<UpdateUserCommandResponse> Handle(UpdateUserCommandRequest request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        //Decide what flags will have to be checked in the DAL depending on what actions need to be performed
        UpdateType updateType = UpdateType.UserData;
        // Any non-null Role switches the type to UserRole, so a request that changes a role and
        // other fields is sent as UserRole only.
        if (request.UpdateUserParameters.Role is not null)
            updateType = UpdateType.UserRole;

        //Get user to update 
        var getUserQueryRpcResponse = await _eventBusService.PublishRpc<GetUserQueryRpcEvent, GetUserQueryRpcResponse>(
            new GetUserQueryRpcEvent
            {
                TenantId = _tenantProvider.TenantId,
                QueryToCall = UserQueryToCall.GetById,
                Input = request.UpdateUserParameters.UserId
            }, cancellationToken);

        // An unknown user id returns here, before any update event is published.
        if (getUserQueryRpcResponse.User is null)
            return new UpdateUserCommandResponse()
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "User not found"
            };

        //Add username to the parameters for our RPC event
        request.UpdateUserParameters.UserName = getUserQueryRpcResponse.User.UserName;

        //Update user
        var updateUserResponse = await _eventBusService.PublishRpc<UpdateUserEvent, UpdateUserResponse>(
            new UpdateUserEvent
            {
                TenantId = _tenantProvider.TenantId,
                CurrentUserId = request.CurrentUserId,
                UpdateParameters = request.UpdateUserParameters,
                UpdateType = updateType
            }, cancellationToken).ConfigureAwait(false);

        // Any non-success bus result is mapped through ToHandlerResultType and returned with the
        // bus's key and message, and the tutorial step is skipped.
        if (updateUserResponse.Result != RpcResponse.ResultType.Success)
        {
            return new UpdateUserCommandResponse
            {
                Result = updateUserResponse.Result.ToHandlerResultType(),
                ResponseKey = updateUserResponse.ResponseKey,
                ResponseMessage = updateUserResponse.ResponseMessage
            };
        }

        // A null ShowTutorial means no tutorial change, so the update result is returned as is.
        if (request.UpdateUserParameters.ShowTutorial is null)
        {
            return new UpdateUserCommandResponse
            {
                Result = updateUserResponse.Result.ToHandlerResultType(),
                ResponseKey = updateUserResponse.ResponseKey,
                ResponseMessage = updateUserResponse.ResponseMessage
            };
        }

        // The user is reloaded from the local repository here rather than reused from the RPC
        // result, and the same UserId is used.
        var user = await _userRepository.GetById(request.UpdateUserParameters.UserId, cancellationToken);

        // The bus update has already been applied at this point, and this Error return does not
        // undo it.
        if (user is null)
        {
            return new UpdateUserCommandResponse()
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "User settings not found"
            };
        }

        //Set Show Tutorial Depending On User's Will.
        var setShowTutorialResult = await _userRepository.SetShowTutorial(user.Id,
            request.UpdateUserParameters.ShowTutorial.Value, cancellationToken);

        // The result, key and message all come from the bus update response; nothing from the
        // tutorial write is included.
        return new UpdateUserCommandResponse
        {
            Result = updateUserResponse.Result.ToHandlerResultType(),
            ResponseKey = updateUserResponse.ResponseKey,
            ResponseMessage = updateUserResponse.ResponseMessage
        };
    }
}
