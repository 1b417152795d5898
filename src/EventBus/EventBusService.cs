/*
 * Turns typed messages into event-bus calls by working out routing options for each message type,
 * then either publishing one-way, publishing an RPC request and awaiting its typed response, or
 * registering an RPC handler on a queue. Every method goes through the EventBus member inherited
 * from EventBusServiceBase, built from the factory passed to the constructor. The generic publish
 * methods resolve options in GetOptions from the message's compile-time type name and throw for
 * any type without a case there. The subscribe and service-address methods build their options
 * directly. A publisher and a handler only meet when both sides produce the same options.
 */
using Mddso.Common.Events;
using Mddso.Common.Events.Connections;
using Mddso.Common.Events.CrossDomain;
using Mddso.Common.Events.Packages;
using Mddso.Common.Events.Scans;
using Mddso.Common.Events.WebHooks;
using Mddso.Common.Services.Interfaces;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.EventBus.Events;
using Jalridex.Mddso.Api.EventBus.Events.Audit;
using Jalridex.Mddso.Api.EventBus.Events.ExternalLoggers;
using Jalridex.Mddso.Api.EventBus.Events.JobDispatcher;
using Jalridex.Mddso.Api.EventBus.Events.Storage;

namespace Jalridex.Mddso.Api.EventBus;

/// <summary>
///     Eventbus implementation
/// </summary>
public sealed class EventBusService : EventBusServiceBase, IEventBusService, ICommonEventBusService
{
    /// <summary>
    /// The factory is passed to the base class, which supplies the EventBus member that every
    /// publish and subscribe call below uses.
    /// </summary>
    public EventBusService(
        IEventBusFactory eventBusFactory
    ) : base(eventBusFactory)
    {
    }

    /// <inheritdoc />
    public async Task Publish<TMessage>(TMessage message, CancellationToken cancellationToken = default)
        where TMessage : EventBusInternalMessage
    {
        // Cancellation is checked before routing, so a cancelled token raises
        // OperationCanceledException even for a message type that GetOptions would reject.
        cancellationToken.ThrowIfCancellationRequested();

        // The generic argument flows on as T, so routing uses the compile-time type, not the
        // runtime type. A StartScanEvent held in a variable typed as EventBusInternalMessage
        // resolves to the name "EventBusInternalMessage", matches no case, and throws
        // ArgumentOutOfRangeException.
        var options = GetOptions(message);

        await EventBus.Publish(message, options, cancellationToken);
    }

    /// <summary>
    /// Same routing as Publish, but it awaits a reply. The result is whatever EventBus.PublishRpc
    /// returns for these options, typed as TResponse, and it is handed back to the caller
    /// unchanged.
    /// </summary>
    public async Task<TResponse> PublishRpc<TMessage, TResponse>(TMessage message,
        CancellationToken cancellationToken = default)
        where TMessage : EventBusInternalMessage
        where TResponse : RpcResponse, new()
    {
        // As in Publish, a cancelled token fails here before any options are resolved or anything
        // is sent.
        cancellationToken.ThrowIfCancellationRequested();

        var options = GetOptions(message);

        var rpcResponse = await EventBus.PublishRpc<TMessage, TResponse>(message, options, cancellationToken);

        return rpcResponse;
    }

