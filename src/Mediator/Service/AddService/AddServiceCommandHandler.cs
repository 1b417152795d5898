/*
 * Creates a new service as an account plus a storage linked to it, reaching other components only
 * through event-bus RPCs under the current tenant. Handle rejects a blank name, publishes an
 * AddAccountEvent, fetches the default scan configuration, and publishes an AddStorageEvent that
 * points at the new account and that configuration. If storage creation fails, the account just
 * created is removed with a DeleteAccountEvent. On success, TriggerUpdateOperationForTokenRights
 * deserializes the new storage and publishes an UpdateStorageEvent for it, and the storage
 * response is then mapped to the service DTO.
 */
using System;
using MediatR;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.Storage;
using Jalridex.Mddso.Api.EventBus.Events.Storage.RpcResponses;
using Jalridex.Mddso.Api.Extensions;
using Jalridex.Mddso.Api.Helpers.ScanHelpers;
using jalridex.mdcs.common;
using Mddso.Common.Events.Accounts;
using Mddso.Common.Events.Accounts.AddAccount;
using Mddso.Common.Events.Accounts.DeleteAccount;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Models;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Microsoft.Extensions.Logging;
namespace Jalridex.Mddso.Api.Mediator.Service.AddService;

public class AddServiceCommandHandler : IRequestHandler<AddServiceCommandRequest, AddServiceCommandResponse>
{
    #region Private members

    private readonly IEventBusService _eventBusService;
    /// <summary>
    /// Supplies the default scan configuration whose ID becomes the storage's WorkflowId; it is
    /// called both in Handle and in TriggerUpdateOperationForTokenRights.
    /// </summary>
    private readonly IScanConfigurationHelper _scanConfigurationHelper;
    private readonly IEventBusTenantProvider _tenantProvider;
    private readonly ILogger<AddServiceCommandHandler> _logger;

    #endregion

    #region Constructors

    public AddServiceCommandHandler(IEventBusService eventBusService, IScanConfigurationHelper scanConfigurationHelper, IEventBusTenantProvider tenantProvider, ILogger<AddServiceCommandHandler> logger)
    {
        _eventBusService = eventBusService;
        _scanConfigurationHelper = scanConfigurationHelper;
        _tenantProvider = tenantProvider;
        _logger = logger;
    }

    #endregion

    #region Public methods

    public async Task<AddServiceCommandResponse> Handle(AddServiceCommandRequest request, CancellationToken cancellationToken)
    {

        // Only the name is validated here; an empty or whitespace-only name returns an Error
        // before any event is published.
        if (string.IsNullOrWhiteSpace(request.Name))
        {
            return new AddServiceCommandResponse()
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Service name is required."
            };
        }


