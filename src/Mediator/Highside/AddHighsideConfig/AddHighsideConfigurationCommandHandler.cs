/*
 * Creates the high-side configuration for a storage from a pending cross-domain notification. The
 * storage and the notification are loaded and must both exist, and no configuration may already
 * exist for that storage. The new configuration takes its name from the storage, and its low-side
 * storage name and protocol type from the notification. Notifications for the low-side storage
 * name are deleted only after the service returns the created configuration. Nothing here catches
 * exceptions, so failures from any service call propagate to the caller.
 */
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories.Generics;
using Mddso.Common.Helpers.Packages;
using Mddso.Common.Models.CoreDtos;
using Mddso.Common.Models.HighSide;
using Mddso.Common.Models.MetaScan;
using Mddso.Common.Services.Classes;
using Mddso.Common.Services.Interfaces;
using MediatR;
using jalridex.mdss.core.infrastructure;
using Jalridex.Mddso.Api.Constants;
using Jalridex.Mddso.Api.Models.Responses.DataModels.MetaScan;

namespace Jalridex.Mddso.Api.Mediator.Highside.AddHighsideConfig;

public class AddHighsideConfigurationCommandHandler : IRequestHandler<AddHighsideConfigurationCommand, AddHighsideConfigurationCommandResponse>
{
	private readonly IHighsideConfigService _highsideConfigService;
	private readonly ICrossDomainNotificationService _crossDomainNotificationService;
	private readonly IStorageClient _storageClient;
	private readonly ILogger<AddHighsideConfigurationCommandHandler> _logger;

	public AddHighsideConfigurationCommandHandler(
		IHighsideConfigService highsideConfigService,
		ICrossDomainNotificationService crossDomainNotificationService,
		IStorageClient storageClient,
		ILogger<AddHighsideConfigurationCommandHandler> logger)
	{
		_highsideConfigService = highsideConfigService;
		_crossDomainNotificationService = crossDomainNotificationService;
		_storageClient = storageClient;
		_logger = logger;
	}

	public async Task<AddHighsideConfigurationCommandResponse> Handle(AddHighsideConfigurationCommand request, CancellationToken cancellationToken)
	{
		// Cancellation is checked once before any lookup, so a request cancelled up front does no
		// work. Later steps depend on the token passed into each call.
		cancellationToken.ThrowIfCancellationRequested();

		// Load the storage information
		NewStorage? storage = await _storageClient.GetStorageInfo(request.Configuration.StorageId, cancellationToken);
		// The storage is loaded first because its Name is needed both in the
		// duplicate-configuration message and in the new record.
		if (storage == null)
		{
			return new AddHighsideConfigurationCommandResponse
			{
				Result = HandlerResponse.ResultType.NotFound,
				ResponseMessage = CrossDomainMessages.Templates.StorageWithIdNotFound(request.Configuration.StorageId),
			};
		}

		// Validate notification exists
		CrossDomainNotification? notification = await _crossDomainNotificationService.GetById(
			request.Configuration.NotificationId, cancellationToken);
		if (notification == null)
		{
			_logger.LogError("Cross-domain notification '{NotificationId}' was not found.", request.Configuration.NotificationId);
			return new AddHighsideConfigurationCommandResponse
			{
				Result = HandlerResponse.ResultType.NotFound,
				ResponseMessage = CrossDomainMessages.Templates.NotificationNotFound(request.Configuration.NotificationId)
			};
		}

		// Ensure a high side configuration for the same storage doesn't already exist
		HighsideConfiguration? existingConfiguration = await _highsideConfigService.GetHighsideConfigByStorageId(
			request.Configuration.StorageId, false, cancellationToken);
		// An existing configuration for the storage returns Error, and the log names the storage
		// rather than its id.
		if (existingConfiguration != null)
		{
			_logger.LogError("A highside configuration for storage '{StorageName}' already exists.", storage.Name);
			return new AddHighsideConfigurationCommandResponse
			{
				Result = HandlerResponse.ResultType.Error,
				ResponseMessage = CrossDomainMessages.Templates.HighsideConfigAlreadyExists(storage.Name)
			};
		}

		// Create the configuration
		var newConfiguration = new HighsideConfiguration
		{
			Id = Guid.CreateVersion7().ToString(),
			StorageId = request.Configuration.StorageId,
			StorageName = storage.Name,
			LowsideStorageName = notification.StorageName,
			LowsideProtocolType = notification.ProtocolType,
			Valid = true
		};

		// Id is a time-ordered version 7 GUID, and Valid starts as true.
		HighsideConfiguration? createdConfiguration = await _highsideConfigService.CreateHighsideConfig(newConfiguration, cancellationToken);
		// A null result returns Error before any notification is deleted, so the notifications
		// remain for a later attempt.
		if (createdConfiguration == null)
		{
			return new AddHighsideConfigurationCommandResponse
			{
				Result = HandlerResponse.ResultType.Error,
				ResponseMessage = "Highside configuration could not be created."
			};
		}

		// Finally, delete all notifications associated with this storage
		await _crossDomainNotificationService.DeleteNotificationsForStorage(notification.StorageName, cancellationToken);

		// The cleanup above is keyed by the notification's low-side StorageName and runs after
		// creation, so if it throws, the new configuration already exists. ConfigurationId comes
		// from the object the service returned.
		return new AddHighsideConfigurationCommandResponse
		{
			Result = HandlerResponse.ResultType.Success,
			ConfigurationId = createdConfiguration.Id
		};
	}
}
