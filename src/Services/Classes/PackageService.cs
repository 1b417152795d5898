/*
 * Connects package-related event bus messages to mediator requests. OnStarted subscribes nine
 * handlers. Each handler checks cancellation, logs, converts its event into a mediator command or
 * query, sends it through Send, and maps the mediator's result type onto the RPC result type with
 * MapResultType. The three query handlers also copy their payload (one package, a package list, or
 * CVEs) into a typed RPC response. The mediator is constructor-injected, so every handler shares
 * one mediator instance for the service's lifetime rather than resolving it per event.
 */
using Mddso.Common.Events.Packages;
using Microsoft.Extensions.Logging;
using Jalridex.Mddso.Api.Events;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.Mediator.Packages.CreatePackage;
using Jalridex.Mddso.Api.Mediator.Packages.DeletePackage;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.Mediator.Packages.DeletePackagesReference;
using Jalridex.Mddso.Api.Mediator.Packages.ProcessPackages;
using Jalridex.Mddso.Api.Mediator.Packages.UpdatePackage;
using Jalridex.Mddso.Api.Models;
using Jalridex.Mddso.Api.Services.Interfaces;
using MediatR;
using Jalridex.Mddso.Api.Mediator.Packages.GetPackageById;
using Jalridex.Mddso.Api.Mediator.Packages.GetPackages;
using Task = System.Threading.Tasks.Task;
using CancellationToken = System.Threading.CancellationToken;
using Jalridex.Mddso.Api.Mediator.Packages.GetPackageCves;

namespace Jalridex.Mddso.Api.Services.Classes;

