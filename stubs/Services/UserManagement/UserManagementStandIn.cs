// Stand-in for the platform's user-management service: answers the gateway's user, API-key and token
// routes (ApiToUserManagementEvents, exchange "user") on the shared database. Passwords are stored with
// jalridex.mdcs.common.PasswordHasher, the scheme the gateway's sign-in verifies. Not the real service.
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.EventBus.Events;
using Jalridex.Mddso.Api.EventBus.Events.ApiKey;
using Jalridex.Mddso.Api.EventBus.Events.ApiKey.RpcResponses;
using Jalridex.Mddso.Api.EventBus.Events.RefreshToken;
using Jalridex.Mddso.Api.EventBus.Events.RefreshToken.RpcResponses;
using Jalridex.Mddso.Api.EventBus.Events.ResetToken;
using Jalridex.Mddso.Api.EventBus.Events.ResetToken.RpcResponses;
using Jalridex.Mddso.Api.EventBus.Events.User;
using Jalridex.Mddso.Api.EventBus.Events.User.RpcResponses;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Events.ApiKey;
using Mddso.Common.Events.Users;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Jalridex.StandIn.Services.UserManagement;

/// <summary>
/// Subscribes every user-management route the gateway publishes and answers it from the shared
/// database. The handlers live in the other parts of this class (users, API keys, tokens).
/// </summary>
internal sealed partial class UserManagementStandIn(
    IEventBusFactory eventBusFactory,
    IDbContextFactory<CommonDbContext> contextFactory,
    IUserRepository userRepository,
    IAuthTokenRepository authTokenRepository,
    ILogger<UserManagementStandIn> logger) : IHostedService
{
    public async Task StartAsync(CancellationToken cancellationToken)
    {
        var bus = await eventBusFactory.CreateEventBus(new EventBusConfig(), cancellationToken);

        await bus.SubscribeRpc<GetUsersEvent, GetUsersRpcResponse>(
            Route(ApiToUserManagementEvents.GetUsers), GetUsers, cancellationToken);
        await bus.SubscribeRpc<GetUserQueryRpcEvent, GetUserQueryRpcResponse>(
            Route(ApiToUserManagementEvents.GetUserQuery), GetUserQuery, cancellationToken);
        await bus.SubscribeRpc<RegisterUserEvent, RegisterUserResponse>(
            Route(ApiToUserManagementEvents.RegisterUser), RegisterUser, cancellationToken);
        await bus.SubscribeRpc<CreateUserEvent, CreateUserResponse>(
            Route(ApiToUserManagementEvents.CreateUser), CreateUser, cancellationToken);
        await bus.SubscribeRpc<DeleteUserEvent, DeleteUserRpcResponse>(
            Route(ApiToUserManagementEvents.DeleteUser), DeleteUser, cancellationToken);
        await bus.SubscribeRpc<UpdateUserEvent, UpdateUserResponse>(
            Route(ApiToUserManagementEvents.UpdateUser), UpdateUser, cancellationToken);

        await bus.SubscribeRpc<GetApiKeyRpcEvent, GetApiKeyRpcResponse>(
            Route(ApiToUserManagementEvents.GetApiKey), GetApiKey, cancellationToken);
        await bus.SubscribeRpc<GetApiKeysRpcEvent, GetApiKeysRpcResponse>(
            Route(ApiToUserManagementEvents.GetApiKeys), GetApiKeys, cancellationToken);
        await bus.SubscribeRpc<DeleteApiKeyRpcEvent, DeleteApiKeyRpcResponse>(
            Route(ApiToUserManagementEvents.DeleteApiKey), DeleteApiKey, cancellationToken);
        await bus.SubscribeRpc<AddApiKeyRpcEvent, AddApiKeyRpcResponse>(
            Route(ApiToUserManagementEvents.AddApiKey), AddApiKey, cancellationToken);
        await bus.SubscribeRpc<UpdateApiKeyRpcEvent, UpdateApiKeyRpcResponse>(
            Route(ApiToUserManagementEvents.UpdateApiKey), UpdateApiKey, cancellationToken);

        await bus.SubscribeRpc<AddResetTokenRpcEvent, AddResetTokenRpcResponse>(
            Route(ApiToUserManagementEvents.AddResetToken), AddResetToken, cancellationToken);
        await bus.SubscribeRpc<GetResetTokenRpcEvent, GetResetTokenRpcResponse>(
            Route(ApiToUserManagementEvents.GetResetToken), GetResetToken, cancellationToken);
        await bus.SubscribeRpc<DeleteResetTokenRpcEvent, DeleteResetTokenRpcResponse>(
            Route(ApiToUserManagementEvents.DeleteResetToken), DeleteResetToken, cancellationToken);
        await bus.SubscribeRpc<DeleteRefreshTokenRpcEvent, DeleteRefreshTokenRpcResponse>(
            Route(ApiToUserManagementEvents.DeleteRefreshToken), DeleteRefreshToken, cancellationToken);

        logger.LogInformation("User-management stand-in is answering on the gateway's user routes.");
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    private static EventBusOptions Route(string name) => ApiToUserManagementEvents.GetOptions(name);

    /// <summary>
    /// A reply of the given type that carries only an outcome.
    /// </summary>
    private static T Reply<T>(RpcResponse.ResultType result, string key, string message) where T : RpcResponse, new() =>
        new() { Result = result, ResponseKey = key, ResponseMessage = message };

    private static T Success<T>(string message = "Successful request") where T : RpcResponse, new() =>
        Reply<T>(RpcResponse.ResultType.Success, "REST_API_MSG_SUCCESS", message);
}