    /// <summary>
    ///     Get options for certain message type
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException"></exception>
    private static EventBusOptions GetOptions<T>(T message)
    {
        // Matches on Type.Name, the simple name without namespace. Several keys differ from the
        // type name, such as AddScanConfigurationEvent routing under "AddWorkflowEvent", so a
        // handler must subscribe with the key string used here, not the class name. Cases with a
        // when clause also read fields of the message. For example, an ExtractScanMetadataRequest
        // whose StorageVendor prints as "Abc" gets "extract_scan_metadata_query_abc" lowercased as
        // its first argument, "api_to_specific_storage" as its second, and
        // "extract_scan_metadata_query_Abc" with the original casing as its third. A name match
        // whose pattern check fails drops to the throwing default.
        return typeof(T).Name switch
        {
            nameof(LicenseValidationEvent) => JobDispatcherEvents.GetOptions("LicenseValidation"),
            nameof(StartScanEvent) => WorkflowManagerEvents.GetOptions("StartScanEvent"),
            nameof(StopScanEvent) => WorkflowManagerEvents.GetOptions("StopScanEvent"),
            nameof(AddScanConfigurationEvent) => WorkflowManagerEvents.GetOptions("AddWorkflowEvent"),
            nameof(UpdateScanConfigurationEvent) => WorkflowManagerEvents.GetOptions("UpdateWorkflowEvent"),
            nameof(DeleteScanConfigurationEvent) => WorkflowManagerEvents.GetOptions("DeleteWorkflowEvent"),
            nameof(GetSingleScanConfigurationEvent) => WorkflowManagerEvents.GetOptions("GetSingleWorkflowEvent"),
            nameof(GetMultipleScanConfigurationsEvent) => WorkflowManagerEvents.GetOptions("GetMultipleWorkflowsEvent"),
            nameof(AddScanInstanceEvent) => WorkflowManagerEvents.GetOptions("AddScanInstanceEvent"),
            nameof(DeleteScanInstanceEvent) => WorkflowManagerEvents.GetOptions("DeleteScanInstanceEvent"),
            nameof(GetSingleScanInstanceEvent) => WorkflowManagerEvents.GetOptions("GetSingleScanInstanceEvent"),
            nameof(UpdateScanInstanceEvent) => WorkflowManagerEvents.GetOptions("UpdateScanInstanceEvent"),
            nameof(GetMultipleScanInstancesEvent) => WorkflowManagerEvents.GetOptions("GetMultipleScanInstanceEvent"),
            nameof(AddScanPoolEvent) => WorkflowManagerEvents.GetOptions("AddScanPoolEvent"),
            nameof(DeleteScanPoolEvent) => WorkflowManagerEvents.GetOptions("DeleteScanPoolEvent"),
            nameof(GetSingleScanPoolEvent) => WorkflowManagerEvents.GetOptions("GetSingleScanPoolEvent"),
            nameof(GetMultipleScanPoolsEvent) => WorkflowManagerEvents.GetOptions("GetMultipleScanPoolsEvent"),
            nameof(UpdateScanPoolEvent) => WorkflowManagerEvents.GetOptions("UpdateScanPoolEvent"),
            nameof(CreateScheduledScanEvent) => WorkflowManagerEvents.GetOptions("CreateScheduledScanEvent"),
            nameof(DeleteScheduledScanEvent) => WorkflowManagerEvents.GetOptions("DeleteScheduledScanEvent"),

            nameof(AddStorageEvent) => StorageEvents.GetOptions("AddStorageEvent"),
            nameof(UpdateStorageEvent) => StorageEvents.GetOptions("UpdateStorageEvent"),
            nameof(DeleteStorageEvent) => StorageEvents.GetOptions("DeleteStorageEvent"),
            nameof(StorageDbQueryMessage) => StorageEvents.GetOptions("StorageDbQueryEvent"),

            nameof(WebHookDiscoveryObjectEvent) => GatewayToDiscoveryEvents.GetOptions(nameof(WebHookDiscoveryObject)),
            nameof(GetWebhookEventTypesRequest) when message is GetWebhookEventTypesRequest e =>
                ApiToStorageEvents.GetDirectEventBusOptionsWithTimeout($"get_webhook_event_types_{e.StorageVendor.ToString()}".ToLower(),
                    "api_to_specific_storage",
                    $"get_webhook_event_types_{e.StorageVendor.ToString()}"),
            nameof(ExtractScanMetadataRequest) when message is ExtractScanMetadataRequest e =>
                ApiToStorageEvents.GetDirectEventBusOptionsWithTimeout($"extract_scan_metadata_query_{e.StorageVendor.ToString()}".ToLower(),
                    "api_to_specific_storage",
                    $"extract_scan_metadata_query_{e.StorageVendor.ToString()}"),
            nameof(EnumerateStorageContentEvent) when message is EnumerateStorageContentEvent e =>
                ApiToStorageEvents.GetDirectEventBusOptionsWithTimeout($"enumerate_storage_content_{e.ProtocolType.ToString()}".ToLower(),
                    "api_to_specific_storage",
                    $"enumerate_storage_content_{e.ProtocolType.ToString()}"),
            nameof(EnumerateStorageResourcesEvent) when message is EnumerateStorageResourcesEvent e =>
                ApiToStorageEvents.GetDirectEventBusOptionsWithTimeout($"enumerate_storage_resources_content_{e.ProtocolType.ToString()}".ToLower(),
                    "api_to_specific_storage",
                    $"enumerate_storage_resources_content_{e.ProtocolType.ToString()}"),
            
            nameof(EnumerateRepositoryReferencesEvent) when message is EnumerateRepositoryReferencesEvent e =>
                ApiToStorageEvents.GetDirectEventBusOptionsWithTimeout($"enumerate_repository_references_{e.ProtocolType.ToString()}".ToLower(),
                    "api_to_specific_storage",
                    $"enumerate_repository_references_{e.ProtocolType.ToString()}"),

            nameof(RetrieveLogsRpcEvent) => AuditEvents.GetOptions("RetrieveLogs"),

            nameof(TestSmtpRpcEvent) => NotificationEvents.GetOptions("TestSmtpConnection"),
            nameof(TestTeamsConnectionEvent) => NotificationEvents.GetOptions("TestTeamsConnection"),
            nameof(GetSmtpConfigEvent) => NotificationEvents.GetOptions("GetSmtpConfigEvent"),
            nameof(UpdateSmtpConfigEvent) => NotificationEvents.GetOptions("UpdateSmtpConfigEvent"),
            
            nameof(GetUsersEvent) => ApiToUserManagementEvents.GetOptions("GetUsersEvent"),
            nameof(GetUserQueryRpcEvent) => ApiToUserManagementEvents.GetOptions("GetUserQueryEvent"),
            nameof(RegisterUserEvent) => ApiToUserManagementEvents.GetOptions("RegisterUserEvent"),
            nameof(CreateUserEvent) => ApiToUserManagementEvents.GetOptions("CreateUserEvent"),
            nameof(DeleteUserEvent) => ApiToUserManagementEvents.GetOptions("DeleteUserEvent"),
            nameof(UpdateUserEvent) => ApiToUserManagementEvents.GetOptions("UpdateUserEvent"),
            
            nameof(AddApiKeyRpcEvent) => ApiToUserManagementEvents.GetOptions("AddApiKeyRpcEvent"),
            nameof(GetApiKeyRpcEvent) => ApiToUserManagementEvents.GetOptions("GetApiKeyRpcEvent"),
            nameof(GetApiKeysRpcEvent) => ApiToUserManagementEvents.GetOptions("GetApiKeysRpcEvent"),
            nameof(DeleteApiKeyRpcEvent) => ApiToUserManagementEvents.GetOptions("DeleteApiKeyRpcEvent"),
            nameof(UpdateApiKeyRpcEvent) => ApiToUserManagementEvents.GetOptions("UpdateApiKeyRpcEvent"),

            nameof(AddRefreshTokenRpcEvent) => ApiToUserManagementEvents.GetOptions("AddRefreshTokenRpcEvent"),
            nameof(GetRefreshTokenRpcEvent) => ApiToUserManagementEvents.GetOptions("GetRefreshTokenRpcEvent"),
            nameof(UpdateRefreshTokenRpcEvent) => ApiToUserManagementEvents.GetOptions("UpdateRefreshTokenRpcEvent"),
            nameof(DeleteRefreshTokenRpcEvent) => ApiToUserManagementEvents.GetOptions("DeleteRefreshTokenRpcEvent"),

            nameof(AddResetTokenRpcEvent) => ApiToUserManagementEvents.GetOptions("AddResetTokenRpcEvent"),
            nameof(GetResetTokenRpcEvent) => ApiToUserManagementEvents.GetOptions("GetResetTokenRpcEvent"),
            nameof(DeleteResetTokenRpcEvent) => ApiToUserManagementEvents.GetOptions("DeleteResetTokenRpcEvent"),

            nameof(ScheduledScanDbQueryEvent) => DetailedScanEvents.GetOptions("GetScheduledScanQueryDbEvent"),

            nameof(ScheduleJobToSchedulerEvent) => JobDispatcherEvents.GetOptions("ScheduleJobToScheduler"),

            nameof(GetScanEvent) => WorkflowManagerEvents.GetOptions("GetScanEvent"),
            nameof(GetDetailedScanRpcEvent) => DetailedScanEvents.GetOptions("GetDetailedScanEvent"),
            nameof(DeleteScanEvent) => DetailedScanEvents.GetOptions("DeleteScanEvent"),

            nameof(CreatePackageEvent) => PackageEvents.GetOptions(nameof(CreatePackageEvent)),
            nameof(UpdatePackageEvent) => PackageEvents.GetOptions(nameof(UpdatePackageEvent)),
            nameof(DeletePackageEvent) => PackageEvents.GetOptions(nameof(DeletePackageEvent)),
            nameof(DeletePackageReferenceEvent) => PackageEvents.GetOptions(nameof(DeletePackageReferenceEvent)),
            nameof(ProcessPackagesEvent) => PackageEvents.GetOptions(nameof(ProcessPackagesEvent)),
            nameof(GetPackageByIdEvent) => PackageEvents.GetOptions(nameof(GetPackageByIdEvent)),
            nameof(GetFilteredPackagesEvent) => PackageEvents.GetOptions(nameof(GetFilteredPackagesEvent)),
            nameof(GetPackageCvesEvent) => PackageEvents.GetOptions(nameof(GetPackageCvesEvent)),

            nameof(CreateRtpScanEvent) => WorkflowManagerEvents.GetOptions(nameof(CreateRtpScanEvent)),
            nameof(ConfigureRtpScanEvent) => WorkflowManagerEvents.GetOptions(nameof(ConfigureRtpScanEvent)),
            
            nameof(ResetPasswordEvent) => NotificationEvents.GetOptions(nameof(RequestResetPassword)),
            nameof(ResetPasswordCompletedEvent) => NotificationEvents.GetOptions(nameof(ResetPasswordCompleted)),

            nameof(AddAccountEvent) => AccountsEvents.GetOptions(nameof(AddAccountEvent)),
            nameof(UpdateAccountEvent) => AccountsEvents.GetOptions(nameof(UpdateAccountEvent)),
            nameof(DeleteAccountEvent) => AccountsEvents.GetOptions(nameof(DeleteAccountEvent)),
            nameof(AccountDbQueryEvent) => AccountsEvents.GetOptions("AccountDbQueryEvent"),

            nameof(EnumerateAccountAvailableStorageUnitsRequestEvent) => AccountsEvents.GetOptions(
                "EnumerateAccountAvailableStorageUnitsRequestEvent"),
            nameof(ModifyExternalLoggerRpcEvent) => ExternalLoggerEvents.GetOptions("ModifyExternalLogger"),
            nameof(RetrieveExternalLoggersRpcEvent) => ExternalLoggerEvents.GetOptions("RetrieveExternalLoggers"),

            nameof(ProcessScanEvent) => DetailedScanEvents.GetOptions("ProcessScan"),
            nameof(ProcessScannedFileEvent) => DetailedScanEvents.GetOptions("ProcessScannedFile"),
            nameof(UpdateScanEvent) => WorkflowManagerEvents.GetOptions("UpdateScanEvent"),
            nameof(TestConnectionEvent) when message is TestConnectionEvent e => ConnectionsEvents.GetDirectEventBusOptions(
                $"test_connection_{e.ProtocolType.ToString()}_queue", "connections_events", $"test_connection_{e.ProtocolType.ToString()}_queue"),
            
            _ => throw new ArgumentOutOfRangeException(typeof(T).ToString(),
                " No corresponding handling for the provided event type")
        };
    }