        // The account is created first because the storage event needs its ID. The request's
        // credentials go on the account, while the storage is given an empty JSON object.
        var addAccountEvent = new AddAccountEvent
        {
            TenantId = this._tenantProvider.TenantId!,
            AccountInformation = new AccountInformation
            {
                Name = request.Name,
                ProtocolType = request.ProtocolType,
                VendorType = request.VendorType,
                Credentials = request.Credentials,
                ContentOfCredentialsFile = string.Empty,
                StorageIds = [],
                AutoDiscovery = false,
                Description = string.Empty,
                GroupId = "01975e40-1d6a-724e-8ae0-fc7152b443d4"
            },
            UserInfo = request.UserInfo
        };
        var addAccountResponse = await _eventBusService.PublishRpc<AddAccountEvent, AddAccountRpcResponse>(addAccountEvent, cancellationToken);
        // A null response, or a response without an account, counts as failure; the RPC's own
        // message, possibly null, is appended to the error text.
        if (addAccountResponse?.Account == null)
        {
            return new AddServiceCommandResponse()
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Failed to create account for the new service: " + addAccountResponse?.ResponseMessage
            };
        }
        var accounId = addAccountResponse.Account.Id;
        var scanConfiguration = await _scanConfigurationHelper.GetDefaultScanConfiguration(cancellationToken);
        // When no default configuration is found, the storage is created with an empty WorkflowId
        // rather than failing.
        var scanConfigurationId = scanConfiguration?.Id ?? string.Empty;

        // The storage starts in CreationInProgress status, and its source is the request's JSON
        // node rendered with ToString.
        var addStorageEvent = new AddStorageEvent
        {
            TenantId = this._tenantProvider.TenantId!,
            StorageInformation = new StorageInformation
            {
                Name = request.Name,
                Source = request.Source.ToString(),
                VendorType = request.VendorType,
                ProtocolType = request.ProtocolType,
                StorageFunctionality = StorageServiceFunctionality.GetDefaultValue,
                AccountId = accounId,
                GroupId = "01975e40-1d6a-724e-8ae0-fc7152b443d4",
                WorkflowId = scanConfigurationId,
                StorageStatus = new StorageStatus
                {
                    StatusType = StorageStatusType.CreationInProgress
                },
                Credentials = "{}",
            },
            UserInfo = request.UserInfo
        };

        var addStorageRpcResponse = await _eventBusService.PublishRpc<AddStorageEvent, AddStorageEventRpcResponse>(addStorageEvent, cancellationToken);
        _logger.LogInformation("AddStorageEvent was successfully sent.");

        // A null response is treated like an explicit Error result, so both cases roll back the
        // account.
        if (addStorageRpcResponse == null || addStorageRpcResponse.Result == AddStorageEventRpcResponse.ResultType.Error)
        {
            // This is the compensating step. Its response is not examined, and the caller gets the
            // same storage-failure error either way.
            await _eventBusService.PublishRpc<DeleteAccountEvent, DeleteAccountRpcResponse>(
                                                new DeleteAccountEvent()
                                                {
                                                    TenantId = this._tenantProvider.TenantId!,
                                                    AccountId = accounId,
                                                    UserInfo = request.UserInfo
                                                }, cancellationToken);

            // The storage RPC's own message is logged here but not copied into the response.
            _logger.LogInformation("Account with Id: {AccountId} was deleted due to the failed creation of a new storage: {ErrorMessage}", accounId, addStorageRpcResponse?.ResponseMessage);
            return new AddServiceCommandResponse()
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Failed to create storage for the new service."
            };
        }

        // Runs only after storage creation succeeded. Exceptions thrown inside it, such as
        // AddServiceResponseDtoException, are not caught in Handle and propagate out of it.
        await TriggerUpdateOperationForTokenRights(request, addStorageRpcResponse, addAccountResponse, cancellationToken);
        // ToAddServiceResponseDto maps the original storage RPC response, not the later update, to
        // the service information.
        return new AddServiceCommandResponse()
        {
            Result = HandlerResponse.ResultType.Success,
            ServiceInformation = addStorageRpcResponse.ToAddServiceResponseDto(),
        };
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Publishes an UpdateStorageEvent for the newly created storage. Its content comes from the
    /// deserialized storage, the request's vendor and protocol types, the storage response's
    /// supported event types and the new account ID.
    /// </summary>
    private async Task TriggerUpdateOperationForTokenRights(AddServiceCommandRequest request,
    AddStorageEventRpcResponse addStorageRpcResponse,
    AddAccountRpcResponse addAccountRpcResponse,
    CancellationToken cancellationToken)
    {
        // Fetches the default scan configuration a second time; an absent one again yields an
        // empty WorkflowId.
        var scanConfiguration = await _scanConfigurationHelper.GetDefaultScanConfiguration(cancellationToken);
        var scanConfigurationId = scanConfiguration?.Id ?? string.Empty;

        // SerializedStorage must be present and must deserialize to a NewStorage. A null string
        // and a null deserialization result each throw AddServiceResponseDtoException carrying the
        // storage response.
        var newStorage = JsonParser<NewStorage>.Deserialize(addStorageRpcResponse.SerializedStorage ?? throw new
       AddServiceResponseDtoException(
           "SerializedStorage is null for storageRpcResponse:{storageRpcResponse}", addStorageRpcResponse))
       ?? throw new AddServiceResponseDtoException(
           "Deserialization failed for storageRpcResponse: {storageRpcResponse}", addStorageRpcResponse);

        // Name, source, functionality and group come from the stored record rather than the
        // request. The status type is set to its default value, and Credentials is left unset.
        _eventBusService.PublishRpc<UpdateStorageEvent, UpdateStorageEventRpcResponse>(
                                            new UpdateStorageEvent
                                            {
                                                TenantId = _tenantProvider.TenantId,
                                                StorageId = newStorage.Id,
                                                StorageInformation = new StorageInformation
                                                {
                                                    Name = newStorage.Name,
                                                    Source = newStorage.Source,
                                                    VendorType = request.VendorType,
                                                    ProtocolType = request.ProtocolType,
                                                    StorageFunctionality = newStorage.StorageFunctionality,
                                                    SupportedEventTypes = addStorageRpcResponse.SupportedEventTypes,
                                                    AccountId = addAccountRpcResponse?.Account?.Id,
                                                    GroupId = newStorage.GroupId,
                                                    WorkflowId = scanConfigurationId,
                                                    StorageStatus = new StorageStatus
                                                    {
                                                        StatusType = default
                                                    }
                                                },
                                                UserInfo = request.UserInfo
                                            },
                                                cancellationToken);



    }
    #endregion
}
