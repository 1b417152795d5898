/*
 * Handles a MediatR command that updates one lowside configuration and then tells a highside
 * service about the change. The handler loads the stored record and, if the request names a
 * storage, looks up that storage to take its name and protocol type. It then writes a new entity
 * that keeps the record's id and tenant and is marked valid. The highside is notified only when
 * the global lowside configuration exists and is enabled. If a notification fails, the saved
 * record is marked invalid and an error result is returned.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Entities;
using Mddso.Common.Services.Interfaces;
using Mddso.Common.Services.Classes;
using Mddso.Common.Models;
using Jalridex.Mddso.Api.Helpers;
using Jalridex.Mddso.Api.Constants;
using Jalridex.Mddso.Api.Dtos.Settings.Lowside;

namespace Jalridex.Mddso.Api.Mediator.Lowside.UpdateLowsideConfig;

/// <summary>
/// ConfigurationId selects the stored record; Configuration.StorageId, when set, replaces that
/// record's storage, and when null keeps it.
/// </summary>
public class UpdateLowsideConfigurationCommand : IRequest<UpdateLowsideConfigurationCommandResponse>
{
    /// <summary>
    /// Id of the lowside configuration being updated
    /// </summary>
    public required string ConfigurationId { get; init; }

    /// <summary>
    /// Values to use when updating configuration
    /// </summary>
    public required UpdateLowsideConfigurationDto Configuration { get; init; }
}

/// <summary>
/// Carries only the result and message fields inherited from HandlerResponse.
/// </summary>
public class UpdateLowsideConfigurationCommandResponse : HandlerResponse
{

}

public class UpdateLowsideConfigurationCommandHandler(ICrossDomainClient crossDomainClient, ILowsideConfigService lowsideConfigService, IStorageClient storageClient, ILogger<UpdateLowsideConfigurationCommandHandler> logger) : IRequestHandler<UpdateLowsideConfigurationCommand, UpdateLowsideConfigurationCommandResponse>
{
    private readonly ICrossDomainClient crossDomainClient = crossDomainClient;
    private readonly ILowsideConfigService lowsideConfigService = lowsideConfigService;
    private readonly IStorageClient storageClient = storageClient;
    private readonly ILogger<UpdateLowsideConfigurationCommandHandler> logger = logger;

    /// <summary>
    /// Entry point to handling the UpdateLowsideConfigurationCommand
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns>
    /// Handler's response.
    /// </returns>
    /// <exception cref="OperationCanceledException">When the operation is canceled using HttpContext.RequestAborted</exception>
    public async Task<UpdateLowsideConfigurationCommandResponse> Handle(UpdateLowsideConfigurationCommand request, CancellationToken cancellationToken)
    {
        // Stops before any lookup or write when the request is already canceled.
        cancellationToken.ThrowIfCancellationRequested();

        // A null result means no record has this id, and the handler returns NotFound before
        // touching storage or the highside.
        var originalLowsideConfiguration = await lowsideConfigService.GetLowsideConfigById(request.ConfigurationId, asNoTracking: false, cancellationToken).ConfigureAwait(false);
        if (originalLowsideConfiguration is null)
        {
            return new UpdateLowsideConfigurationCommandResponse
            {
                Result = HandlerResponse.ResultType.NotFound,
                ResponseMessage = CrossDomainMessages.Templates.LowsideConfigWithIdNotFound(request.ConfigurationId),
            };
        }

        // Validate the request
        var protocolType = originalLowsideConfiguration.ProtocolType;
        string? storageName = null;
        // Resolves the new storage only when one is supplied, so an unknown StorageId fails the
        // request before anything is written.
        if (request.Configuration.StorageId is not null)
        {
            var storageInfo = await storageClient.GetStorageInfo(request.Configuration.StorageId, cancellationToken);
            if (storageInfo is null)
            {
                return new UpdateLowsideConfigurationCommandResponse
                {
                    Result = HandlerResponse.ResultType.NotFound,
                    ResponseMessage = CrossDomainMessages.Templates.StorageWithIdNotFound(request.Configuration.StorageId),
                };
            }

            storageName = storageInfo.Name;
            // A storage change can change the protocol, so the protocol type comes from the new
            // storage type rather than the old record.
            protocolType = storageInfo.StorageType.ProtocolType;
        }
        else
        {
            // With no new storage, both the name and the protocol type keep their stored values.
            storageName = originalLowsideConfiguration.StorageName;
        }

        // Copy old protocol-related information if new properties are not set
        var configToUpdate = new LowsideConfiguration()
        {
            Id = originalLowsideConfiguration.Id,
            StorageName = storageName,
            TenantId = originalLowsideConfiguration.TenantId,
            StorageId = request.Configuration.StorageId ?? originalLowsideConfiguration.StorageId,
            ProtocolType = protocolType,
            Valid = true // Explcitly mark updated configurations as valid
        };

        // The entity passed here carries only the fields set above, and a false return is reported
        // as an error before any notification.
        var updated = await lowsideConfigService.UpdateLowsideConfig(configToUpdate, cancellationToken).ConfigureAwait(false);
        if (!updated)
        {
            return new UpdateLowsideConfigurationCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Lowside configuration could not be updated."
            };
        }

        var globalLowsideConfiguration = await lowsideConfigService.GetGlobalLowsideConfig(cancellationToken);
        // When the global configuration is missing or disabled, the update still counts as a
        // success and no highside call is made.
        if (globalLowsideConfiguration is not null && globalLowsideConfiguration.Enabled)
        {
            // Example: the stored storage is named "A" and the new StorageId resolves to "B",
            // giving Moved for A with the old protocol and then Added for B with the new one. A
            // new StorageId whose name is still "A", or no StorageId, gives a single Updated
            // notice.
            var notifications = request.Configuration.StorageId is not null && storageName != originalLowsideConfiguration.StorageName
                ? BuildRenameNotifications(originalLowsideConfiguration.StorageName, originalLowsideConfiguration.ProtocolType, storageName, configToUpdate.ProtocolType)
                : BuildUpdateNotification(configToUpdate.StorageName, configToUpdate.ProtocolType);

            try
            {
                // Both builders are iterators, so the notices are created during this loop and
                // sent in order; if the Moved send throws, the Added notice is never sent.
                foreach (var notification in notifications)
                {
                    // Uses CancellationToken.None, so canceling the request after the update was
                    // saved does not cut off the notification.
                    await crossDomainClient.SendLowsideConfigurationNotification(globalLowsideConfiguration.HighsideAddress, globalLowsideConfiguration.AuthorizationToken, notification, CancellationToken.None);
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Could not notify highside of lowside configuration update: {HighsideAddress}.", globalLowsideConfiguration.HighsideAddress);
                // Mark the configuration invalid, so the highside will know to sync it later
                await lowsideConfigService.SetLowsideConfigValidity(originalLowsideConfiguration.Id, false, CancellationToken.None);

                return new UpdateLowsideConfigurationCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseMessage = "The highside service could not be reached."
                };
            }
        }

        return new UpdateLowsideConfigurationCommandResponse
        {
            Result = HandlerResponse.ResultType.Success
        };
    }

    private static IEnumerable<LowsideConfigurationNotification> BuildUpdateNotification(string storageName, ProtocolType protocolType)
    {
        yield return new LowsideConfigurationNotification
        {
            ChangeType = LowsideConfigurationChangeType.Updated,
            StorageName = storageName,
            ProtocolType = protocolType
        };
    }

    /// <summary>
    /// Emits the removal of the old storage before the addition of the new one, and the send loop
    /// keeps that order.
    /// </summary>
    private static IEnumerable<LowsideConfigurationNotification> BuildRenameNotifications(string oldStorageName, ProtocolType oldProtocolType, string newStorageName, ProtocolType newProtocolType)
    {
        // Remove the old configuration from highside system.
        yield return new LowsideConfigurationNotification
        {
            ChangeType = LowsideConfigurationChangeType.Moved,
            StorageName = oldStorageName,
            ProtocolType = oldProtocolType
        };

        // Add new configuration to highside system.
        yield return new LowsideConfigurationNotification
        {
            ChangeType = LowsideConfigurationChangeType.Added,
            StorageName = newStorageName,
            ProtocolType = newProtocolType
        };
    }
}
