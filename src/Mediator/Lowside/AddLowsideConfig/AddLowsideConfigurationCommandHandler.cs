/*
 * Creates a lowside configuration for one storage and, when the global lowside setting is enabled,
 * notifies the highside about it. Handle runs fixed steps in order: look up the storage, reject a
 * second configuration for the same storage ID, store a new valid configuration built from the
 * storage's name and protocol type, then send the notification. A failed notification leaves the
 * stored configuration in place but marks it invalid and reports an error.
 */
using Microsoft.Extensions.Logging;

using MediatR;
using Mddso.Common.Data.Entities;
using Mddso.Common.Services.Interfaces;
using Jalridex.Mddso.Api.Constants;
using Mddso.Common.Services.Classes;
using Jalridex.Mddso.Api.Helpers;

namespace Jalridex.Mddso.Api.Mediator.Lowside.AddLowsideConfig;

public class AddLowsideConfigurationCommandHandler : IRequestHandler<AddLowsideConfigurationCommandRequest, AddLowsideConfigurationCommandResponse>
{
    private readonly ILowsideConfigService _lowsideConfigService;
    private readonly IStorageClient _storageClient;
    private readonly ICrossDomainClient _crossDomainClient;
    private readonly ILogger<AddLowsideConfigurationCommandHandler> _logger;
    
    public AddLowsideConfigurationCommandHandler(
        ILowsideConfigService lowsideConfigService,
        IStorageClient storageClient,
        ICrossDomainClient crossDomainClient,
        ILogger<AddLowsideConfigurationCommandHandler> logger)
    {
        _lowsideConfigService = lowsideConfigService;
        _storageClient = storageClient;
        _crossDomainClient = crossDomainClient;
        _logger = logger;
    }

    public async Task<AddLowsideConfigurationCommandResponse> Handle(AddLowsideConfigurationCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The storage must exist first, because its name and protocol type fill both the new
        // configuration and the notification.
        var storage = await _storageClient.GetStorageInfo(request.Configuration.StorageId, cancellationToken);
        if (storage == null)
        {
            return new AddLowsideConfigurationCommandResponse
            {
                Result = HandlerResponse.ResultType.NotFound,
                ResponseMessage = CrossDomainMessages.Templates.StorageWithIdNotFound(request.Configuration.StorageId),
            };
        }

        // Only one configuration is allowed per storage ID; an existing one gives a plain Error
        // result rather than a conflict-specific one.
        var existingConfig = await _lowsideConfigService.GetLowsideConfigByStorageId(
            request.Configuration.StorageId,
            false,
            cancellationToken: cancellationToken);
        if (existingConfig is not null)
        {
            _logger.LogError("A lowside configuration for storage '{StorageName}' already exists.", storage.Name);
            return new AddLowsideConfigurationCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = CrossDomainMessages.Templates.LowsideConfigAlreadyExists(storage.Name!),
            };
        }

        // Version-7 GUIDs begin with a timestamp, so these IDs are roughly ordered by creation
        // time.
        var config = new LowsideConfiguration
        {
            Id = Guid.CreateVersion7().ToString(),
            StorageName = storage.Name,
            StorageId = request.Configuration.StorageId,
            ProtocolType = storage.StorageType.ProtocolType,
            Valid = true,
        };

        var createdConfig = await _lowsideConfigService.CreateLowsideConfig(config, cancellationToken);
        if (createdConfig is null)
        {
            return new AddLowsideConfigurationCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Lowside configuration could not be created.",
            };
        }

        var globalConfig = await _lowsideConfigService.GetGlobalLowsideConfig(cancellationToken);
        // A missing or disabled global configuration skips the notification, and the handler
        // reports success with the configuration stored only locally.
        if (globalConfig is not null && globalConfig.Enabled)
        {
            try
            {
                // CancellationToken.None keeps a caller's cancellation from aborting the
                // notification once the configuration has already been stored.
                await _crossDomainClient.SendLowsideConfigurationNotification(
                globalConfig.HighsideAddress,
                globalConfig.AuthorizationToken,
                new LowsideConfigurationNotification
                {
                    ChangeType = LowsideConfigurationChangeType.Added,
                    StorageName = storage.Name!,
                    ProtocolType = storage.StorageType.ProtocolType,
                },
                CancellationToken.None);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to connect to highside at {HighsideAddress}.", globalConfig.HighsideAddress);

                // Marks the new record invalid instead of deleting it. CancellationToken.None lets
                // this cleanup run even while the request is being cancelled, and an exception
                // thrown here propagates out of Handle.
                await _lowsideConfigService.SetLowsideConfigValidity(config.Id, false, CancellationToken.None);

                return new AddLowsideConfigurationCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseMessage = "The highside service could not be reached.",
                };
            }
        }

        // Only the success response carries ConfigurationId; the error responses leave it unset.
        return new AddLowsideConfigurationCommandResponse
        {
            Result = HandlerResponse.ResultType.Success,
            ConfigurationId = createdConfig.Id,
        };
    }
}
