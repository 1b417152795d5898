/*
 * Answers credential-validation RPCs for the Direct protocol on the event bus. OnStarted builds
 * queue and routing names from the protocol type and subscribes ValidateCredentialsHandler through
 * a bus instance from the factory. The handler returns the received credentials with a Success
 * result without inspecting them.
 */
using System.Threading;
using System.Threading.Tasks;
using Mddso.Common.Events;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Models;
using Mddso.Common.RpcResponses;
using Jalridex.Mddso.Api.Services.Interfaces;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Services.Classes;

/// <summary>
/// EventBus responder for the <c>direct</c> protocol listener.
/// Binds to its dedicated Direct queue and answers transfer-credential validation RPCs.
/// </summary>
public sealed class DirectFileService(IEventBusFactory eventBusFactory) : IDirectFileService
{

    public async Task OnStarted(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var eventBus = eventBusFactory.GetEventBusInstance();
        // The enum interpolates as its member name, giving "validate_credentials_request_Direct".
        // That base name is passed with a "_queue" suffix as the first argument and bare as the
        // third.
        var validateDeviceAuthCredentialsRequestQueueName =
            $"validate_credentials_request_{ProtocolType.Direct}";
        var options = StoragesEvents.GetDirectEventBusOptions(
            validateDeviceAuthCredentialsRequestQueueName + "_queue",
            "storages_specific_storage",
            validateDeviceAuthCredentialsRequestQueueName);

        await eventBus.SubscribeRpc<ValidateCredentialsEvent, ValidateCredentialsRpcResponse>(
            options,
            ValidateCredentialsHandler,
            cancellationToken);
    }

    /// <summary>
    /// Accepts any credentials: a successful response is always returned.
    /// </summary>
    private static Task<ValidateCredentialsRpcResponse> ValidateCredentialsHandler(
        ValidateCredentialsEvent validateCredentialsEvent,
        CancellationToken cancellationToken)
    {
        // Cancellation is the only way this handler fails; otherwise it completes synchronously
        // through Task.FromResult.
        cancellationToken.ThrowIfCancellationRequested();

        return Task.FromResult(new ValidateCredentialsRpcResponse
        {
            Credentials = validateCredentialsEvent.Credentials,
            Result = RpcResponse.ResultType.Success
        });
    }
}