    /// <summary>
    /// Builds direct options by hand from three literal names instead of calling GetOptions. The
    /// handler receives GetDetailedScanRpcEvent messages, and its returned
    /// GetDetailedScanRpcResponse is sent back as the RPC reply.
    /// </summary>
    public async Task SubscribeToGetDetailedScanRpcEvent(
        Func<GetDetailedScanRpcEvent, CancellationToken, Task<GetDetailedScanRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        // This method is async, so a cancelled token surfaces as a faulted returned Task rather
        // than as an exception at the call site.
        cancellationToken.ThrowIfCancellationRequested();

        // The three arguments are fixed literals, so every caller of this method registers on the
        // same queue.
        var options = DetailedScanEvents.GetDirectEventBusOptions("get_detailed_scan_queue", "scan_details", "get_detailed_scan");

        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Registers an RPC handler for CreatePackageEvent. The options come from the same
    /// PackageEvents.GetOptions(nameof(CreatePackageEvent)) call that GetOptions makes when this
    /// type is published, so the publisher and this handler resolve identical options.
    /// </summary>
    public async Task SubscribeToCreatePackageEvent(
        Func<CreatePackageEvent, CancellationToken, Task<RpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // nameof keeps the key tied to the type, so renaming the class changes the key here and in
        // GetOptions together.
        var options = PackageEvents.GetOptions(nameof(CreatePackageEvent));
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Handler registration for UpdatePackageEvent, keyed by the same nameof string as its publish
    /// case in GetOptions.
    /// </summary>
    public async Task SubscribeToUpdatePackageEvent(
        Func<UpdatePackageEvent, CancellationToken, Task<RpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = PackageEvents.GetOptions(nameof(UpdatePackageEvent));
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Handler registration for DeletePackageEvent, keyed by the same nameof string as its publish
    /// case in GetOptions.
    /// </summary>
    public async Task SubscribeToDeletePackageEvent(
        Func<DeletePackageEvent, CancellationToken, Task<RpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = PackageEvents.GetOptions(nameof(DeletePackageEvent));
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Handler registration for DeletePackageReferenceEvent, keyed by the same nameof string as its
    /// publish case in GetOptions.
    /// </summary>
    public async Task SubscribeToDeletePackageReferenceEvent(
        Func<DeletePackageReferenceEvent, CancellationToken, Task<RpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = PackageEvents.GetOptions(nameof(DeletePackageReferenceEvent));
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Handler registration for ProcessPackagesEvent, the plural batch type, keyed by the same
    /// nameof string as its publish case in GetOptions.
    /// </summary>
    public async Task SubscribeToProcessPackagesEvent(
        Func<ProcessPackagesEvent, CancellationToken, Task<RpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = PackageEvents.GetOptions(nameof(ProcessPackagesEvent));
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Registers for the singular ProcessPackageEvent under its own nameof key, which is a
    /// different string from the plural ProcessPackagesEvent registered above.
    /// </summary>
    public async Task SubscribeToProcessPackageEvent(
        Func<ProcessPackageEvent, CancellationToken, Task<RpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = PackageEvents.GetOptions(nameof(ProcessPackageEvent));
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// The handler returns a GetPackageByIdRpcResponse, which becomes the typed reply for a
    /// PublishRpc of GetPackageByIdEvent.
    /// </summary>
    public async Task SubscribeToGetPackageByIdEvent(
        Func<GetPackageByIdEvent, CancellationToken, Task<GetPackageByIdRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = PackageEvents.GetOptions(nameof(GetPackageByIdEvent));
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// The handler returns a GetFilteredPackagesRpcResponse, which becomes the typed reply for a
    /// PublishRpc of GetFilteredPackagesEvent.
    /// </summary>
    public async Task SubscribeToGetFilteredPackagesEvent(
        Func<GetFilteredPackagesEvent, CancellationToken, Task<GetFilteredPackagesRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = PackageEvents.GetOptions(nameof(GetFilteredPackagesEvent));
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// The handler returns a GetPackageCvesRpcResponse, which becomes the typed reply for a
    /// PublishRpc of GetPackageCvesEvent.
    /// </summary>
    public async Task SubscribeToGetPackageCvesEvent(
        Func<GetPackageCvesEvent, CancellationToken, Task<GetPackageCvesRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = PackageEvents.GetOptions(nameof(GetPackageCvesEvent));
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Not async: the Task from SubscribeRpc is returned directly instead of being awaited here.
    /// </summary>
    public Task SubscribeToProcessScanEvent(Func<ProcessScanEvent, CancellationToken, Task<RpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        // Because the method is not async, a cancelled token throws synchronously to the caller
        // instead of coming back inside a faulted Task as in the async subscribe methods above.
        cancellationToken.ThrowIfCancellationRequested();
        // "ProcessScan" is the same key that GetOptions uses for ProcessScanEvent, so publishing
        // that type reaches this handler.
        var options = DetailedScanEvents.GetOptions("ProcessScan");
        return EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public Task SubscribeToProcessScannedFileEvent(Func<ProcessScannedFileEvent, CancellationToken, Task<RpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // "ProcessScannedFile" is the same key that GetOptions uses for ProcessScannedFileEvent,
        // so publishing that type reaches this handler.
        var options = DetailedScanEvents.GetOptions("ProcessScannedFile");
        return EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }
    
    /// <summary>
    /// Registers under CrossDomainEvents with the nameof key. Like the two methods above it returns
    /// the SubscribeRpc task directly, so a cancelled token throws at the call.
    /// </summary>
    public Task SubscribeToStartCrossDomainTransferEvent(Func<StartCrossDomainTransferEvent, CancellationToken, Task<RpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default) {
        
        cancellationToken.ThrowIfCancellationRequested();
        var options = CrossDomainEvents.GetOptions(nameof(StartCrossDomainTransferEvent));
        return EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }
    
    /// <summary>
    /// Routes on message content instead of going through GetOptions, because the target queue
    /// depends on which protocol or capability the caller is asking about.
    /// </summary>
    public async Task<GetServiceAddressRpcResponse> PublishGetServiceAddressRpc(GetServiceAddressRpcEvent message,
        CancellationToken cancellationToken = default)
    {
        // ProtocolType takes precedence, and ServiceCapabilities is used only when ProtocolType is
        // null. If both are null the method throws before anything is sent. For example, a null
        // ProtocolType with a capability that prints as "X" gives the suffix "X".
        var queueSuffix = message.ProtocolType?.ToString() 
                    ?? message.ServiceCapabilities?.ToString()
                    ?? throw new InvalidOperationException("ProtocolType or Capability need to be specified for GetServiceAddressRpcEvent");
        // The suffix goes through the same builder the subscriber uses, so both sides derive the
        // same queue name from the same string.
        var options = BuildGetServiceAddressOptions(queueSuffix);
        
        var rpcResponse = await EventBus.PublishRpc<GetServiceAddressRpcEvent, GetServiceAddressRpcResponse>(message, options, cancellationToken);

        return rpcResponse;
    }

    /// <summary>
    /// A handler is keyed by one capability only, so it receives a request only when the
    /// publisher's suffix string equals serviceCapability.ToString(). A request with ProtocolType
    /// set goes to the protocol-named queue instead.
    /// </summary>
    public async Task SubscribeToGetServiceAddressRpc(
        Func<GetServiceAddressRpcEvent, CancellationToken, Task<GetServiceAddressRpcResponse>> callbackFunction,
        ServiceCapability serviceCapability,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The capability's enum name becomes the suffix. A capability printing as "X" listens on
        // "discover_service_address_X".
        var options = BuildGetServiceAddressOptions(serviceCapability.ToString());

        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }
    
    /// <summary>
    /// The one place the discovery queue name is composed, shared by the publisher and the
    /// subscriber. The same name is passed as both the first and third argument, under the
    /// "internal_services" exchange.
    /// </summary>
    private static EventBusOptions BuildGetServiceAddressOptions(string queueSuffix)
    {
        // For a suffix of "X" this yields "discover_service_address_X". No lowercasing is applied,
        // so the casing from ToString is kept.
        var queueName = $"discover_service_address_{queueSuffix}";
        return InternalServiceEvents.GetDirectEventBusOptions(queueName, "internal_services", queueName);
    }
    
    public async Task PublishCrossDomainBundleReceivedEvent(CrossDomainBundleReceivedEvent message,
        CancellationToken cancellationToken = default)
    {
        // Unlike PublishGetServiceAddressRpc, this method checks cancellation before building the
        // queue name.
        cancellationToken.ThrowIfCancellationRequested();
        
        // One queue per protocol type. The name is built from the message itself, the same way as
        // the discovery queues, rather than taken from GetOptions, so
        // CrossDomainBundleReceivedEvent needs no case in the switch.
        var queueName = $"notify_service_{message.ProtocolType.ToString()}";
        var options = InternalServiceEvents.GetDirectEventBusOptions(queueName, "internal_services", queueName);

        // A one-way publish, so no reply is awaited and the returned Task finishes once the bus
        // call completes.
        await EventBus.Publish(message, options, cancellationToken);
    }
}