public class PackageService(
    IEventBusService eventBusService,
    ILogger<IPackageService> logger,
    IMediator mediator) : IPackageService
{
    
    /// <summary>
    /// Subscriptions are awaited one after another. If one throws, the later ones are never
    /// registered, and nothing here undoes the earlier ones.
    /// </summary>
    public async Task OnStarted(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        logger.LogInformation("Package Service starting, subscribing to package-related EventBus events.");
        
        await eventBusService.SubscribeToCreatePackageEvent(HandleCreatePackageEvent, cancellationToken);
        await eventBusService.SubscribeToUpdatePackageEvent(HandleUpdatePackageEvent, cancellationToken);
        await eventBusService.SubscribeToDeletePackageEvent(HandleDeletePackageEvent, cancellationToken);
        await eventBusService.SubscribeToDeletePackageReferenceEvent(HandleDeletePackageReferenceEvent, cancellationToken);
        await eventBusService.SubscribeToProcessPackagesEvent(HandleProcessPackagesEvent, cancellationToken);
        await eventBusService.SubscribeToProcessPackageEvent(HandleProcessPackageEvent, cancellationToken);
        await eventBusService.SubscribeToGetPackageByIdEvent(HandleGetPackageByIdEvent, cancellationToken);
        await eventBusService.SubscribeToGetFilteredPackagesEvent(HandleGetFilteredPackagesEvent, cancellationToken);
        await eventBusService.SubscribeToGetPackageCvesEvent(HandleGetPackageCvesEvent, cancellationToken);
        
        logger.LogInformation("PackageService successfully subscribed to all package-related EventBus events.");
    }

    /// <summary>
    /// Every handler reaches the mediator only through this method, so it is the single point where
    /// the request and its typed response pass between them.
    /// </summary>
    private async System.Threading.Tasks.Task<TResponse> Send<TResponse>(IRequest<TResponse> request, CancellationToken ct)
    {
        var response = await mediator.Send(request, ct);
        return response;
    }

    #region Event Handlers

    /// <summary>
    /// The log line dereferences request.Package, so a null Package throws here before any command
    /// is sent.
    /// </summary>
    private async System.Threading.Tasks.Task<RpcResponse> HandleCreatePackageEvent(CreatePackageEvent request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        logger.LogInformation("Received CreatePackageEvent for package: {PackageName}", request.Package.Name);

        var response = await Send(new CreatePackageCommandRequest { Package = request.Package }, cancellationToken);
        
        return new RpcResponse { Result = MapResultType(response.Result), ResponseMessage = response.ResponseMessage };
    }

    private async System.Threading.Tasks.Task<RpcResponse> HandleUpdatePackageEvent(UpdatePackageEvent request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        logger.LogInformation("Received UpdatePackageEvent for package ID: {PackageId}", request.PackageId);

        // Only UpdatedPackage goes into the command; PackageId is used solely for logging, and the
        // command receives no separate id.
        var response = await Send(new UpdatePackageCommandRequest { Package = request.UpdatedPackage }, cancellationToken);
        
        return new RpcResponse { Result = MapResultType(response.Result), ResponseMessage = response.ResponseMessage };
    }

    private async System.Threading.Tasks.Task<RpcResponse> HandleDeletePackageEvent(DeletePackageEvent request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        logger.LogInformation("Received DeletePackageEvent for package ID: {PackageId}", request.PackageId);

        // Only the id is forwarded; the response carries no package data back, just the mapped
        // result and message.
        var response = await Send(new DeletePackageCommandRequest { PackageId = request.PackageId }, cancellationToken);
        
        return new RpcResponse { Result = MapResultType(response.Result), ResponseMessage = response.ResponseMessage };
    }

    private async System.Threading.Tasks.Task<RpcResponse> HandleDeletePackageReferenceEvent(DeletePackageReferenceEvent request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        logger.LogInformation("Received DeletePackageReferenceEvent for package ID: {PackageId}", request.PackageId);

        // All four fields from the event are copied into the command, so the reference removal is
        // scoped by package, connection, repository and reference together.
        var response = await Send(new DeletePackageReferenceCommandRequest { PackageId = request.PackageId, Connection = request.Connection, Repository = request.Repository, Reference = request.Reference }, cancellationToken);
        
        return new RpcResponse { Result = MapResultType(response.Result), ResponseMessage = response.ResponseMessage };
    }

    private async System.Threading.Tasks.Task<RpcResponse> HandleProcessPackagesEvent(ProcessPackagesEvent request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Logs request.Scan.Id, so a null Scan throws before the command is built.
        logger.LogInformation("Received ProcessPackagesEvent for Scan ID: {ScanId}", request.Scan.Id);

        var response = await Send(new ProcessPackagesCommandRequest { Scan = request.Scan }, cancellationToken);
        
        return new RpcResponse { Result = MapResultType(response.Result), ResponseMessage = response.ResponseMessage };
    }

    private async System.Threading.Tasks.Task<RpcResponse> HandleProcessPackageEvent(ProcessPackageEvent request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        logger.LogInformation("Received ProcessPackagesEvent for Scan ID: {ScanId}", request.Scan.Id);

        // Reuses the batch command for a single file by wrapping request.File in a one-element
        // Files collection. HandleProcessPackagesEvent sets no Files at all, leaving that property
        // at its default.
        var response = await Send(new ProcessPackagesCommandRequest { Files = [request.File], Scan = request.Scan }, cancellationToken);
        
        return new RpcResponse { Result = MapResultType(response.Result), ResponseMessage = response.ResponseMessage };
    }
    
    private async System.Threading.Tasks.Task<GetPackageByIdRpcResponse> HandleGetPackageByIdEvent(GetPackageByIdEvent request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        logger.LogInformation("Received GetPackageByIdEvent for package ID: {PackageId}", request.PackageId);

        var response = await Send(new GetPackageByIdQueryRequest { Id = request.PackageId }, cancellationToken);
        
        // The Package is copied regardless of the result type, so a non-success response carries
        // whatever the query returned.
        return new GetPackageByIdRpcResponse { Package = response.Package, Result = MapResultType(response.Result), ResponseMessage = response.ResponseMessage};
    }
    
    private async System.Threading.Tasks.Task<GetFilteredPackagesRpcResponse> HandleGetFilteredPackagesEvent(GetFilteredPackagesEvent request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        logger.LogInformation("Received GetFilteredPackagesEvent with search term: {Search}", request.Search);

        // The event's Severities feed the query's Vulnerabilities filter. Every other filter maps
        // to a property of the same name.
        var response = await Send(new GetPackagesQueryRequest
        {
            Name = request.Name,
            Version = request.Version,
            Vulnerabilities = request.Severities,
            LicenseRisks = request.LicenseRisks,
            Connection = request.Connection,
            Repository = request.Repository,
            Reference = request.Reference,
            ScanId = request.ScanId,
            Search = request.Search
        }, cancellationToken);

        // A null package list becomes an empty one, so callers always receive a collection. Cves
        // in the CVE handler gets no such default.
        return new GetFilteredPackagesRpcResponse { Packages = response.Packages ?? [], Result = MapResultType(response.Result), ResponseMessage = response.ResponseMessage };
    }

    private async System.Threading.Tasks.Task<GetPackageCvesRpcResponse> HandleGetPackageCvesEvent(GetPackageCvesEvent request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        logger.LogInformation("Received GetPackageCvesEvent for package ID: {PackageId}", request.PackageId);

        var response = await Send(new GetPackageCvesQueryRequest { Id = request.PackageId }, cancellationToken);

        return new GetPackageCvesRpcResponse
        {
            Cves = response.Cves,
            Result = MapResultType(response.Result),
            ResponseMessage = response.ResponseMessage
        };
    }
    
    /// <summary>
    /// The four known handler results map one-to-one, and any other value falls back to Error
    /// instead of throwing. Unlike CrossDomainHostedService, which turns every non-success result
    /// into Error, NotFound and InternalError are kept distinct here.
    /// </summary>
    private static RpcResponse.ResultType MapResultType(Mediator.HandlerResponse.ResultType result) => result switch
    {
        Mediator.HandlerResponse.ResultType.Success => RpcResponse.ResultType.Success,
        Mediator.HandlerResponse.ResultType.Error => RpcResponse.ResultType.Error,
        Mediator.HandlerResponse.ResultType.InternalError => RpcResponse.ResultType.InternalError,
        Mediator.HandlerResponse.ResultType.NotFound => RpcResponse.ResultType.NotFound,
        _ => RpcResponse.ResultType.Error
    };

    #endregion
}
