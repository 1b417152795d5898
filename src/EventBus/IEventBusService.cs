using Mddso.Common.Events;
using Mddso.Common.Events.CrossDomain;
using Mddso.Common.Events.Packages;
using Mddso.Common.Events.Scans;
using Mddso.Common.Services.Interfaces;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus;

/// <summary>
/// API-specific implementation of the event bus service.
/// Extends the common event bus service with API-specific event handling capabilities.
/// </summary>
public interface IEventBusService : ICommonEventBusService
{
    /// <summary>
    /// Publishes an event message to the event bus.
    /// </summary>
    /// <typeparam name="TMessage">The type of the event message to publish. Must inherit from EventBusMessage.</typeparam>
    /// <param name="message">The event message to be published.</param>
    /// <param name="cancellationToken">A CancellationToken that can be used to cancel the operation.</param>
    /// <returns>A Task representing the asynchronous operation.</returns>
    public Task Publish<TMessage>(TMessage message, CancellationToken cancellationToken = default)
        where TMessage : EventBusInternalMessage;

    /// <summary>
    /// Subscribes to retrieve a detailed scan via an RPC event.
    /// This method registers a callback function that will be invoked when a detailed scan
    /// event is received.
    /// </summary>
    /// <param name="callbackFunction">The function to be called when a detailed scan event is received.
    /// It takes a GetDetailedScanRpcEvent and a CancellationToken as parameters and returns
    /// a Task<GetDetailedScanRpcResponse>.</param>
    /// <param name="cancellationToken">A CancellationToken that can be used to cancel the operation.</param>
    /// <returns>A Task representing the asynchronous operation.</returns>
    public Task SubscribeToGetDetailedScanRpcEvent(
        Func<GetDetailedScanRpcEvent, CancellationToken, Task<GetDetailedScanRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Subscribes to create a package via an RPC event.
    /// This method registers a callback function that will be invoked when a create package
    /// event is received.
    /// </summary>
    /// <param name="callbackFunction">The function to be called when a create package event is received.
    /// It takes a CreatePackageEvent and a CancellationToken as parameters and returns
    /// a Task<RpcResponse>.</param>
    /// <param name="cancellationToken">A CancellationToken that can be used to cancel the operation.</param>
    /// <returns>A Task representing the asynchronous operation.</returns>
    public Task SubscribeToCreatePackageEvent(
        Func<CreatePackageEvent, CancellationToken, Task<RpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Subscribes to update a package via an RPC event.
    /// This method registers a callback function that will be invoked when an update package
    /// event is received.
    /// </summary>
    /// <param name="callbackFunction">The function to be called when an update package event is received.
    /// It takes an UpdatePackageEvent and a CancellationToken as parameters and returns
    /// a Task<RpcResponse>.</param>
    /// <param name="cancellationToken">A CancellationToken that can be used to cancel the operation.</param>
    /// <returns>A Task representing the asynchronous operation.</returns>
    public Task SubscribeToUpdatePackageEvent(
        Func<UpdatePackageEvent, CancellationToken, Task<RpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Subscribes to delete a package via an RPC event.
    /// This method registers a callback function that will be invoked when a delete package
    /// event is received.
    /// </summary>
    /// <param name="callbackFunction">The function to be called when a delete package event is received.
    /// It takes a DeletePackageEvent and a CancellationToken as parameters and returns
    /// a Task<RpcResponse>.</param>
    /// <param name="cancellationToken">A CancellationToken that can be used to cancel the operation.</param>
    /// <returns>A Task representing the asynchronous operation.</returns>
    public Task SubscribeToDeletePackageEvent(
        Func<DeletePackageEvent, CancellationToken, Task<RpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Subscribes to delete a package reference via an RPC event.
    /// This method registers a callback function that will be invoked when a delete package reference
    /// event is received.
    /// </summary>
    /// <param name="callbackFunction">The function to be called when a delete package event is received.
    /// It takes a DeletePackageReferenceEvent and a CancellationToken as parameters and returns
    /// a Task<RpcResponse>.</param>
    /// <param name="cancellationToken">A CancellationToken that can be used to cancel the operation.</param>
    /// <returns>A Task representing the asynchronous operation.</returns>
    public Task SubscribeToDeletePackageReferenceEvent(
        Func<DeletePackageReferenceEvent, CancellationToken, Task<RpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Subscribes to process packages via an RPC event.
    /// This method registers a callback function that will be invoked when a process packages
    /// event is received.
    /// </summary>
    /// <param name="callbackFunction">The function to be called when a process packages event is received.
    /// It takes a ProcessPackagesEvent and a CancellationToken as parameters and returns
    /// a Task<RpcResponse>.</param>
    /// <param name="cancellationToken">A CancellationToken that can be used to cancel the operation.</param>
    /// <returns>A Task representing the asynchronous operation.</returns>
    public Task SubscribeToProcessPackagesEvent(
        Func<ProcessPackagesEvent, CancellationToken, Task<RpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Subscribes to process package via an RPC event.
    /// This method registers a callback function that will be invoked when a process package
    /// event is received.
    /// </summary>
    /// <param name="callbackFunction">The function to be called when a process package event is received.
    /// It takes a ProcessPackageEvent and a CancellationToken as parameters and returns
    /// a Task<RpcResponse>.</param>
    /// <param name="cancellationToken">A CancellationToken that can be used to cancel the operation.</param>
    /// <returns>A Task representing the asynchronous operation.</returns>
    public Task SubscribeToProcessPackageEvent(
        Func<ProcessPackageEvent, CancellationToken, Task<RpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Subscribes to process scan via an RPC event.
    /// This method registers a callback function that will be invoked when a process scan
    /// event is received.
    /// </summary>
    /// <param name="callbackFunction">The function to be called when a process scan event is received.
    /// It takes a ProcessScanEvent and a CancellationToken as parameters and returns
    /// a Task<RpcResponse>.</param>
    /// <param name="cancellationToken">A CancellationToken that can be used to cancel the operation.</param>
    /// <returns>A Task representing the asynchronous operation.</returns>
    public Task SubscribeToProcessScanEvent(
        Func<ProcessScanEvent, CancellationToken, Task<RpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Subscribes to process scanned File via an RPC event.
    /// This method registers a callback function that will be invoked when a process scanned File
    /// event is received.
    /// </summary>
    /// <param name="callbackFunction">The function to be called when a process scanned File event is received.
    /// It takes a ProcessScannedFileEvent and a CancellationToken as parameters and returns
    /// a Task<RpcResponse>.</param>
    /// <param name="cancellationToken">A CancellationToken that can be used to cancel the operation.</param>
    /// <returns>A Task representing the asynchronous operation.</returns>
    public Task SubscribeToProcessScannedFileEvent(
        Func<ProcessScannedFileEvent, CancellationToken, Task<RpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Subscribes to get package by id via an RPC event.
    /// This method registers a callback function that will be invoked when a package by id
    /// event is received.
    /// </summary>
    /// <param name="callbackFunction">The function to be called when a package by id event is received.
    /// It takes a GetPackageByIdEvent and a CancellationToken as parameters and returns
    /// a Task<GetPackageByIdRpcResponse>.</param>
    /// <param name="cancellationToken">A CancellationToken that can be used to cancel the operation.</param>
    /// <returns>A Task representing the asynchronous operation.</returns>
    public Task SubscribeToGetPackageByIdEvent(
        Func<GetPackageByIdEvent, CancellationToken, Task<GetPackageByIdRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Subscribes to get packages by event filter via an RPC event.
    /// This method registers a callback function that will be invoked when a GetFilteredPackagesEvent
    /// event is received.
    /// </summary>
    /// <param name="callbackFunction">The function to be called when a GetFilteredPackagesEvent event is received.
    /// It takes a GetFilteredPackagesEvent and a CancellationToken as parameters and returns
    /// a Task<GetFilteredPackagesRpcResponse>.</param>
    /// <param name="cancellationToken">A CancellationToken that can be used to cancel the operation.</param>
    /// <returns>A Task representing the asynchronous operation.</returns>
    public Task SubscribeToGetFilteredPackagesEvent(
        Func<GetFilteredPackagesEvent, CancellationToken, Task<GetFilteredPackagesRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Subscribes to get package CVEs via an RPC event.
    /// This method registers a callback function that will be invoked when a GetPackageCvesEvent
    /// event is received.
    /// </summary>
    /// <param name="callbackFunction">The function to be called when a GetPackageCvesEvent event is received.
    /// It takes a GetPackageCvesEvent and a CancellationToken as parameters and returns
    /// a Task<GetPackageCvesRpcResponse>.</param>
    /// <param name="cancellationToken">A CancellationToken that can be used to cancel the operation.</param>
    /// <returns>A Task representing the asynchronous operation.</returns>
    public Task SubscribeToGetPackageCvesEvent(
        Func<GetPackageCvesEvent, CancellationToken, Task<GetPackageCvesRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Subscribes to start a cross-domain transfer via an RPC event.
    /// This method registers a callback function that will be invoked when a StartCrossDomainTransferEvent
    /// event is received.
    /// </summary>
    /// <param name="callbackFunction">The function to be called when a StartCrossDomainTransferEvent event is received.
    /// It takes a StartCrossDomainTransferEvent and a CancellationToken as parameters and returns
    /// a Task<RpcResponse>.</param>
    /// <param name="cancellationToken">A CancellationToken that can be used to cancel the operation.</param>
    /// <returns>A Task representing the asynchronous operation.</returns>
    public Task SubscribeToStartCrossDomainTransferEvent(
        Func<StartCrossDomainTransferEvent, CancellationToken, Task<RpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default);
}
