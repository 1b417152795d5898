/*
 * Connects the event bus to the mediator for starting cross-domain transfers. OnStarted registers
 * HandleStartCrossDomainTransferEvent with the event bus service, so no transfer events reach this
 * class before it runs. Each received event is copied into a
 * StartCrossDomainTransferCommandRequest. That request is sent through a mediator resolved from a
 * fresh async DI scope. The handler's outcome is reduced to an RpcResponse for the caller.
 */
using Mddso.Common.Events.CrossDomain;
using Mddso.Common.Enums;
using Microsoft.Extensions.DependencyInjection;
using MediatR;
using Microsoft.Extensions.Logging;
using Jalridex.Mddso.Api.Events;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.Mediator.Lowside.StartCrossDomainTransfer;
using Jalridex.Mddso.Api.Models;
using Jalridex.Mddso.Api.Services.Interfaces;
using jalridex.mdss.eventbus.common;
using Task = System.Threading.Tasks.Task;
using CancellationToken = System.Threading.CancellationToken;

namespace Jalridex.Mddso.Api.Services.Classes;

/// <summary>
/// Keeps only the three injected dependencies; the logger is typed to ICrossDomainService, so its
/// log category is that interface's name rather than this class.
/// </summary>
public class CrossDomainHostedService(
    IEventBusService eventBusService,
    IServiceScopeFactory serviceScopeFactory,
    ILogger<ICrossDomainService> logger) : ICrossDomainService
{
    private IEventBusService _eventBusService = eventBusService;
    private IServiceScopeFactory _serviceScopeFactory = serviceScopeFactory;
    private ILogger<ICrossDomainService> _logger = logger;

    public async Task OnStarted(CancellationToken cancellationToken = default)
    {
        // Checked before subscribing, so a token already cancelled at startup throws and leaves
        // the handler unregistered.
        cancellationToken.ThrowIfCancellationRequested();

        await _eventBusService.SubscribeToStartCrossDomainTransferEvent(HandleStartCrossDomainTransferEvent, cancellationToken);
    }

    /// <summary>
    /// Event handler: Starts a cross-domain transfer using the StartCrossDomainTransferCommandRequest.
    /// Creates a DI scope so the Mediator request can resolve scoped services (DbContext, repositories, etc.).
    /// </summary>
    private async System.Threading.Tasks.Task<RpcResponse> HandleStartCrossDomainTransferEvent(
        StartCrossDomainTransferEvent transferEvent,
        CancellationToken cancellationToken)
    {
        _logger.LogInformation(
            "Received StartCrossDomainTransfer event for workflow {WorkflowId}, repository {RepositoryId}.",
            transferEvent.WorkflowId, transferEvent.RepositoryId);

        // One scope per event means scoped services live only for this transfer. They are disposed
        // asynchronously when the method exits, including when Send throws.
        await using var scope = _serviceScopeFactory.CreateAsyncScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        var result = await mediator.Send(
            new StartCrossDomainTransferCommandRequest
            {
                StorageId = transferEvent.StorageId,
                RepositoryId = transferEvent.RepositoryId,
                RepositoryName = transferEvent.RepositoryName,
                Reference = transferEvent.Reference,
                Organization = transferEvent.Organization,
                TransmissionId = transferEvent.TransmissionId
            },
            cancellationToken);

        // Only a Success handler result becomes Success; every other result, such as NotFound or
        // InternalError, collapses to Error. The response message passes through unchanged.
        return new RpcResponse
        {
            Result = result.Result == Mediator.HandlerResponse.ResultType.Success
                ? RpcResponse.ResultType.Success
                : RpcResponse.ResultType.Error,
            ResponseMessage = result.ResponseMessage
        };
    }
}
